/*
 * Finds the root accounts of an org chart limited to one range, using SharePoint full-text SQL
 * search over a people scope. Find first queries every account whose range property equals
 * RangeFieldValue and maps each account to its manager. It then asks, in batches sized by
 * SearchQueryLimit, which of those managers lie outside the range. An in-range account becomes a
 * root when its manager is outside the range, is empty, or is not itself an in-range account. Find
 * returns null when no account is in range.
 */
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;

namespace BraleTo.SharePoint.CysaVik
{
    public class SqlRangeRootNodeFinder : IRootNodeFinder
    {
        /// <summary>
        /// Appended unquoted as a property name in every query, tested with = for the in-range
        /// query and != for the out-of-range one.
        /// </summary>
        private string _rangeFieldName;
        /// <summary>
        /// Gets or sets the name of the internal SharePoint field on list
        /// </summary>
        public string RangeFieldName
        {
            get { return _rangeFieldName; }
            set { _rangeFieldName = value; }
        }

        private string _rangeFieldValue;
        /// <summary>
        /// Gets or sets the range field value to search for Manager accounts
        /// </summary>
        public string RangeFieldValue
        {
            get { return _rangeFieldValue; }
            set { _rangeFieldValue = value; }
        }

        /// <summary>
        /// Compared with the search "SCOPE" property; defaults to People.
        /// </summary>
        private string _scope = "People";
        /// <summary>
        /// Gets or sets Scope to find out the range SharePoint items
        /// </summary>
        public string Scope
        {
            get { return _scope; }
            set { _scope = value; }
        }

        private int _searchQueryLimit = 0;
       
        /// <summary>
        /// Maximum length in characters of one out-of-range query; the manager list is split into
        /// several queries to stay under it. Each query carries at least one manager, so with the
        /// default 0 every query carries exactly one.
        /// </summary>
        public int SearchQueryLimit
        {
            get { return _searchQueryLimit; }
            set { _searchQueryLimit = value; }
        }

        //Entry point
        public IEnumerable<string> Find()
        {
            IEnumerable<String> rootNodes = null;

            // The site comes from the current HttpContext, so one must be set before Find is
            // called.
            string accountsInRangeQuery = GetAccountsInRangeQuery();
            SPSite rootSite = SPControl.GetContextSite(HttpContext.Current);

            IEnumerable<string> ManagersDoesNotExists = null;
            Dictionary<string, string> accountsInRange = null;

            // The result table is disposed once it has been read into the dictionary; a null table
            // from GetResults is allowed by using and gives a null dictionary.
            using (var accountsInRangeResultTable = GetResults(accountsInRangeQuery, rootSite))
            {
                accountsInRange = ParseAccountsInRange(accountsInRangeResultTable);
            }

            if (accountsInRange != null && accountsInRange.Count > 0)
            {
                // Deferred and case-insensitive: "X" and "x" count as one manager, and the
                // sequence is re-evaluated on every Count and ElementAt.
                var managers = accountsInRange.Select(p => p.Value).Distinct(StringComparer.OrdinalIgnoreCase);

                int managerCounts = managers.Count();
                int processedIndex = 0;
                IEnumerable<string> outOfRangeManagers = null;

                // Batches cover the manager list in order; each one starts right after the last
                // manager the previous batch included.
                while (processedIndex < managerCounts)
                {
                    int processedManagerIndex = 0;
                    using (var resultTable = GetResults(GetOutOfRangeManagerQuery(managers, processedIndex, out processedManagerIndex), rootSite))
                    {
                        // Stays null until a batch returns rows; later non-null batches are
                        // concatenated lazily.
                        if(outOfRangeManagers == null)
                        {
                            outOfRangeManagers = ParseAccountsOutOfRange(resultTable);
                        }
                        else
                        {
                            var others = ParseAccountsOutOfRange(resultTable);
                            if (others != null)
                            {
                                outOfRangeManagers = outOfRangeManagers.Concat(others);
                            }
                        }
                    }
                    // Each query takes at least one manager, so processedIndex always advances.
                    processedIndex = processedManagerIndex + 1;
                }

                if (outOfRangeManagers != null)
                {
                    // In-range accounts whose manager appeared in an out-of-range result. This
                    // query and those below are deferred, so they run when the caller enumerates
                    // the result.
                    rootNodes = from p in accountsInRange
                                where outOfRangeManagers.Contains(p.Value, StringComparer.OrdinalIgnoreCase)
                                select p.Key;
                }

                // Managers that are not themselves in-range accounts, compared ignoring case.
                ManagersDoesNotExists = managers.Where(p => !accountsInRange.Keys.Contains(p, StringComparer.OrdinalIgnoreCase));
          
                // Worked example: a->m, b->a, c->empty with m out of range; the first rule yields
                // a, the empty-manager rule yields c, managers m and empty are not in-range keys
                // so a and c come again, and the union is a, c.
                if (rootNodes == null)
                {
                    rootNodes = (from p in accountsInRange where string.IsNullOrEmpty(p.Value) select p.Key);
                }
                else
                {
                    // Union with OrdinalIgnoreCase removes duplicates, so an account found by both
                    // rules appears once.
                    rootNodes = rootNodes.Union(from p in accountsInRange where string.IsNullOrEmpty(p.Value) select p.Key, StringComparer.OrdinalIgnoreCase); ;
                }

                if (ManagersDoesNotExists != null)
                {
                    if (rootNodes != null)
                    {
                        // Adds accounts whose manager is outside the in-range set, whether or not
                        // the search found that manager.
                        rootNodes = rootNodes.Union(from p in accountsInRange where ManagersDoesNotExists.Contains(p.Value, StringComparer.OrdinalIgnoreCase) select p.Key);
                    }
                    else
                    {
                        rootNodes = (from p in accountsInRange where ManagersDoesNotExists.Contains(p.Value, StringComparer.OrdinalIgnoreCase) select p.Key);
                    }
                }
            }
           return rootNodes;
        }

