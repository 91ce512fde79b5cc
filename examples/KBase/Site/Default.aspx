<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="KBase" Namespace="BRARETIA.KBase.WebParts" Assembly="BRARETIA.KBase" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Knowledge Base</title>
</head>
<body>
    <form id="form1" runat="server">
        <WebPartPages:WebPartZone ID="Main" runat="server">
            <KBase:KBArticleSummary ID="ArticleSummary" runat="server" />
        </WebPartPages:WebPartZone>
    </form>
</body>
</html>
