/*
 * Shows approved knowledge base articles in a paged grid, narrowed by an optional taxonomy
 * category and keyword. OnInit builds the control tree in code and hooks Page_Load. Page_Load
 * opens the data context and binds the category picker to the article list's term set. On a
 * postback, the Filter click and page changes run after Load and only store state in fields or the
 * grid. OnPreRender then runs the query with that state and binds the grid, and Dispose releases
 * the shared data context.
 */
namespace BRARETIA.KBase.WebParts
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.WebControls;
    using BRARETIA.KBase.Core;
    using BRARETIA.KBase.Data;


    /// <summary>
    /// The Article Summary web part. 
    /// </summary>
    [ToolboxItem(false)]
    public class KBArticleSummary : WebPart
    {
        protected HtmlGenericControl csslink;
        protected Microsoft.SharePoint.Taxonomy.TaxonomyWebTaggingControl taxCategory;
        protected System.Web.UI.WebControls.TextBox txtKeyword;
        protected System.Web.UI.WebControls.Button btnFilter;
        protected System.Web.UI.WebControls.GridView grid;
        /// <summary>
        /// Both filters start empty on each request and are filled only by btnFilter_Click; an
        /// empty filter adds no condition in OnPreRender.
        /// </summary>
        string keywordFilter = string.Empty;
        string categoryFilter = string.Empty;
        KBaseDataContext dc;
        /// <summary>
        /// Receives the CAML text the data context records while queries run, which OnPreRender
        /// writes to the log.
        /// </summary>
        StringWriter sw;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Controls are created in OnInit so they exist before view state and posted values are
            // loaded, letting the Filter click and grid paging events reach their handlers.
            InitializeControl();
        }

        private void InitializeControl()
        {
            BuildControlTree();
            this.Load += new EventHandler(Page_Load);
        }

        private void BuildControlTree()
        {
            // The href is left off here and set in OnPreRender, once the site URL is read from
            // SPContext.
            csslink = new HtmlGenericControl("link");
            csslink.Attributes.Add("rel", "Stylesheet");
            csslink.Attributes.Add("type", "text/css");
            csslink.ID = "csslink";
            this.Controls.Add(csslink);

            this.Controls.Add(new LiteralControl("\r\n\r\n<div id=\"KBaseArticleSummaryTitle\" class=\"articleWPTitle\">\r\n\t\tArticle Summary\r\n</div>\r\n\r\n<div id=\"KBaseArticleSummaryFilters\" class=\"articleFilterContainer\">\r\nCategory: "));

            taxCategory = new TaxonomyWebTaggingControl();
            taxCategory.ApplyStyleSheetSkin(this.Page);
            taxCategory.ID = "taxCategory";
            taxCategory.Attributes.Add("style", "display:inline-block");
            this.Controls.Add(taxCategory);

            this.Controls.Add(new LiteralControl("\r\n&nbsp;&nbsp;&nbsp;Keyword: "));

            txtKeyword = new System.Web.UI.WebControls.TextBox();
            txtKeyword.ApplyStyleSheetSkin(this.Page);
            txtKeyword.ID = "txtKeyword";
            this.Controls.Add(txtKeyword);

            this.Controls.Add(new LiteralControl("\r\n"));

            btnFilter = new System.Web.UI.WebControls.Button();
            btnFilter.ApplyStyleSheetSkin(this.Page);
            btnFilter.ID = "btnFilter";
            btnFilter.Text = "Filter";
            btnFilter.Click += new EventHandler(btnFilter_Click);
            this.Controls.Add(btnFilter);

            this.Controls.Add(new LiteralControl("\r\n</div>\r\n<div id=\"KBaseArticleSummaryResults\" class=\"articleSummaryResultsContainer\">\r\n"));

            grid = new System.Web.UI.WebControls.GridView();
            grid.ApplyStyleSheetSkin(this.Page);
            grid.ID = "grid";
            grid.AutoGenerateColumns = false;
            grid.GridLines = GridLines.None;
            grid.CssClass = "articleSummaryResults";
            grid.Width = new Unit(100d, UnitType.Percentage);
            grid.AllowPaging = true;
            grid.PageIndexChanging += new GridViewPageEventHandler(grid_PageIndexChanging);

            HyperLinkField titleField = new HyperLinkField();
            titleField.HeaderText = "Title";
            titleField.HeaderStyle.CssClass = "articleSummaryResultsHeader";
            titleField.ItemStyle.CssClass = "articleSummaryResultsItem";
            titleField.DataTextField = "Title";
            titleField.DataNavigateUrlFields = new string[] { "ID" };
            // This relative format is replaced in OnPreRender by one rooted at the web, with each
            // row's ID filling {0}.
            titleField.DataNavigateUrlFormatString = "ArticleDetails.aspx?id={0}";
            grid.Columns.Add(titleField);
            grid.Columns.Add(CreateBoundField("Summary", "Summary"));
            grid.Columns.Add(CreateBoundField("CreatedBy", "Author"));
            grid.Columns.Add(CreateBoundField("Created", "Created"));
            this.Controls.Add(grid);

            this.Controls.Add(new LiteralControl("\r\n</div>\r\n"));
        }

        /// <summary>
        /// Every data column shares the same header and item CSS classes; only the field name and
        /// header text vary.
        /// </summary>
        private BoundField CreateBoundField(string dataField, string headerText)
        {
            BoundField field = new BoundField();
            field.DataField = dataField;
            field.HeaderText = headerText;
            field.HeaderStyle.CssClass = "articleSummaryResultsHeader";
            field.ItemStyle.CssClass = "articleSummaryResultsItem";
            return field;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            sw = new StringWriter();
            // The context is kept in a field so the query in OnPreRender can use it, and its Log
            // writer collects the query text for logging.
            dc = new KBaseDataContext(SPContext.Current.Web.Url);
            dc.Log = sw;

            SPList list = SPContext.Current.Web.Lists.TryGetList(Constants.Configuration.ArticleListName);
            TaxonomyField tf = list.Fields[Constants.Article.CategoryFieldName] as TaxonomyField;

            Guid CategorySspId = tf.SspId; //SSPId
            Guid CategoryTermSetId = tf.TermSetId; //Term Set ID

            // When the field's SspId is Guid.Empty the picker cannot be tied to a term set, so it
            // is disabled instead of bound.
            if (CategorySspId != Guid.Empty)
            {
                TaxonomySession session = new TaxonomySession(SPContext.Current.Site);
                TermSet ts = session.TermStores[CategorySspId].GetTermSet(CategoryTermSetId);
                
                InitializeTaxonomyControl(taxCategory, ts);                
            }
            else
                taxCategory.Enabled = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            using (SPListLogger logger = new SPListLogger(SPContext.Current.Web))
            {
                //CSS path
                string cssUrl = SPContext.Current.Site.Url + "/SiteAssets/KBaseStyles.css";
                csslink.Attributes.Add("href", cssUrl);

                //get articles
                IQueryable<Article> articles = dc.Articles
                    .Where(a => a.ApprovalStatus == "Approved");

                // Articles start as approved items only; each non-empty filter adds another
                // condition, so with both set an article must match both.
                if (!string.IsNullOrEmpty(categoryFilter))
                    articles = articles.Where(a => ((TaxonomyFieldValue)a.Category).Label == categoryFilter);

                if (!string.IsNullOrEmpty(keywordFilter))
                    articles = articles.Where(a => a.Keywords.Contains(keywordFilter));

                // The grid pages the newest-first list. With PageIndex 2 and PageSize 10, rows 21 to
                // 30 are shown, and its pager moves to the other pages.
                var newestFirstArticles = articles.OrderByDescending(a => a.Created).ToList<Article>();
                // The log is written after ToList because the query only runs, and its CAML is
                // only recorded in dc.Log, when the list is materialized.
                logger.WriteLogEntry(LogSeverity.INFO, "KBArticleSummary", "OnPreRender", dc.Log.ToString());

                //populate data object            
                string articleLink = SPContext.Current.Web.Url + "/" + Constants.Configuration.ArticleDetailPageName;
                HyperLinkField field = grid.Columns[0] as HyperLinkField;
                // Overwrites the relative format set in BuildControlTree; for a row with ID 7 the
                // link becomes the web URL, a slash, the detail page name and ?id=7.
                field.DataNavigateUrlFormatString = articleLink + "?id={0}";
                grid.DataSource = newestFirstArticles;
                // Binding happens on every request, after any filter or paging handler has run, so
                // the grid shows data for the current filter fields and PageIndex.
                grid.DataBind();
            }
        }

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            // A filtered list starts at its first page.
            grid.PageIndex = 0;
            // When page validation for this postback fails, neither filter is set and the grid
            // shows all approved articles.
            if (this.Page.IsValid)
            {
                if (!string.IsNullOrEmpty(txtKeyword.Text))
                    this.keywordFilter = txtKeyword.Text;

                if (!string.IsNullOrEmpty(taxCategory.Text))
                {
                    string errMsg = string.Empty;
                    // When Validate returns false the category filter stays empty; errMsg is not
                    // read.
                    if (taxCategory.Validate(out errMsg))
                    {
                        TaxonomyFieldValueCollection categoryCollection = new TaxonomyFieldValueCollection(string.Empty);
                        // Text holds label|guid pairs, and the first parsed value is taken. For
                        // example, the label Hardware followed by a bar and a term's guid gives
                        // categoryFilter Hardware.
                        categoryCollection.PopulateFromLabelGuidPairs(taxCategory.Text);
                        this.categoryFilter = categoryCollection[0].Label;
                    }    
                }                                             
            }
        }

        protected void grid_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Only the index is stored here; the grid is rebound with it in OnPreRender, which
            // runs after this event.
            grid.PageIndex = e.NewPageIndex;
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

        private void InitializeTaxonomyControl(TaxonomyWebTaggingControl ctl, TermSet termSetForControl)
        {
            // Ties the picker to exactly one term store and term set, both taken from the TermSet
            // passed in.
            ctl.SspId.Add(termSetForControl.TermStore.Id);
            ctl.TermSetId.Add(termSetForControl.Id);
            ctl.AllowFillIn = false;
            ctl.AnchorId = Guid.Empty;
            ctl.ExcludeKeyword = false;
            ctl.IsAddTerms = false;
            ctl.IsDisplayPickerButton = true;
            ctl.IsIgnoreFormatting = false;
            ctl.IsIncludeDeprecated = false;
            ctl.IsIncludeUnavailable = false;
            ctl.IsIncludePathData = false;
            ctl.IsIncludeTermSetName = false;
            // Single selection, no free text and no new terms keep Text to one existing term,
            // which btnFilter_Click relies on when it reads index 0.
            ctl.IsMulti = false;
            ctl.IsSpanTermSets = false;
            ctl.IsSpanTermStores = false;
            ctl.IsUseCommaAsDelimiter = false;
            ctl.Language = 1033;
            ctl.WebServiceUrl = new Uri(SPContext.Current.Web.Url + "/_vti_bin/TaxonomyInternalService.json");
        }

        private void InitializeControlValue(TaxonomyWebTaggingControl control, Term[] currentTerms)
        {
            // Builds the label|guid text the picker uses, joining terms with semicolons; terms A
            // and B give A|idA;B|idB, and an empty array gives an empty Text.
            StringBuilder builder = new StringBuilder();
            foreach (Term term in currentTerms)
            {
                if (builder.Length > 0)
                    builder.Append(";");
                builder.AppendFormat("{0}|{1}", term.Name, term.Id);
            }

            control.Text = builder.ToString();
        }
    }
}
