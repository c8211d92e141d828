/*
 * Finds the accounts at the top of the organisation by running a full-text SQL search against the
 * given search scope and reading each result's account name and manager property. Find pages
 * through the results with GetResults, merges each page into one account-to-manager map via
 * ParseAccountsInOrganisation, then picks the roots. An account is a root when it has no manager
 * value, or when its manager is not itself among the accounts returned. Find needs a current HTTP
 * request, since the site comes from the request context.
 */
namespace BraleTo.SharePoint.CysaVik
{
    using BraleTo.SharePoint.CysaVik.Common;
    using Microsoft.Office.Server.Search.Query;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Finds the root accounts of the organisation using a full text SQL search query
    /// </summary>
    public class SqlOrganisationRootNodeFinder : IRootNodeFinder
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="SqlOrganisationRootNodeFinder"/> class
        /// </summary>
        public SqlOrganisationRootNodeFinder()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Search scope name placed in the query's WHERE clause; it defaults to "People" and a null
        /// value is sent as an empty string.
        /// </summary>
        public string Scope
        {
            get { return _scope; }

            set { _scope = value; }
        }

        #endregion


        #region IRootNodeFinder Members

        /// <summary>
        /// Returns result
        /// </summary>
        public IEnumerable<string> Find()
        {
            // Left null when no accounts are found, so Find returns null rather than an empty
            // sequence in that case.
            IEnumerable<string> rootNodes = null;

            string accountsInRangeQuery = this.GetAccountsInOrganisationQuery();
            // Resolves the site from HttpContext.Current, so this only works inside a SharePoint
            // web request.
            SPSite rootSite = SPControl.GetContextSite(HttpContext.Current);

            Dictionary<string, string> accountsInOrganisation = null;

            IEnumerable<string> ManagersDoesNotExists = null;
            int itemsPerQueryInUserProfile = Constants.ItemsPerQueryLimitInUserProfile;
            int totalRows = itemsPerQueryInUserProfile;
            int rowLimit = itemsPerQueryInUserProfile;
            // Pages through the search results. totalRows starts one page ahead and grows by a
            // page each time a full page comes back; a short page sets it to startRow so the loop
            // ends. Example with a page size of 500: rows 0, 500 and 1000 are requested (StartRow
            // is zero-based), and if the third page holds 200 rows the loop stops there.
            for (int startRow = 0; startRow <= totalRows; startRow += rowLimit)
            {
                // Each page's ResultTable is disposed at the end of its iteration, after its rows
                // have been parsed into the map.
                using (ResultTable results = GetResults(accountsInRangeQuery, rootSite, startRow, rowLimit))
                {
                    // Still null after an earlier page if ParseAccountsInOrganisation returned
                    // null for it (no table or zero total rows), so a later page can become the
                    // first map.
                    if (accountsInOrganisation == null)
                    {
                        accountsInOrganisation = ParseAccountsInOrganisation(results);
                    }
                    else
                    {
                        Dictionary<string, string> accounts = ParseAccountsInOrganisation(results);
                        if (accounts != null)
                        {
                            // ToDictionary rebuilds the map with the default, case-sensitive key
                            // comparer rather than the ignore-case one used while parsing, and
                            // throws if an account key appears on two pages.
                            accountsInOrganisation = accountsInOrganisation.Concat(accounts).ToDictionary(x => x.Key, x => x.Value);
                        }
                    }
                    // A null table counts as a short page and ends the loop.
                    if (results != null && results.RowCount >= rowLimit) totalRows += rowLimit;
                    else totalRows = startRow;
                }
            }
            // Splits the map into accounts with no manager value, which are roots already, and
            // accounts that name a manager.
            if (accountsInOrganisation != null && accountsInOrganisation.Count > 0)
            {
                Dictionary<string, string> rootAccounts = null;
                rootAccounts  = accountsInOrganisation.Where(p => string.IsNullOrEmpty(p.Value)).Select(p => new { Key = p.Key, Value = p.Value }).ToDictionary(t => t.Key, t => t.Value);
                Dictionary<string, string> managers = accountsInOrganisation.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => new { Key = p.Key, Value = p.Value }).ToDictionary(t => t.Key, t => t.Value);
                // Manager names are de-duplicated ignoring case before they are checked against
                // the known accounts.
                IEnumerable<string> uniqueManagerList = managers.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Value).Distinct(StringComparer.OrdinalIgnoreCase);
                int managerCount = uniqueManagerList.Count();
                IEnumerable<string> ManagerAccounts = uniqueManagerList;

                // Managers that never appear as an account key, compared ignoring case; this query
                // is deferred and runs again each time it is enumerated.
                ManagersDoesNotExists = ManagerAccounts.Where(p => !accountsInOrganisation.Keys.Contains(p, StringComparer.OrdinalIgnoreCase));

