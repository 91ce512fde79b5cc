// Stand-in for the SharePoint server object model (Microsoft.SharePoint): sites, webs, lists, items,
// moderation and item event receivers, over the content file of ContentDatabase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }

        /// <summary>
        /// The site and web at the current request's application URL; null outside a request.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                    return null;
                SPContext context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    string url = http.Request.Url.GetLeftPart(UriPartial.Authority) + http.Request.ApplicationPath.TrimEnd('/');
                    context = new SPContext { Site = new SPSite(url) };
                    context.Web = context.Site.OpenWeb();
                    http.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly XElement Content;
        private readonly SPWeb web;

        public SPSite(string requestUrl)
        {
            Url = requestUrl.TrimEnd('/');
            Content = ContentDatabase.Load();
            WebApplication = new SPWebApplication { UseClaimsAuthentication = (bool?)Content.Attribute("ClaimsAuthentication") ?? false };
            web = new SPWeb(this);
        }

        public string Url { get; private set; }

        public SPWebApplication WebApplication { get; private set; }

        /// <summary>
        /// Returns the one SPWeb built in the constructor on every call, unlike SharePoint, where
        /// each OpenWeb call opens a new SPWeb.
        /// </summary>
        public SPWeb OpenWeb()
        {
            return web;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike SharePoint, where it releases the site's
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb
    {
        internal SPWeb(SPSite site)
        {
            Site = site;
            Lists = new SPListCollection(this);
            XElement user = site.Content.Element("CurrentUser");
            CurrentUser = new SPUser { ID = (int)user.Attribute("ID"), Name = (string)user.Attribute("Name"), LoginName = (string)user.Attribute("LoginName") };
        }

        public SPSite Site { get; private set; }

        public string Url
        {
            get { return Site.Url; }
        }

        public SPListCollection Lists { get; private set; }

        public SPUser CurrentUser { get; private set; }
    }

    public class SPUser
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        public string LoginName { get; internal set; }
    }

    public class SPListCollection
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList TryGetList(string listTitle)
        {
            XElement list = ContentDatabase.List(web.Site.Content, listTitle);
            return list == null ? null : new SPList(web, list);
        }
    }

    public class SPList
    {
        private static readonly XNamespace ElementsNamespace = "http://schemas.microsoft.com/sharepoint/";
        internal readonly XElement Element;

        internal SPList(SPWeb web, XElement element)
        {
            ParentWeb = web;
            Element = element;
            Fields = new Dictionary<string, SPField>();
            foreach (XElement field in element.Elements("Field"))
            {
                string name = (string)field.Attribute("Name");
                Fields[name] = (string)field.Attribute("Type") == "TaxonomyFieldType"
                    ? new TaxonomyField((Guid)field.Attribute("SspId"), (Guid)field.Attribute("TermSetId"))
                    : new SPField();
            }
        }

        public SPWeb ParentWeb { get; private set; }

        public string Title
        {
            get { return (string)Element.Attribute("Name"); }
        }

        public IDictionary<string, SPField> Fields { get; private set; }

        internal IEnumerable<SPListItem> Items
        {
            get { return Element.Elements("Item").Select(i => new SPListItem(this, new XElement(i))); }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = Items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist: " + id);
            return item;
        }

        /// <summary>
        /// The receivers of one event type that the activated features' element files register on
        /// this list (Receivers ListUrl = the list's Url).
        /// </summary>
        internal IEnumerable<SPItemEventReceiver> Receivers(string eventType)
        {
            foreach (XElement feature in ParentWeb.Site.Content.Elements("Feature"))
            {
                XDocument elements = XDocument.Load(Path.Combine(ContentDatabase.BinDirectory, (string)feature.Attribute("Elements")));
                foreach (XElement receivers in elements.Root.Elements(ElementsNamespace + "Receivers"))
                {
                    if ((string)receivers.Attribute("ListUrl") != (string)Element.Attribute("Url"))
                        continue;
                    foreach (XElement receiver in receivers.Elements(ElementsNamespace + "Receiver"))
                    {
                        if ((string)receiver.Element(ElementsNamespace + "Type") != eventType)
                            continue;
                        Type type = Type.GetType((string)receiver.Element(ElementsNamespace + "Class") + ", " + (string)receiver.Element(ElementsNamespace + "Assembly"), true);
                        yield return (SPItemEventReceiver)Activator.CreateInstance(type);
                    }
                }
            }
        }
    }

    public class SPField
    {
    }

    public class SPListItem
    {
        internal readonly XElement Element;
        private readonly Hashtable changes = new Hashtable();

        internal SPListItem(SPList list, XElement element)
        {
            ParentList = list;
            Element = element;
            ModerationInformation = new SPModerationInformation(this);
        }

        public SPList ParentList { get; private set; }

        public int ID
        {
            get { return (int)Element.Element("ID"); }
        }

        public SPModerationInformation ModerationInformation { get; private set; }

        /// <summary>
        /// A taxonomy field's value is a TaxonomyFieldValue; every other value is the stored text.
        /// </summary>
        public object this[string fieldName]
        {
            // Every non-taxonomy value comes back as its stored text here, unlike SharePoint,
            // which returns typed values such as a DateTime for date fields.
            get
            {
                string text = (string)Element.Element(fieldName);
                if (string.IsNullOrEmpty(text))
                    return null;
                SPField field;
                if (ParentList.Fields.TryGetValue(fieldName, out field) && field is TaxonomyField)
                    return new TaxonomyFieldValue(text);
                return text;
            }
            set
            {
                changes[fieldName] = value;
                Element.SetElementValue(fieldName, ToText(value));
            }
        }

        internal static string ToText(object value)
        {
            TaxonomyFieldValue term = value as TaxonomyFieldValue;
            if (term != null)
                return term.Label + "|" + term.TermGuid;
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves the item, then calls the list's ItemUpdated receivers with the values set on it.
        /// </summary>
        public void Update()
        {
            ContentDatabase.Change(root =>
                ContentDatabase.List(root, ParentList.Title).Elements("Item").Single(i => (int)i.Element("ID") == ID).ReplaceWith(Element));
            SPItemEventProperties properties = new SPItemEventProperties(ParentList.ParentWeb, this, (Hashtable)changes.Clone());
            changes.Clear();
            // Receivers run at once, after the save and with no ItemUpdating step, unlike
            // SharePoint, where ItemUpdated receivers run asynchronously unless they are
            // registered as synchronous.
            foreach (SPItemEventReceiver receiver in ParentList.Receivers("ItemUpdated"))
            {
                receiver.ItemUpdated(properties);
            }
        }
    }

    public class SPModerationInformation
    {
        private readonly SPListItem item;

        internal SPModerationInformation(SPListItem item)
        {
            this.item = item;
        }

        public SPModerationStatusType Status
        {
            get { return (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), (string)item.Element.Element("_ModerationStatus")); }
            set { item.Element.SetElementValue("_ModerationStatus", value.ToString()); }
        }
    }

    public enum SPModerationStatusType
    {
        Approved = 0,
        Denied = 1,
        Pending = 2,
        Draft = 3,
        Scheduled = 4
    }

    public class SPItemEventReceiver
    {
        public virtual void ItemUpdated(SPItemEventProperties properties)
        {
        }
    }

    public class SPItemEventProperties
    {
        internal SPItemEventProperties(SPWeb web, SPListItem listItem, Hashtable afterProperties)
        {
            Web = web;
            ListItem = listItem;
            AfterProperties = afterProperties;
        }

        public SPWeb Web { get; private set; }

        public SPListItem ListItem { get; private set; }

        /// <summary>
        /// The field values set on the item before Update; a field not set is null.
        /// </summary>
        public Hashtable AfterProperties { get; private set; }
    }

    public class SPServiceContext
    {
        public SPSite Site { get; private set; }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext { Site = site };
        }
    }
}
