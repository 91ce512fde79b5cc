/*
 * Shows the people responsible for the current knowledge-base article's category. During load it
 * reads the ID query-string value, looks up that article through the data context, takes the term
 * GUID of its taxonomy category and runs a people keyword query on the responsibility property.
 * The query result table, or the message of any exception, is kept in fields, and
 * CreateChildControls later turns one of them into output: an encoded error line or a block of
 * contact cards built by CreateUI. Nothing is rendered when the ID is missing or not a number, or
 * when no relevant results table comes back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.Office.Server.Search.Query;
using Microsoft.Office.Server.Search.Administration;
using BRARETIA.KBase.Data;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;

namespace BRARETIA.KBase.Advanced.Search
{
    [ToolboxItemAttribute(false)]
    public class SMESearch : WebPart
    {
        /// <summary>
        /// The {0} placeholder receives the term GUID string, giving a property restriction with
        /// the GUID in quotes that matches profiles tagged with that term.
        /// </summary>
        private const string keywordTemplate = "owstaxIdSPShResponsibility:\"{0}\"";

        private const Boolean c_includeDescTerms = true;

        /// <summary>
        /// Set during OnLoad; it stays null when no numeric ID is present, and is an empty string
        /// when the article is missing or its category is not a taxonomy value.
        /// </summary>
        private String categoryTaxId = null;
        /// <summary>
        /// Holds the query only while the using block in ExecutePeopleQuery runs, which disposes it
        /// at the end.
        /// </summary>
        KeywordQuery keywordQuery;
        /// <summary>
        /// Filled in OnLoad and read in CreateChildControls; while null, no cards are drawn.
        /// </summary>
        DataTable searchResults;
        /// <summary>
        /// Message of any exception thrown during OnLoad; when set, it takes precedence over
        /// results in CreateChildControls.
        /// </summary>
        private String message;

        private Boolean _includeDescTerms;
        [Browsable(true),
        WebBrowsable(true),
        XmlElement(ElementName = "IncludeDescTerms"),
        DefaultValue(c_includeDescTerms),
        Personalizable(),
        WebDisplayName("Include Descendant Terms"),
        Category("BRARETIA KBase"),
        WebPartStorage(Storage.Shared),
        FriendlyName("Include Descendant Terms"),
        Description("Return the children of hierarchical terms.")]
        public Boolean IncludeDescTerms
        {
            get { return _includeDescTerms; }
            set { _includeDescTerms = value; }
        }

        public SMESearch()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Any failure in the lookup or the search is caught and kept in message instead of
            // breaking the page, so the web part shows the error text in place of results.
            try
            {
                // Retrieve the ID of the current article.
                var itemId = base.Page.Request.QueryString["ID"];
                Int32 listItemId = 0;
                // A missing or non-numeric ID leaves both searchResults and message null, so the
                // part renders nothing.
                if (Int32.TryParse(itemId, out listItemId))
                {
                    // The data context is opened on the current web's URL and disposed as soon as
                    // the category is read, before the search call runs.
                    using (KBaseDataContext dc = new KBaseDataContext(SPContext.Current.Web.Url))
                    {
                        categoryTaxId = GetListItemCategory(dc, listItemId);
                    }

                    // Call the search service to return the people responsible for the category.
                    searchResults = ExecutePeopleQuery(string.Format(keywordTemplate, categoryTaxId));
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
        }

        /// <summary>
        /// Returns the term GUID of the article's Category as a string, or an empty string when no
        /// article has that ID or the category is not a TaxonomyFieldValue; in that case the
        /// keyword query still runs with empty quotes.
        /// </summary>
        private string GetListItemCategory(KBaseDataContext dc, int listItemId)
        {
            string category = string.Empty;
            // Get the article.
            var query = from a in dc.Articles
                        where a.ID == listItemId
                        select a;

            // FirstOrDefault yields null when no article matches, which the check below turns into
            // the empty-string result.
            Article item = query.FirstOrDefault();

            if (item != null)
            {
                if (item.Category is TaxonomyFieldValue)
                {
                    var taxonomy = (TaxonomyFieldValue)item.Category;
                    category = taxonomy.TermGuid.ToString();
                }
            }

            return category;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The themable search stylesheet is registered on every request, including ones that
            // end in an error or in no output.
            CssRegistration.Register("Themable/search.css");
        }

        protected override void CreateChildControls()
        {
            // The error check comes first, so a stored message hides any results that were loaded
            // before the failure.
            if (!string.IsNullOrEmpty(message))
            {
                Literal literal = new Literal();
                literal.Text = string.Format("<br/><b>Error: </b> {0}", SPHttpUtility.HtmlEncode(message));
                this.Controls.Add(literal);
            }
            else if (searchResults != null)
            {
                this.Controls.Add(CreateUI());
            }
        }

        /// <summary>
        /// Builds one outer div holding a results div, with one card per result row in query order
        /// (rank descending), and marks the card that belongs to the signed-in user.
        /// </summary>
        private Control CreateUI()
        {
            int itemNumber = 0;
            String userName = null;

            // Under claims authentication the login name is an encoded claim, so it is decoded to
            // the plain account name for comparison with the AccountName column; a decode failure
            // leaves userName null, and then no card is marked as the viewer's own.
            if (SPContext.Current.Site.WebApplication.UseClaimsAuthentication)
            {
                SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                if (cpm != null)
                {
                    try
                    {
                        userName = cpm.DecodeClaim(SPContext.Current.Web.CurrentUser.LoginName).Value;
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                userName = SPContext.Current.Web.CurrentUser.LoginName;
            }

            HtmlGenericControl searchResultsMain = new HtmlGenericControl("div");
            searchResultsMain.Attributes.Add("class", "psrch-Main");

            HtmlGenericControl searchResultsWrapper = new HtmlGenericControl("div");
            searchResultsWrapper.Attributes.Add("class", "psrch-results");

            foreach (DataRow searchResult in searchResults.Rows)
            {
                itemNumber++;
                var accountName = searchResult["AccountName"].ToString();
                var isMyProfile = userName != null && userName.ToLower() == accountName.ToLower();

                HtmlGenericControl renderer = new HtmlGenericControl("div");
                // Only the first row gets the "first result" style. Row numbers start at 1 and
                // make the container, presence and link ids unique.
                if (itemNumber == 1)
                    renderer.Attributes.Add("class", "psrch-FirstFullResult");
                else
                    renderer.Attributes.Add("class", "psrch-FullResult");
                renderer.Attributes.Add("id", string.Format("Container{0}", itemNumber));

                HtmlGenericControl photoField = new HtmlGenericControl("div");
                photoField.Attributes.Add("id", "UserPhoto");
                HyperLink photoLink = new HyperLink();
                photoLink.ID = string.Format("CSR_IMGL_{0}", itemNumber);
                photoLink.ToolTip = searchResult["PreferredName"].ToString();
                photoLink.Text = searchResult["PreferredName"].ToString();
                // Fallback picture, replaced only when PictureURL is neither DBNull nor an empty
                // string.
                String userPicUrl = "/_layouts/images/o14_person_placeholder_96.png";
                if (searchResult["PictureURL"] != System.DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(searchResult["PictureURL"].ToString()))
                    {
                        userPicUrl = searchResult["PictureURL"].ToString();
                    }
                }
                photoLink.ImageUrl = userPicUrl;
                photoField.Controls.Add(photoLink);

                // The viewer's own card gets a "Me" label here and, further down, loses the
                // organizational chart action.
                if (isMyProfile)
                {
                    HtmlGenericControl colleagueField = new HtmlGenericControl("div");
                    colleagueField.Attributes.Add("id", "ColleagueField");
                    colleagueField.InnerText = "Me";
                    photoField.Controls.Add(colleagueField);
                }
                renderer.Controls.Add(photoField);

                HtmlGenericControl imnSpan = new HtmlGenericControl("span");
                imnSpan.Attributes.Add("id", "JBean");
                HtmlGenericControl imgAnchor = new HtmlGenericControl("a");
                imgAnchor.Attributes.Add("class", "ms-imnlink");
                imgAnchor.Attributes.Add("href", "javascript:;");
                // The presence icon's onload handler passes the work email to IMNRC, which is why
                // the address is encoded as a JavaScript string literal: quotes or backslashes in
                // it stay inside the script string.
                HtmlImage imgPresence = new HtmlImage();
                imgPresence.Attributes.Add("id", string.Format("CSRP_{0}", itemNumber));
                imgPresence.Attributes.Add("type", "smtp");
                imgPresence.Attributes.Add("ShowOfflinePawn", "1");
                imgPresence.Attributes.Add("onload", string.Format("IMNRC('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode(searchResult["WorkEmail"].ToString())));
                imgPresence.Src = "/_layouts/images/imnhdr.gif";
                imgPresence.Border = 0;
                imgPresence.Width = 12;
                imgPresence.Height = 12;
                imgAnchor.Controls.Add(imgPresence);
                imnSpan.Controls.Add(imgAnchor);
                renderer.Controls.Add(imnSpan);

                HtmlGenericControl contactInfoWrapper = new HtmlGenericControl("div");
                contactInfoWrapper.Attributes.Add("id", "ContactInfo");
                HtmlGenericControl cardInfo = new HtmlGenericControl("ul");
                cardInfo.Attributes.Add("id", "MiniContactCard");
                HtmlGenericControl nameField = new HtmlGenericControl("li");
                nameField.Attributes.Add("id", "NameField");
                HyperLink hyperLink = new HyperLink();
                hyperLink.ID = string.Format("CSR_{0}", itemNumber);
                // The name links to the result's Path value, and the same PreferredName is used
                // for the photo text and tooltip above.
                hyperLink.NavigateUrl = searchResult["Path"].ToString();
                hyperLink.Text = searchResult["PreferredName"].ToString();
                nameField.Controls.Add(hyperLink);
                cardInfo.Controls.Add(nameField);

                HtmlGenericControl emailField = new HtmlGenericControl("li");
                emailField.Attributes.Add("id", "EmailField");
                hyperLink = new HyperLink();
                hyperLink.ID = string.Format("EmailLink_{0}", itemNumber);
                // The mailto link and its text both use the WorkEmail column as it comes from the
                // result row.
                hyperLink.NavigateUrl = string.Format("mailto:{0}", searchResult["WorkEmail"].ToString());
                hyperLink.Text = searchResult["WorkEmail"].ToString();
                emailField.Controls.Add(hyperLink);
                cardInfo.Controls.Add(emailField);
                contactInfoWrapper.Controls.Add(cardInfo);

                // Only other people's cards get the organizational chart link, built from their
                // HierarchyUrl.
                if (!isMyProfile)
                {
                    cardInfo = new HtmlGenericControl("ul");
                    cardInfo.Attributes.Add("id", "Actions");
                    HtmlGenericControl orgBrowserField = new HtmlGenericControl("li");
                    orgBrowserField.Attributes.Add("id", "OrgBrowserField");
                    hyperLink = new HyperLink();
                    hyperLink.ID = string.Format("OrgBrowserLink_{0}", itemNumber);
                    hyperLink.NavigateUrl = searchResult["HierarchyUrl"].ToString();
                    hyperLink.Text = "» Browse in organizational chart";
                    orgBrowserField.Controls.Add(hyperLink);
                    cardInfo.Controls.Add(orgBrowserField);
                    contactInfoWrapper.Controls.Add(cardInfo);
                }
                renderer.Controls.Add(contactInfoWrapper);

                HtmlGenericControl moreInfoWrapper = new HtmlGenericControl("div");
                moreInfoWrapper.Attributes.Add("MoreInfo", "Clear");
                moreInfoWrapper.Controls.Add(new Literal { Text = "&nbsp;" });
                renderer.Controls.Add(moreInfoWrapper);

                // A trailing div with a blank image closes each card after the photo, presence and
                // contact blocks.
                HtmlGenericControl clearWrapper = new HtmlGenericControl("div");
                clearWrapper.Attributes.Add("id", "Clear");
                HtmlImage blankImg = new HtmlImage();
                blankImg.Src = "/_layouts/images/blank.gif";
                clearWrapper.Controls.Add(blankImg);
                renderer.Controls.Add(clearWrapper);

                searchResultsWrapper.Controls.Add(renderer);
            }
            searchResultsMain.Controls.Add(searchResultsWrapper);
            return searchResultsMain;
        }       
        
        /// <summary>
        /// Gets the search proxy for the current site's service context, applies the fixed settings
        /// and loads the RelevantResults table into a DataTable named SearchResults; it returns
        /// null when that table is absent. An exception is rethrown wrapped, with the query text
        /// appended to its message, so the error shown by OnLoad names the restriction that failed.
        /// </summary>
        private DataTable ExecutePeopleQuery(String keywordQueryText)
        {
            DataTable searchQueryResults = null;
            try
            {
                SearchServiceApplicationProxy searchProxy = SearchServiceApplicationProxy.GetProxy(SPServiceContext.GetContext(SPContext.Current.Site));
                using (keywordQuery = new KeywordQuery(searchProxy))
                {
                    keywordQuery.QueryText = keywordQueryText;

                    // Set the properties for the query.
                    SetKeywordQueryProperties(keywordQuery);

                    // Execute the query.
                    ResultTableCollection resultTableCollection = keywordQuery.Execute();
                    Debug.WriteLine("Results: " + resultTableCollection.Count.ToString());
                    // Check to see if the relevant results table exists.
                    if (resultTableCollection.Exists(ResultType.RelevantResults))
                    {
                        var relevantResults = resultTableCollection[ResultType.RelevantResults];
                        searchQueryResults = new DataTable();
                        searchQueryResults.TableName = "SearchResults";
                        // Load reads every row of the relevant results into the new table, with
                        // OverwriteChanges as the load option.
                        searchQueryResults.Load(relevantResults, LoadOption.OverwriteChanges);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(string.Format("Error: {0}", ex.Message));
                throw new Exception(string.Format("{0} - keywordQueryText: {1}", ex.Message, keywordQueryText), ex);
            }
            return searchQueryResults;
        }

        /// <summary>
        /// Sets up a fixed query: at most 10 rows sorted by Rank descending, relevant results only,
        /// no nicknames, phonetic matching, stemming or FQL, and spellcheck on. It asks for the
        /// listed profile properties, among which CreateUI reads AccountName, PreferredName,
        /// PictureURL, HierarchyUrl, WorkEmail and Path.
        /// </summary>
        private void SetKeywordQueryProperties(KeywordQuery keywordQuery)
        {
            keywordQuery.RankingModelId = "D9BFB1A1-9036-4627-83B2-BBD9983AC8A1";
            keywordQuery.ResultsProvider = SearchProvider.SharepointSearch;
            keywordQuery.RowLimit = 10;
            keywordQuery.EnableNicknames = false;
            keywordQuery.EnablePhonetic = false;
            keywordQuery.EnableStemming = false;
            keywordQuery.ResultTypes = ResultType.RelevantResults;
            keywordQuery.EnableFQL = false;
            keywordQuery.EnableSpellcheck = SpellcheckMode.On;
            keywordQuery.SortList.Add("Rank", Microsoft.Office.Server.Search.Query.SortDirection.Descending);
            keywordQuery.SelectProperties.Add("AccountName");
            keywordQuery.SelectProperties.Add("PreferredName");
            keywordQuery.SelectProperties.Add("JobTitle");
            keywordQuery.SelectProperties.Add("Department");
            keywordQuery.SelectProperties.Add("WorkPhone");
            keywordQuery.SelectProperties.Add("PictureURL");
            keywordQuery.SelectProperties.Add("HierarchyUrl");
            keywordQuery.SelectProperties.Add("WorkEmail");
            keywordQuery.SelectProperties.Add("Path");
            keywordQuery.SelectProperties.Add("AboutMe");
            keywordQuery.SelectProperties.Add("Responsibilities");
        }
    }
}
