using System.Linq;

namespace BRARETIA.KBase.Core
{
    /// <summary>
    /// Holds application constant values for things that do not need to be in a configuration file
    /// or exposed in the UI.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// Private so no instance is made; only the nested constants are used.
        /// </summary>
        private Constants()
        {
        }
        
        /// <summary>
        /// Configuration specific fields and properties for things like file paths
        /// and list names that may change slightly from install to install but would
        /// not be quite as likely to change as configuration values.
        /// </summary>
        public class Configuration
        {
            public const string ArticleDetailPageName = "AppPages/ArticleDetails.aspx";
            
            /// <summary>
            /// These must match the list names in the ListAttribute values on KBaseDataContext,
            /// which are separate literals, so a rename needs both changed.
            /// </summary>
            public const string ArticleListName = "Articles";
            public const string LogListName = "Log";
        }

        /// <summary>
        /// Stores constant field and property values for the Article content type.
        /// </summary>
        public class Article
        {
            /// <summary>
            /// The name for the Article.Category field defined on the KBCategory enum type.
            /// </summary>
            public const string CategoryFieldName = "Category";
            /// <summary>
            /// The name for the Article.Status field defined by the Status enum type.
            /// </summary>
            public const string StatusFieldName = "KBStatus";
            /// <summary>
            /// The value for finalized Article.Status value.
            /// </summary>
            public const string StatusFinalValue = "Final";
        }
    }
}
