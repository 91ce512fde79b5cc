<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="KBase" Namespace="BRARETIA.KBase.WebParts" Assembly="BRARETIA.KBase" %>
<%@ Register TagPrefix="KBaseSearch" Namespace="BRARETIA.KBase.Advanced.Search" Assembly="BRARETIA.KBase" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Article Details</title>
</head>
<body>
    <form id="form1" runat="server">
        <WebPartPages:WebPartZone ID="Main" runat="server">
            <KBase:KBArticleDetails ID="ArticleDetails" runat="server" />
        </WebPartPages:WebPartZone>
        <WebPartPages:WebPartZone ID="Experts" runat="server">
            <KBaseSearch:SMESearch ID="SubjectMatterExperts" runat="server" />
        </WebPartPages:WebPartZone>
    </form>
</body>
</html>
