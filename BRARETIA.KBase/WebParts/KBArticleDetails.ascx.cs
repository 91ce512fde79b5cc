using System;
using System.Linq;
using System.Web.UI;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BRARETIA.KBase.Data;

namespace BRARETIA.KBase.WebParts
{
    [ToolboxItemAttribute(false)]
    public partial class KBArticleDetails : WebPart
    {
        #region <Required Variables>

        KBaseDataContext dc;
        protected Article article;

        #endregion
        #region <List Variables>

        private int ArticleID = 0;

        #endregion

        #region WebPart Lifecyce

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Builds the child controls and attaches Page_Load, so this must run before the Load
            // event or the labels stay unset.
            InitializeControl();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            //Get Current Context dataContext object
            dc = new KBaseDataContext(SPContext.Current.Web.Url); 

            //Get Article ID from Query String and convert to integer
            string id = this.Page.Request.QueryString["ID"];
            // A missing or non-numeric ID sets ArticleID to 0 and skips the query, so the labels
            // keep the placeholder text they were built with.
            if (int.TryParse(id, out ArticleID))
            {
                //Query the Article List property on DataContext
                var matchingValues = from a in dc.Articles where a.ID == ArticleID select a;
                
                //Store the results in the Atricle Entity Class
                article = matchingValues.FirstOrDefault();

                // With no matching article, the labels also keep their placeholder text.
                if (article != null)
                {
                    //Populate the label controls with values from the query results
                    lblArticleId.Text = article.ID.ToString();
                    lblCreatedAt.Text = article.Created.Value.ToShortDateString();
                    lblAuthor.Text = SPHttpUtility.HtmlEncode(article.CreatedBy);
                    lblTitle.Text = SPHttpUtility.HtmlEncode(article.Title);
                    // Summary and Content keep simple text formatting; every other text field is
                    // fully HTML-encoded.
                    lblSummary.Text = SPHttpUtility.HtmlEncodeAllowSimpleTextFormatting(article.Summary);
                    lblContent.Text = SPHttpUtility.HtmlEncodeAllowSimpleTextFormatting(article.Content);
                    // An empty category shows as blank rather than leaving the placeholder.
                    lblCategory.Text = article.KBCategory.HasValue ? article.KBCategory.Value.ToString() : "";
                    lblKeywords.Text = SPHttpUtility.HtmlEncode(article.Keywords);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The path is under the site collection root, not the current web. The href is set
            // here, after Page_Load, just before rendering.
            string cssUrl = SPContext.Current.Site.Url +  "/SiteAssets/KBaseStyles.css";
            csslink.Attributes.Add("href", cssUrl);
        }

        /// <summary>
        /// The data context opened in Page_Load is disposed with the part, at the end of the request.
        /// </summary>
        public override void Dispose()
        {
            if (dc != null)
                dc.Dispose();
            base.Dispose();
        }

        #endregion
    }
}
