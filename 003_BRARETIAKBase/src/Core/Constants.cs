namespace BRARETIA.KBase.Core
{
    public sealed class Constants
    {
        private Constants() { }
        /// <summary>
        /// These strings must match the list and field names used as literals elsewhere, such as
        /// "Articles", "Category" and "KBStatus".
        /// </summary>
        public class Configuration
        {
            public const string ArticleDetailPageName = "AppPages/ArticleDetails.aspx";
            public const string ArticleListName = "Articles";
            public const string LogListName = "Log";
        }

        public  class Article
        {
            public const string CategoryFieldName = "Category";
            public const string StatusFieldName = "KBStatus";
            /// <summary>
            /// Matches the choice value declared on Status.Final.
            /// </summary>
            public const string StatusFinalValue = "Final";
        }
    }
}
