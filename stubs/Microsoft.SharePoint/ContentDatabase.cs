// Stand-in for SharePoint's content database: one XML file, named by the appSetting ContentDatabase
// (relative to the application's base directory), that holds the lists and their items, the current
// user, the claims setting, the term store, the people profiles and the feature element files to
// activate. Every open reads it anew; every change is made on a fresh read and saved at once.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static class ContentDatabase
    {
        private static readonly object Sync = new object();

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ContentDatabase"]); }
        }

        /// <summary>
        /// Where the feature element files are looked up: the web application's bin folder, or the
        /// program's own folder.
        /// </summary>
        internal static string BinDirectory
        {
            get { return HttpRuntime.AppDomainAppId != null ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory; }
        }

        internal static XElement Load()
        {
            lock (Sync)
            {
                return XDocument.Load(FilePath).Root;
            }
        }

        internal static void Change(Action<XElement> change)
        {
            lock (Sync)
            {
                XDocument doc = XDocument.Load(FilePath);
                change(doc.Root);
                doc.Save(FilePath);
            }
        }

        internal static XElement List(XElement root, string name)
        {
            return root.Element("Lists").Elements("List").FirstOrDefault(l => (string)l.Attribute("Name") == name);
        }
    }
}
