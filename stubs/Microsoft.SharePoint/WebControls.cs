// Stand-in for SharePoint's page helpers: encoding (Microsoft.SharePoint.Utilities), CSS
// registration (Microsoft.SharePoint.WebControls) and the web part attributes and zone
// (Microsoft.SharePoint.WebPartPages). The zone renders each web part the way SharePoint's zone
// does, by its child controls.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Encodes the text and keeps its line breaks as &lt;br&gt;.
        /// </summary>
        public static string HtmlEncodeAllowSimpleTextFormatting(string text)
        {
            return (HttpUtility.HtmlEncode(text) ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br>");
        }

        public static string EcmaScriptStringLiteralEncode(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public static class CssRegistration
    {
        /// <summary>
        /// Links the style sheet of the layouts folder in the current page's head.
        /// </summary>
        public static void Register(string name)
        {
            Page page = HttpContext.Current.CurrentHandler as Page;
            if (page != null && page.Header != null)
            {
                HtmlLink link = new HtmlLink { Href = "/_layouts/15/" + name };
                link.Attributes["rel"] = "stylesheet";
                page.Header.Controls.Add(link);
            }
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }
    }

    /// <summary>
    /// Holds web parts as child controls and renders each one's child controls.
    /// </summary>
    public class WebPartZone : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control child in Controls)
            {
                if (child is WebPart)
                {
                    foreach (Control c in child.Controls)
                        c.RenderControl(writer);
                }
                else
                {
                    child.RenderControl(writer);
                }
            }
        }
    }
}