        private static string EscapeQueryValue(string value)
        {
            // Doubles single quotes so a value like it's becomes it''s inside the quoted literal;
            // null stays null and appends nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetAccountsInRangeQuery()
        {
            StringBuilder strQuery = new StringBuilder();
            // Selects the manager property and AccountName of every item whose "SCOPE" equals the
            // scope and whose range property equals the range value, e.g. "SCOPE" = 'People' AND
            // field = '5'.
            strQuery.Append("SELECT ").Append(Constants.PropertyNameOrgChartManager).Append(", ")
                    .Append("AccountName").Append(" FROM scope() WHERE " + @"""SCOPE"" = '").Append(EscapeQueryValue(_scope)).Append("' AND ")
                    .Append(_rangeFieldName).Append(" = '").Append(EscapeQueryValue(_rangeFieldValue)).Append("'");

            return strQuery.ToString();
        }

        /// <summary>
        /// Builds one batch: the out-of-range query plus an OR group of AccountName tests starting
        /// at managers[start]; processedManagerIndex reports the index of the last manager
        /// included.
        /// </summary>
        private string GetOutOfRangeManagerQuery(IEnumerable<string> managers, int start, out int processedManagerIndex)
        {
            StringBuilder strQuery = new StringBuilder();

            strQuery.Append("SELECT ").Append("AccountName").Append(" FROM scope() WHERE " + @"""SCOPE"" = '").Append(EscapeQueryValue(_scope)).Append("' AND ")
                    .Append(_rangeFieldName).Append(" != '").Append(EscapeQueryValue(_rangeFieldValue)).Append("' ");

            int count = managers.Count();

            //Store the query p length
            int startingQueryLength = strQuery.Length;

            bool isFirstManager = true;

            // If start is past the end, the caller sees start - 1 and moves on to start.
            processedManagerIndex = start - 1;
            for (int i = start; i < count; i++)
            {
                StringBuilder managerString = new StringBuilder();
                // ElementAt walks the deferred sequence from its beginning for each index.
                string manager = EscapeQueryValue(managers.ElementAt(i));
                if (isFirstManager)
                {
                    managerString.Append(" AND (").Append("AccountName").Append(" = '").Append(manager).Append("' ");
                    isFirstManager = false;
                }
                else
                {
                    managerString.Append(" OR ").Append("AccountName").Append(" = '").Append(manager).Append("' ");
                }

                //Total query length including existing query and manager
                int totalQueryLength = (startingQueryLength + managerString.Length);

                // Running-length check; with base length 100, limit 150 and 25 characters per
                // manager, the first two fit (125, 150) and the third (175) ends the batch with
                // processedManagerIndex = start + 1.
                if(totalQueryLength > _searchQueryLimit && i > start)
                {
                    // Index of the last manager added; the first one is always added.
                    processedManagerIndex = i - 1;
                    break;
                }

                //Set startingQueryLength
                startingQueryLength = totalQueryLength;

                strQuery.Append(managerString);

                processedManagerIndex = i;
            }

            // Closes the group only if one was opened, that is when at least one manager was
            // added.
            if (!isFirstManager)
            {
                strQuery.Append(")");
            }

            return strQuery.ToString();
        }

        /// <summary>
        /// Same batching as GetOutOfRangeManagerQuery, but the range test is = instead of !=, so it
        /// matches managers inside the range.
        /// </summary>
        private string GetManagerExistsQuery(IEnumerable<string> managers, int start, out int processedManagerIndex)
        {
            StringBuilder strQuery = new StringBuilder();

            strQuery.Append("SELECT ").Append("AccountName").Append(" FROM scope() WHERE " + @"""SCOPE"" = '").Append(EscapeQueryValue(_scope)).Append("' AND ")
                    .Append(_rangeFieldName).Append(" = '").Append(EscapeQueryValue(_rangeFieldValue)).Append("' ");

            int count = managers.Count();

            //Store the query p length
            int startingQueryLength = strQuery.Length;

            bool isFirstManager = true;

            processedManagerIndex = start - 1;
            for (int i = start; i < count; i++)
            {
                StringBuilder managerString = new StringBuilder();
                string manager = EscapeQueryValue(managers.ElementAt(i));
                if (isFirstManager)
                {
                    managerString.Append(" AND (").Append("AccountName").Append(" = '").Append(manager).Append("' ");
                    isFirstManager = false;
                }
                else
                {
                    managerString.Append(" OR ").Append("AccountName").Append(" = '").Append(manager).Append("' ");
                }

                //Total query length including existing query and manager
                int totalQueryLength = (startingQueryLength + managerString.Length);

                if (totalQueryLength > _searchQueryLimit && i > start)
                {
                    processedManagerIndex = i - 1;
                    break;
                }

                //Set startingQueryLength
                startingQueryLength = totalQueryLength;

                strQuery.Append(managerString);

                processedManagerIndex = i;
            }

            if (!isFirstManager)
            {
                strQuery.Append(")");
            }

            return strQuery.ToString();
        }

        /// <summary>
        /// Runs one full-text SQL query against a new SPSite opened from the context site's URL and
        /// returns its relevant-results table, or null when Execute returns no collection.
        /// </summary>
        private static ResultTable GetResults(string accountsInRangeQuery, SPSite rootSite)
        {
            string rootSiteUrl = rootSite.Url;

                using (SPSite impersonatedRootSite = new SPSite(rootSiteUrl))
                {
                    using (Query q = new FullTextSqlQuery(impersonatedRootSite))
                    {
                        q.QueryText = accountsInRangeQuery;
                        q.KeywordInclusion = KeywordInclusion.AllKeywords;
                        q.EnableStemming = true;
                        q.TrimDuplicates = true;
                        q.StartRow = 0;
                        // At most Constants.FullTextQueryRowLimit rows come back per query, so
                        // rows beyond it are not seen by Find.
                        q.RowLimit = Constants.FullTextQueryRowLimit;
                        q.ResultTypes = ResultType.RelevantResults;

                        ResultTableCollection results = null;

                        results = q.Execute();
                        if (results != null)
                        {
                            return results[ResultType.RelevantResults];
                        }
                    }
                }
            return null;
        }

        private static Dictionary<string, string> ParseAccountsInRange(ResultTable resultTable)
        {
            Dictionary<string, string> accountsInRange = null;

            if (resultTable != null)
            {
                int totalRows = resultTable.TotalRows;

                if (totalRows > 0)
                {
                    // Keys ignore case; a second row with the same account name, in any case,
                    // makes Add throw, which ends Find.
                    accountsInRange = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    while (resultTable.Read())
                    {
                        string accName = null;
                        string accManager = null;

                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string columnName = resultTable.GetName(i);
                            // Each column value is turned into a string by Utilities, passing ", "
                            // as the separator argument.
                            string value = Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");

                            if (columnName.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                            {
                                accName = value;
                            }
                            else if (columnName.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase))
                            {
                                accManager = value;
                            }
                        }

                        // Rows without an account name are skipped; a missing manager is stored as
                        // null and later counts as an empty manager.
                        if (!string.IsNullOrEmpty(accName))
                        {
                            accountsInRange.Add(accName, accManager);
                        }
                    }
                }
            }

            return accountsInRange;
        }

        /// <summary>
        /// Collects the AccountName of each returned row; null when the table is null or empty,
        /// which Find treats as a batch with no out-of-range managers.
        /// </summary>
        private IEnumerable<string> ParseAccountsOutOfRange(ResultTable resultTable)
        {
            List<string> outOfRangeManagers = null;

            if (resultTable != null)
            {
                int totalRows = resultTable.TotalRows;

                if (totalRows > 0)
                {
                    outOfRangeManagers = new List<string>();
                                        
                    while (resultTable.Read())
                    {
                        string accName = null;

                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string columnName = resultTable.GetName(i);
                            string value = Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");

                            if (columnName.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                            {
                                accName = value;
                            }
                        }

                        if (!string.IsNullOrEmpty(accName))
                        {
                            outOfRangeManagers.Add(accName);
                        }
                    }
                }
            }

            return outOfRangeManagers;
        }
    }
}
