/*
 * Finds the accounts in a user list that head a given range: those whose range field equals a set
 * value but whose manager is empty, missing, or not itself in that range. Find first runs one CAML
 * query for all in-range accounts and maps each one to its manager. It then walks the distinct
 * managers in batches sized by SearchQueryLimit. For each batch it builds two queries, one for the
 * managers outside the range and one for the managers inside it. The batch results are
 * concatenated and combined with the account map to pick the root accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// All four properties are plain holders read by Find and the query builders, so they must be
    /// set before Find runs.
    /// </summary>
    public class CamlRangeRootNodeFinder : IRootNodeFinder
    {
        private string _rangeFieldName;
        private string _rangeFieldValue;
        private string _userInfoListUrl;
        private int _searchQueryLimit;

        /// <summary>
        /// Inserted unescaped as the FieldRef name in all three queries, while RangeFieldValue is
        /// XML-escaped.
        /// </summary>
        public string RangeFieldName
        {
            get
            {
                return _rangeFieldName;
            }

            set
            {
                _rangeFieldName = value;
            }
        }

        /// <summary>
        /// Compared with Eq in the in-range and manager-exists queries and with Neq in the
        /// out-of-range query.
        /// </summary>
        public string RangeFieldValue
        {
            get
            {
                return _rangeFieldValue;
            }

            set
            {
                _rangeFieldValue = value;
            }
        }

        /// <summary>
        /// Character budget for one manager batch query, counting the base query text plus the
        /// manager clauses. A batch always holds its first manager, so a limit of 0 yields one
        /// manager per batch.
        /// </summary>
        public int SearchQueryLimit
        {
            get
            {
                return _searchQueryLimit;
            }

            set
            {
                _searchQueryLimit = value;
            }
        }


        /// <summary>
        /// Find resolves this URL to the list that all three queries run against; its items must
        /// carry AccountName and manager columns.
        /// </summary>
        public String UserInfoListUrl
        {
            get
            {
                return _userInfoListUrl;
            }

            set
            {
                _userInfoListUrl = value;
            }
        }


        /// <summary>
        /// Returns null when the in-range query yields no account with a name. Otherwise it returns
        /// a deferred LINQ sequence of in-range account names, which is evaluated again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<string> Find()
        {
            IEnumerable<string> UsersWithManager = null;
            string camlQuery = GetAccountsInRangeQuery();

            var userInfoList = Utilities.GetSPListFromUrl(this._userInfoListUrl);
            // Needs a current SharePoint request context; the queries run against the root web of
            // the current site.
            SPWeb web = SPContext.Current.Site.RootWeb;

            IEnumerable<string> ManagersDoesNotExists = null;
            SPList parentList = Utilities.GetSPListFromUrl(_userInfoListUrl);
            SPListItemCollection accountsInRange = Utilities.GetCamlQueryResult(web, parentList, camlQuery, false);
            // Keys are account names and values are their managers, which may be null or empty.
            var accountsInRangeDictionary = ParseAccountsInRange(accountsInRange);

            if (accountsInRangeDictionary != null && accountsInRangeDictionary.Count > 0)
            {
                // Managers are compared case-insensitively throughout, matching the dictionary's
                // key comparer.
                var distinctManagersInRange = accountsInRangeDictionary
                                .Where(p => !String.IsNullOrEmpty(p.Value))
                                .Select(p => p.Value)
                                .Distinct(StringComparer.OrdinalIgnoreCase);

                int managerCount = distinctManagersInRange.Count();
                int i = 0;
                int ii;
                IEnumerable<string> outOfRangeManagers = null;
                IEnumerable<string> managerNodeExists = null;
                // Each pass covers managers from index i to the end of the batch that both
                // builders reach. Each builder always includes index i, so i grows by at least one
                // per pass and the loop ends.
                while (i < managerCount)
                {
                    string camlManagerQuery = this.GetOutOfRangeManagerQuery(distinctManagersInRange, i, out ii);
                    int outOfRangeLast = ii;
                    SPListItemCollection accountsOutOfRange = Utilities.GetCamlQueryResult(web, userInfoList, camlManagerQuery, false);
                    // ParseAccountsOutOfRange returns null for an empty result, so the first
                    // non-null batch result seeds the list and later results are appended to it.
                    if (outOfRangeManagers == null)
                    {
                        outOfRangeManagers = ParseAccountsOutOfRange(accountsOutOfRange);
                    }
                    else
                    {
                        IEnumerable<string> accounts = ParseAccountsOutOfRange(accountsOutOfRange);
                        if (accounts != null)
                        {
                            outOfRangeManagers = outOfRangeManagers.Concat(accounts);
                        }
                    }

                    // The two queries' base texts differ in length (Neq/Eq), so their batches can
                    // end one manager apart; the next batch starts after the shorter one.
                    string camlManagerExistsQuery = this.GetManagerExistsQuery(distinctManagersInRange, i, out ii);
                    SPListItemCollection managerNodes = Utilities.GetCamlQueryResult(web, userInfoList, camlManagerExistsQuery, false);
                    if (managerNodeExists == null)
                    {
                        managerNodeExists = ParseAccountsOutOfRange(managerNodes);
                    }
                    else
                    {
                        IEnumerable<string> accounts = ParseAccountsOutOfRange(managerNodes);
                        if (accounts != null)
                        {
                            managerNodeExists = managerNodeExists.Concat(accounts);
                        }
                    }
                    // The next batch starts right after the last manager included in both.
                    i = Math.Min(outOfRangeLast, ii) + 1;
                }

                // Collects the accounts whose manager was found outside the range.
                if (outOfRangeManagers != null)
                {
                    UsersWithManager = accountsInRangeDictionary.Where(p => outOfRangeManagers.Contains(p.Value, StringComparer.OrdinalIgnoreCase)).Select(p => p.Key);
                }

                // Keeps the managers not found among in-range accounts: they are either out of
                // range or absent from the list.
                if (managerNodeExists != null)
                {
                    ManagersDoesNotExists = distinctManagersInRange.Where(p => !managerNodeExists.Contains(p, StringComparer.OrdinalIgnoreCase));
                }
                else
                {
                    // No manager exists in range, so every distinct manager counts as missing.
                    ManagersDoesNotExists = distinctManagersInRange.Select(p => p);
                }

                // Accounts with no manager are always roots. They either start the result or are
                // added to the out-of-range set.
                if (UsersWithManager == null)
                {
                    UsersWithManager = accountsInRangeDictionary.Where(p => String.IsNullOrEmpty(p.Value)).Select(p => p.Key);
                }
                else
                {
                    UsersWithManager = UsersWithManager.Union(accountsInRangeDictionary.Where(p => String.IsNullOrEmpty(p.Value)).Select(p => p.Key), StringComparer.OrdinalIgnoreCase);
                }

                // Adds the accounts whose manager is not in range. Example: A is managed by X, who
                // is out of range; B is managed by C, who is in range; D has no manager. A and D
                // are returned and B is not.
                if (ManagersDoesNotExists != null)
                { 
                    UsersWithManager = UsersWithManager.Union(accountsInRangeDictionary.Where(p => ManagersDoesNotExists.Contains(p.Value, StringComparer.OrdinalIgnoreCase)).Select(p => p.Key));
                }
            }
            return UsersWithManager;
        }
        

        /// <summary>
        /// Matches every item whose range field equals the range value. No String.Format follows,
        /// so braces are not doubled here.
        /// </summary>
        private string GetAccountsInRangeQuery()
        {
            StringBuilder camlQuery = new StringBuilder();
            //User Accounts in range
            camlQuery.Append("<Where><Eq><FieldRef Name=\"").Append(this._rangeFieldName).
                    Append("\" /><Value Type=\"Text\">").Append(SecurityElement.Escape(this._rangeFieldValue)).Append("</Value></Eq></Where>");
            return camlQuery.ToString();
        }

        /// <summary>
        /// Builds a query for accounts outside the range whose AccountName matches a manager,
        /// starting at index start. It keeps adding managers until the estimated length would pass
        /// SearchQueryLimit. processedManagerIndex returns the last index included.
        /// </summary>
        private string GetOutOfRangeManagerQuery(IEnumerable<string> managers, int start, out int processedManagerIndex)
        {
            StringBuilder managersQuery = new StringBuilder();
            StringBuilder newFilter = new StringBuilder();
            // Braces in the escaped range value are doubled because this text becomes a
            // String.Format pattern, and its {0} later receives the manager filter.
            managersQuery.Append("<Where><And><Neq><FieldRef Name=\"").Append(this._rangeFieldName).Append("\" /><Value Type=\"Text\">").Append(SecurityElement.Escape(this._rangeFieldValue).Replace("{", "{{").Replace("}", "}}")).Append("</Value></Neq>{0}</And></Where>");
            int maxCount = managers.Count();
            int len = managersQuery.Length;
            // If start is past the end, the loop does not run, the filter stays empty and
            // processedManagerIndex stays at start - 1.
            processedManagerIndex = start - 1;
            for (int i = start; i < maxCount; i++)
            {
                StringBuilder managerClause = new StringBuilder();
                string manager = managers.ElementAt(i);
                managerClause.Append("<Eq><FieldRef Name='").Append("AccountName").Append("' />")
                    .Append("<Value Type='Text'>").Append(SecurityElement.Escape(manager)).Append("</Value></Eq>");
                // The first clause adds only its own length; each later clause adds four more
                // characters for the Or wrapping.
                len += managerClause.Length + (i == start ? 0 : 4);
                // The i > start test keeps at least one manager per batch, even when the first
                // clause alone exceeds the limit.
                if (len > _searchQueryLimit && i > start)
                {
                    processedManagerIndex = i - 1;
                    break;
                }
                if (i == start)
                {
                    newFilter.Append(managerClause);
                }
                else
                {
                    // Each added manager wraps the whole filter built so far. For A, B and C the
                    // filter becomes <Or><Or>A B</Or> C</Or>, which keeps every CAML Or binary.
                    newFilter.Insert(0, "<Or>");
                    newFilter.Append(managerClause);
                    newFilter.Append("</Or>");
                }
                processedManagerIndex = i;
            }
            return String.Format(managersQuery.ToString(), newFilter.ToString());
        }

        /// <summary>
        /// Uses the same batching as GetOutOfRangeManagerQuery, but with Eq, so it returns the
        /// managers that are themselves in range.
        /// </summary>
        private string GetManagerExistsQuery(IEnumerable<string> managers, int start, out int processedManagerIndex)
        {
            StringBuilder managersQuery = new StringBuilder();
            StringBuilder newFilter = new StringBuilder();
            //User Accounts in range
            managersQuery.Append("<Where><And><Eq><FieldRef Name=\"").Append(this._rangeFieldName).Append("\" /><Value Type=\"Text\">").Append(SecurityElement.Escape(this._rangeFieldValue).Replace("{", "{{").Replace("}", "}}")).Append("</Value></Eq>{0}</And></Where>");
            int maxCount = managers.Count();
            int len = managersQuery.Length;
            processedManagerIndex = start - 1;
            for (int i = start; i < maxCount; i++)
            {
                StringBuilder managerClause = new StringBuilder();
                string manager = managers.ElementAt(i);
                managerClause.Append("<Eq><FieldRef Name='").Append("AccountName").Append("' />")
                    .Append("<Value Type='Text'>").Append(SecurityElement.Escape(manager)).Append("</Value></Eq>");
                len += managerClause.Length + (i == start ? 0 : 4);
                if (len > _searchQueryLimit && i > start)
                {
                    processedManagerIndex = i - 1;
                    break;
                }
                if (i == start)
                {
                    newFilter.Append(managerClause);
                }
                else
                {
                    newFilter.Insert(0, "<Or>");
                    newFilter.Append(managerClause);
                    newFilter.Append("</Or>");
                }
                processedManagerIndex = i;
            }
            return String.Format(managersQuery.ToString(), newFilter.ToString());
        }

        /// <summary>
        /// Returns null for a null or empty result and skips items without an account name. A
        /// repeated account name, compared case-insensitively, makes Add throw.
        /// </summary>
        private static Dictionary<string, string> ParseAccountsInRange(SPListItemCollection resultTable)
        {
            Dictionary<string, string> accountManagerPair = null;
            if (resultTable != null)
            {
                int recordCount = resultTable.Count;
                if (recordCount > 0)
                {
                    accountManagerPair = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (SPListItem item in resultTable)
                    {
                        string account = item["AccountName"] == null ? null : item["AccountName"].ToString();
                        string manager = item[Constants.PropertyNameManager] == null ? null : item[Constants.PropertyNameManager].ToString();
                        if (!String.IsNullOrEmpty(account))
                        {
                            accountManagerPair.Add(account, manager);
                        }
                    }
                }
            }
            return accountManagerPair;
        }


        /// <summary>
        /// Collects only AccountName values and skips empty ones. It returns null rather than an
        /// empty list when there are no items, and Find checks for that null.
        /// </summary>
        private IEnumerable<string> ParseAccountsOutOfRange(SPListItemCollection resultTable)
        {
            List<string> accounts = null;
            if (resultTable != null)
            {
                int recordCount = resultTable.Count;
                if (recordCount > 0)
                {
                    accounts = new List<string>();
                    foreach (SPListItem item in resultTable)
                    {
                        string account = item["AccountName"] == null ? null : item["AccountName"].ToString();
                        if (!String.IsNullOrEmpty(account))
                        {
                            accounts.Add(account);
                        }
                    }
                }
            }
            return accounts;
        }


    }
}
