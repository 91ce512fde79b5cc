using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BRARETIA.KBase.WebParts
{
    public partial class KBArticleDetails
    {
        #region <Controls>

        protected HtmlGenericControl csslink;
        protected Label lblArticleId;
        protected Label lblCreatedAt;
        protected Label lblAuthor;
        protected Label lblTitle;
        protected Label lblSummary;
        protected Label lblContent;
        protected Label lblCategory;
        protected Label lblKeywords;

        #endregion

        #region <Control Tree>

        private HtmlGenericControl BuildCssLink()
        {
            HtmlGenericControl link = new HtmlGenericControl("link");
            ((IAttributeAccessor)link).SetAttribute("rel", "Stylesheet");
            ((IAttributeAccessor)link).SetAttribute("type", "text/css");
            link.ID = "csslink";
            return link;
        }

        private Label BuildLabel(string id, string text)
        {
            Label label = new Label();
            label.ApplyStyleSheetSkin(this.Page);
            label.ID = id;
            label.Text = text;
            return label;
        }

        private void BuildControlTree()
        {
            IParserAccessor parser = this;

            csslink = BuildCssLink();
            parser.AddParsedSubObject(csslink);
            parser.AddParsedSubObject(new LiteralControl("\r\n\r\n<div id=\"KBaseArticleSummaryTitle\" class=\"articleWPTitle\">\r\n\t\tArticle Details\r\n</div>\r\n<div class=\"articleInfo\">\r\n\t\tArticle ID: "));

            lblArticleId = BuildLabel("lblArticleId", "article.Article.ID");
            parser.AddParsedSubObject(lblArticleId);
            parser.AddParsedSubObject(new LiteralControl(" Created: "));

            lblCreatedAt = BuildLabel("lblCreatedAt", "article.Created");
            parser.AddParsedSubObject(lblCreatedAt);
            parser.AddParsedSubObject(new LiteralControl(" Author: "));

            lblAuthor = BuildLabel("lblAuthor", "article.CreatedBy");
            parser.AddParsedSubObject(lblAuthor);
            parser.AddParsedSubObject(new LiteralControl("\r\n</div>\r\n<div class=\"articleTitle\">\r\n\t\t"));

            lblTitle = BuildLabel("lblTitle", "article.Title");
            parser.AddParsedSubObject(lblTitle);
            parser.AddParsedSubObject(new LiteralControl("\r\n</div>\r\n<div class=\"articleSummary\">\r\n\t"));

            lblSummary = BuildLabel("lblSummary", "article.Summary");
            parser.AddParsedSubObject(lblSummary);
            parser.AddParsedSubObject(new LiteralControl("\r\n</div>\r\n<div class=\"articleContent\">\r\n\t"));

            lblContent = BuildLabel("lblContent", "article.Content");
            parser.AddParsedSubObject(lblContent);
            parser.AddParsedSubObject(new LiteralControl("\r\n</div>\r\n<div class=\"articleMetadata\">\r\n\t<div class=\"metadataLabel\">Category: </div>\r\n\t\t<div>"));

            lblCategory = BuildLabel("lblCategory", "article.Category");
            parser.AddParsedSubObject(lblCategory);
            parser.AddParsedSubObject(new LiteralControl("</div>\r\n\t\t<div class=\"metadataLabel\">Keywords: </div>\r\n\t\t<div>"));

            lblKeywords = BuildLabel("lblKeywords", "article.Keywords");
            parser.AddParsedSubObject(lblKeywords);
            parser.AddParsedSubObject(new LiteralControl("</div>\r\n</div>\r\n\r\n"));
        }

        private void InitializeControl()
        {
            BuildControlTree();
            this.Load += new EventHandler(Page_Load);
        }

        #endregion
    }
}
