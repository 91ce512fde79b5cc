// Stand-in for SharePoint Server search (Microsoft.Office.Server.Search): a keyword query over the
// people profiles of the content file, honouring prop:"value" restrictions, the select properties
// and the row limit.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Administration
{
    public class SearchServiceApplicationProxy
    {
        internal SPSite Site { get; private set; }

        public static SearchServiceApplicationProxy GetProxy(SPServiceContext serviceContext)
        {
            return new SearchServiceApplicationProxy { Site = serviceContext.Site };
        }
    }
}

namespace Microsoft.Office.Server.Search.Query
{
    [Flags]
    public enum ResultType
    {
        None = 0,
        RelevantResults = 1,
        SpecialTermResults = 2,
        HighConfidenceResults = 4,
        DefinitionResults = 8
    }

    public enum SearchProvider
    {
        Default,
        SharepointSearch,
        FASTSearch
    }

    public enum SpellcheckMode
    {
        Off,
        On,
        Suggest
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public class KeywordQuery : IDisposable
    {
        private static readonly Regex Restriction = new Regex("(\\w+):\"([^\"]*)\"");
        private readonly SearchServiceApplicationProxy proxy;

        public KeywordQuery(SearchServiceApplicationProxy proxy)
        {
            this.proxy = proxy;
            SortList = new Dictionary<string, SortDirection>();
            SelectProperties = new StringCollection();
        }

        public string QueryText { get; set; }

        public string RankingModelId { get; set; }

        public SearchProvider ResultsProvider { get; set; }

        public int RowLimit { get; set; }

        public bool EnableNicknames { get; set; }

        public bool EnablePhonetic { get; set; }

        public bool EnableStemming { get; set; }

        public ResultType ResultTypes { get; set; }

        public bool EnableFQL { get; set; }

        public SpellcheckMode EnableSpellcheck { get; set; }

        public Dictionary<string, SortDirection> SortList { get; private set; }

        public StringCollection SelectProperties { get; private set; }

        /// <summary>
        /// The profiles each of whose restricted properties holds the value (among its
        /// ';'-separated values, ignoring case), as rows of the select properties.
        /// </summary>
        public ResultTableCollection Execute()
        {
            DataTable table = new DataTable();
            foreach (string property in SelectProperties)
                table.Columns.Add(property, typeof(string));
            IEnumerable<Match> restrictions = Restriction.Matches(QueryText).Cast<Match>().ToList();
            // Only the profiles of the content file are searched, and only prop:"value"
            // restrictions filter them; free keywords, SortList, RankingModelId, ResultsProvider
            // and the Enable settings are ignored, whereas the real query sends them to the search
            // service, which searches its index.
            foreach (XElement profile in proxy.Site.Content.Elements("Profile"))
            {
                if (table.Rows.Count == RowLimit)
                    break;
                if (restrictions.All(r => ((string)profile.Attribute(r.Groups[1].Value) ?? string.Empty).Split(';')
                    .Any(v => v.Length > 0 && string.Equals(v, r.Groups[2].Value, StringComparison.OrdinalIgnoreCase))))
                {
                    table.Rows.Add(SelectProperties.Cast<string>().Select(p => (object)(string)profile.Attribute(p) ?? DBNull.Value).ToArray());
                }
            }
            return new ResultTableCollection(ResultTypes, new ResultTable(table));
        }

        /// <summary>
        /// The query holds nothing here that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ResultTableCollection
    {
        private readonly ResultType types;
        private readonly ResultTable relevantResults;

        internal ResultTableCollection(ResultType types, ResultTable relevantResults)
        {
            this.types = types;
            this.relevantResults = relevantResults;
        }

        public int Count
        {
            get { return Exists(ResultType.RelevantResults) ? 1 : 0; }
        }

        /// <summary>
        /// Only RelevantResults can exist here: any other type gives false, and the indexer gives
        /// null for it, whereas the real collection can hold a table for each result type that is
        /// requested and returned.
        /// </summary>
        public bool Exists(ResultType type)
        {
            return type == ResultType.RelevantResults && (types & type) == type;
        }

        public ResultTable this[ResultType type]
        {
            get { return Exists(type) ? relevantResults : null; }
        }
    }

    /// <summary>
    /// The rows of one result type, read as an IDataReader.
    /// </summary>
    public class ResultTable : IDataReader
    {
        private readonly DataTableReader reader;

        internal ResultTable(DataTable table)
        {
            reader = table.CreateDataReader();
        }

        public object this[int i] { get { return reader[i]; } }
        public object this[string name] { get { return reader[name]; } }
        public int Depth { get { return reader.Depth; } }
        public bool IsClosed { get { return reader.IsClosed; } }
        public int RecordsAffected { get { return reader.RecordsAffected; } }
        public int FieldCount { get { return reader.FieldCount; } }
        public void Close() { reader.Close(); }
        public void Dispose() { reader.Dispose(); }
        public bool GetBoolean(int i) { return reader.GetBoolean(i); }
        public byte GetByte(int i) { return reader.GetByte(i); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
        public char GetChar(int i) { return reader.GetChar(i); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { return reader.GetData(i); }
        public string GetDataTypeName(int i) { return reader.GetDataTypeName(i); }
        public DateTime GetDateTime(int i) { return reader.GetDateTime(i); }
        public decimal GetDecimal(int i) { return reader.GetDecimal(i); }
        public double GetDouble(int i) { return reader.GetDouble(i); }
        public Type GetFieldType(int i) { return reader.GetFieldType(i); }
        public float GetFloat(int i) { return reader.GetFloat(i); }
        public Guid GetGuid(int i) { return reader.GetGuid(i); }
        public short GetInt16(int i) { return reader.GetInt16(i); }
        public int GetInt32(int i) { return reader.GetInt32(i); }
        public long GetInt64(int i) { return reader.GetInt64(i); }
        public string GetName(int i) { return reader.GetName(i); }
        public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public string GetString(int i) { return reader.GetString(i); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public int GetValues(object[] values) { return reader.GetValues(values); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public bool NextResult() { return reader.NextResult(); }
        public bool Read() { return reader.Read(); }
    }
}