                if (rootNodes == null)
                {
                    if (rootAccounts != null)
                        rootNodes = rootAccounts.Select(p => p.Key);
                }
                else
                {
                    rootNodes = rootNodes.Union(rootAccounts.Select(p => p.Key));
                }

                // Adds every account whose manager is missing from the results. Example: A has no
                // manager, B reports to A, C reports to X, and X was not returned; roots are A
                // plus C, while B is left out.
                if (ManagersDoesNotExists != null)
                {
                    if (rootNodes != null)
                        rootNodes = rootNodes.Union(managers.Where(p => ManagersDoesNotExists.Contains(p.Value, StringComparer.OrdinalIgnoreCase)).Select(p => p.Key));
                    else
                        rootNodes = managers.Where(p => ManagersDoesNotExists.Contains(p.Value, StringComparer.OrdinalIgnoreCase)).Select(p => p.Key);
                }
            }

            // Union removes repeats with the default, case-sensitive comparer.
            return rootNodes;
        }

        #endregion
       

        /// <summary>
        /// Builds the query that selects the manager property and AccountName from scope() for one
        /// scope; single quotes in the scope are doubled so it stays inside the string literal,
        /// e.g. O'Neil becomes 'O''Neil'.
        /// </summary>
        private string GetAccountsInOrganisationQuery()
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append(@"SELECT ")
                .Append(Constants.PropertyNameOrgChartManager).Append(", ")
                .Append("AccountName")
                .Append(" FROM scope() WHERE \"SCOPE\" = '")
                .Append((this._scope ?? string.Empty).Replace("'", "''"))
                .Append("'");

            return queryBuilder.ToString();
        }
        /// <summary>
        /// Opens a new SPSite from the context site's URL and runs one page of the query, with
        /// StartRow as a zero-based offset and RowLimit as the page size. Returns the
        /// relevant-results table, or null when Execute returns null; the caller disposes the
        /// table.
        /// </summary>
        private static ResultTable GetResults(string accountsInRangeQuery, SPSite rootSite, int StartRow, int RowLimit)
        {
            string strSiteURL = rootSite.Url;
            using (SPSite site = new SPSite(strSiteURL))
            {
                using (Query query = new FullTextSqlQuery(site))
                {
                    query.QueryText = accountsInRangeQuery;
                    query.KeywordInclusion = KeywordInclusion.AllKeywords;
                    query.EnableStemming = true;
                    query.TrimDuplicates = true;

                    query.StartRow = StartRow;
                    query.RowLimit = RowLimit;
                    query.ResultTypes = ResultType.RelevantResults;

                    ResultTableCollection queryResults = null;

                    queryResults = query.Execute();

                    if (queryResults != null)
                        return queryResults[ResultType.RelevantResults];

                    return null;
                }
            }
        }
        /// <summary>
        /// Maps account name to manager for one page, with keys compared ignoring case. Returns
        /// null when the table is null or its TotalRows is zero. Each field value goes through
        /// Utilities with ", " as its separator argument, and a manager can be null or empty.
        /// </summary>
        private static Dictionary<string, string> ParseAccountsInOrganisation(ResultTable resultTable)
        {
            Dictionary<string, string> accountsFound = null;

            if (resultTable != null)
            {
                int accountCount = resultTable.TotalRows;
                if (accountCount > 0)
                {
                    accountsFound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    while (resultTable.Read())
                    {
                        string account = null;
                        string manager = null;

                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string fieldName = resultTable.GetName(i);
                            string fieldValue = Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");
                            if (fieldName.Equals(@"AccountName", StringComparison.OrdinalIgnoreCase))
                            {
                                account = fieldValue;
                            }
                            else if (fieldName.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase))
                            {
                                manager = fieldValue;
                            }
                        }
                        // Rows without an account name are skipped; the same account twice in one
                        // page makes Add throw.
                        if (!string.IsNullOrEmpty(account)) accountsFound.Add(account, manager);
                    }
                }
            }
            return accountsFound;
        }
        /// <summary>
        /// Reads only the account names from a table into a list, keeping duplicates, and returns
        /// null for a null table or zero total rows.
        /// </summary>
        private IEnumerable<string> ParseAccountsOutOfOrganisation(ResultTable resultTable)
        {
            List<string> accountsFound = null;
            if (resultTable != null)
            {
                int accountCount = resultTable.TotalRows;
                if (accountCount > 0)
                {
                    accountsFound = new List<string>();
                    while (resultTable.Read())
                    {
                        string account = null;
                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string fieldName = resultTable.GetName(i);
                            string fieldValue = Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");
                            if (fieldName.Equals(@"AccountName", StringComparison.OrdinalIgnoreCase))
                            {
                                account = fieldValue;
                            }
                        }

                        if (!string.IsNullOrEmpty(account))
                            accountsFound.Add(account);
                    }
                }
            }

            return accountsFound;
        }

        #region Private Fields
        private string _scope = "People";

        #endregion
    }
}
