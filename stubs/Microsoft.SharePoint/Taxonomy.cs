// Stand-in for SharePoint's managed metadata (Microsoft.SharePoint.Taxonomy): the term store of the
// content file, taxonomy fields and values, and the term picker as a text input that posts back
// its "Label|Guid" text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyField : SPField
    {
        internal TaxonomyField(Guid sspId, Guid termSetId)
        {
            SspId = sspId;
            TermSetId = termSetId;
        }

        public Guid SspId { get; private set; }

        public Guid TermSetId { get; private set; }
    }

    public class TaxonomySession
    {
        public TaxonomySession(SPSite site)
        {
            TermStores = site.Content.Elements("TermStore").Select(e => new TermStore(e)).ToDictionary(s => s.Id);
        }

        public IDictionary<Guid, TermStore> TermStores { get; private set; }
    }

    public class TermStore
    {
        private readonly XElement element;

        internal TermStore(XElement element)
        {
            this.element = element;
            Id = (Guid)element.Attribute("Id");
        }

        public Guid Id { get; private set; }

        public TermSet GetTermSet(Guid termSetId)
        {
            XElement termSet = element.Elements("TermSet").FirstOrDefault(e => (Guid)e.Attribute("Id") == termSetId);
            return termSet == null ? null : new TermSet(this, termSet);
        }
    }

    public class TermSet
    {
        internal TermSet(TermStore termStore, XElement element)
        {
            TermStore = termStore;
            Id = (Guid)element.Attribute("Id");
            Terms = element.Elements("Term").Select(e => new Term { Id = (Guid)e.Attribute("Id"), Name = (string)e.Attribute("Name") }).ToList();
        }

        public Guid Id { get; private set; }

        public TermStore TermStore { get; private set; }

        public IList<Term> Terms { get; private set; }
    }

    public class Term
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }
    }

    public class TaxonomyFieldValue
    {
        /// <summary>
        /// Reads a "Label|Guid" pair.
        /// </summary>
        public TaxonomyFieldValue(string labelGuidPair)
        {
            int separator = labelGuidPair.LastIndexOf('|');
            Label = labelGuidPair.Substring(0, separator);
            TermGuid = labelGuidPair.Substring(separator + 1);
        }

        public string Label { get; set; }

        public string TermGuid { get; set; }
    }

    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        /// <summary>
        /// The field value is ignored and the collection starts empty, unlike SharePoint, which
        /// fills the collection from that value.
        /// </summary>
        public TaxonomyFieldValueCollection(string fieldValue)
        {
        }

        /// <summary>
        /// Reads "Label|Guid" pairs separated by ';'.
        /// </summary>
        public void PopulateFromLabelGuidPairs(string text)
        {
            Clear();
            AddRange(text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => new TaxonomyFieldValue(p)));
        }
    }

    public class TaxonomyWebTaggingControl : TextBox
    {
        public TaxonomyWebTaggingControl()
        {
            SspId = new List<Guid>();
            TermSetId = new List<Guid>();
        }

        public List<Guid> SspId { get; private set; }

        public List<Guid> TermSetId { get; private set; }

        /// <summary>
        /// This setting and those after it are only stored, because the stub's picker is a plain
        /// text box. SharePoint's picker uses them to drive term lookup and display.
        /// </summary>
        public bool AllowFillIn { get; set; }

        public Guid AnchorId { get; set; }

        public bool ExcludeKeyword { get; set; }

        public bool IsAddTerms { get; set; }

        public bool IsDisplayPickerButton { get; set; }

        public bool IsIgnoreFormatting { get; set; }

        public bool IsIncludeDeprecated { get; set; }

        public bool IsIncludeUnavailable { get; set; }

        public bool IsIncludePathData { get; set; }

        public bool IsIncludeTermSetName { get; set; }

        public bool IsMulti { get; set; }

        public bool IsSpanTermSets { get; set; }

        public bool IsSpanTermStores { get; set; }

        public bool IsUseCommaAsDelimiter { get; set; }

        public int Language { get; set; }

        public Uri WebServiceUrl { get; set; }

        /// <summary>
        /// True when the text holds one pair (or more, if IsMulti) and each names a term of the
        /// configured term sets by its label and id.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            TaxonomyFieldValueCollection values = new TaxonomyFieldValueCollection(string.Empty);
            values.PopulateFromLabelGuidPairs(Text);
            TaxonomySession session = new TaxonomySession(SPContext.Current.Site);
            List<Term> terms = new List<Term>();
            for (int i = 0; i < SspId.Count && i < TermSetId.Count; i++)
            {
                TermStore store;
                TermSet termSet = session.TermStores.TryGetValue(SspId[i], out store) ? store.GetTermSet(TermSetId[i]) : null;
                if (termSet != null)
                    terms.AddRange(termSet.Terms);
            }
            errorMessage = values.Count == 0 || (values.Count > 1 && !IsMulti) ? "Pick one term." : string.Empty;
            foreach (TaxonomyFieldValue value in values)
            {
                if (!terms.Any(t => t.Name == value.Label && t.Id.ToString() == value.TermGuid.ToLowerInvariant()))
                    errorMessage = "No such term: " + value.Label;
            }
            return errorMessage.Length == 0;
        }
    }
}
