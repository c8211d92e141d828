// Stand-in for MOSS 2007 Enterprise Search queries (Microsoft.Office.Server.Search.Query):
// FullTextSqlQuery (search SQL, see FullTextSqlParser) and KeywordQuery (keyword syntax) over
// the People scope (PeopleIndex: the farm data file's user profiles), with StartRow/RowLimit
// paging. Results come back as a ResultTable (an IDataReader) of the relevant results.
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint;

    [Flags]
    public enum ResultType
    {
        None = 0,
        RelevantResults = 1,
        SpecialTermResults = 2,
        HighConfidenceResults = 4,
        DefinitionResults = 8
    }

    public enum KeywordInclusion
    {
        AllKeywords,
        AnyKeyword
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public abstract partial class Query : IDisposable
    {
        private int rowLimit = 50;

        protected Query()
        {
            ResultTypes = ResultType.RelevantResults;
        }

        public string QueryText { get; set; }
        public KeywordInclusion KeywordInclusion { get; set; }
        /// <summary>
        /// EnableStemming and TrimDuplicates are only stored here, and no matching code reads them.
        /// The real query applies stemming and removes duplicate results.
        /// </summary>
        public bool EnableStemming { get; set; }
        public bool TrimDuplicates { get; set; }
        public ResultType ResultTypes { get; set; }

        /// <summary>Zero-based index of the first row returned.</summary>
        public int StartRow { get; set; }

        public int RowLimit
        {
            get { return rowLimit; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                rowLimit = value;
            }
        }

        public ResultTableCollection Execute()
        {
            List<string> columns;
            List<XElement> rows = Run(out columns);
            ResultTableCollection results = new ResultTableCollection();
            // This stub builds only the relevant results table. A request for special term, high
            // confidence or definition results adds no table for them, whereas the real search can
            // return those tables.
            if ((ResultTypes & ResultType.RelevantResults) != 0)
            {
                List<XElement> page = rows.Skip(Math.Max(StartRow, 0)).Take(RowLimit).ToList();
                results.Add(ResultType.RelevantResults, new ResultTable(columns, page, rows.Count));
            }
            return results;
        }

        /// <summary>All matching profiles in result order, and the columns to return.</summary>
        internal abstract List<XElement> Run(out List<string> columns);

        internal static List<XElement> Sort(IEnumerable<XElement> rows, IList<KeyValuePair<string, bool>> orderBy)
        {
            List<XElement> list = rows.ToList();
            if (orderBy.Count == 0) return list;
            IOrderedEnumerable<XElement> sorted = null;
            foreach (KeyValuePair<string, bool> key in orderBy)
            {
                string column = key.Key;
                Func<XElement, string> value = p => PeopleIndex.Text(PeopleIndex.Value(p, column)) ?? "";
                if (sorted == null)
                {
                    sorted = key.Value ? list.OrderByDescending(value, StringComparer.OrdinalIgnoreCase) : list.OrderBy(value, StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    sorted = key.Value ? sorted.ThenByDescending(value, StringComparer.OrdinalIgnoreCase) : sorted.ThenBy(value, StringComparer.OrdinalIgnoreCase);
                }
            }
            return sorted.ToList();
        }

        public void Dispose() { }
    }

    /// <summary>A search SQL query over the People scope.</summary>
    public partial class FullTextSqlQuery : Query
    {
        /// <summary>
        /// The site is only checked for null. Every query reads the same farm data profiles
        /// whatever site is passed, unlike the real query, which runs against that site's search
        /// service.
        /// </summary>
        public FullTextSqlQuery(SPSite site)
        {
            if (site == null) throw new ArgumentNullException("site");
        }

        internal override List<XElement> Run(out List<string> columns)
        {
            FullTextSqlParser parsed = new FullTextSqlParser(QueryText);
            columns = parsed.Columns;
            return Sort(PeopleIndex.Profiles.Where(parsed.Where), parsed.OrderBy);
        }
    }

    /// <summary>
    /// A keyword query over the People scope: property:value restrictions (scope:people matches
    /// every profile) and words, each found in any property; the columns are the select properties.
    /// </summary>
    public partial class KeywordQuery : Query
    {
        private readonly StringCollection selectProperties = new StringCollection();
        private readonly SortCollection sortList = new SortCollection();

        public KeywordQuery(ServerContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
        }

        public StringCollection SelectProperties { get { return selectProperties; } }

        public SortCollection SortList { get { return sortList; } }

        internal override List<XElement> Run(out List<string> columns)
        {
            columns = selectProperties.Count > 0
                ? selectProperties.Cast<string>().ToList()
                : new List<string> { "AccountName", "PreferredName", "WorkEmail" };
            List<Func<XElement, bool>> terms = new List<Func<XElement, bool>>();
            foreach (string raw in System.Text.RegularExpressions.Regex.Matches(QueryText ?? "", "\\S+:\"[^\"]*\"|\"[^\"]*\"|\\S+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value))
            {
                int colon = raw.IndexOf(':');
                if (colon > 0)
                {
                    string property = raw.Substring(0, colon);
                    string value = raw.Substring(colon + 1).Trim('"');
                    terms.Add(p => (PeopleIndex.Text(PeopleIndex.Value(p, property)) ?? "").Equals(value, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    string word = raw.Trim('"');
                    // A word matches as a case-insensitive substring of any property value, so
                    // "ann" matches "Joanne". Real keyword search matches indexed words instead.
                    terms.Add(p => PeopleIndex.ManagedPropertyNames.Any(n => (PeopleIndex.Text(PeopleIndex.Value(p, n)) ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
                }
            }
            IEnumerable<XElement> rows = PeopleIndex.Profiles.Where(p => terms.Count == 0
                || (KeywordInclusion == KeywordInclusion.AnyKeyword ? terms.Any(t => t(p)) : terms.All(t => t(p))));
            // Rank keys are dropped, so sorting by Rank leaves matches in data file order. The
            // real search orders them by relevance.
            return Sort(rows, sortList.Where(k => !k.Key.Equals("Rank", StringComparison.OrdinalIgnoreCase)).ToList());
        }
    }

    public partial class SortCollection : List<KeyValuePair<string, bool>>
    {
        public void Add(string strProperty, SortDirection direction)
        {
            Add(new KeyValuePair<string, bool>(strProperty, direction == SortDirection.Descending));
        }
    }

    public partial class ResultTableCollection
    {
        private readonly Dictionary<ResultType, ResultTable> tables = new Dictionary<ResultType, ResultTable>();

        internal void Add(ResultType type, ResultTable table)
        {
            tables[type] = table;
        }

        public ResultTable this[ResultType type]
        {
            get
            {
                ResultTable table;
                return tables.TryGetValue(type, out table) ? table : null;
            }
        }
    }
}
