namespace BraleTo.SharePoint.CysaVik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BraleTo.SharePoint.CysaVik.Common;
    using Microsoft.SharePoint;

    /// <summary>
    /// Finds the root accounts of the organisation in the user information list at
    /// <see cref="UserInfoListUrl"/>: accounts with no manager, and accounts whose manager is not
    /// an account in the list.
    /// </summary>
    public class CamlOrganisationRootNodeFinder : IRootNodeFinder
    {
        private string _userInfoListUrl;
        private int _searchQueryLimit;

        public string UserInfoListUrl
        {
            get { return _userInfoListUrl; }
            set { _userInfoListUrl = value; }
        }

        /// <summary>
        /// Set by the factory like the other list finders; the one query here has no batches.
        /// </summary>
        public int SearchQueryLimit
        {
            get { return _searchQueryLimit; }
            set { _searchQueryLimit = value; }
        }

        /// <summary>
        /// Returns the root accounts, or null when the list holds no accounts.
        /// </summary>
        public IEnumerable<string> Find()
        {
            SPWeb web = SPContext.Current.Site.RootWeb;
            SPList userInfoList = Utilities.GetSPListFromUrl(_userInfoListUrl);
            SPListItemCollection items = Utilities.GetCamlQueryResult(web, userInfoList, string.Empty, false);

            Dictionary<string, string> accountsInOrganisation = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (items != null)
            {
                foreach (SPListItem item in items)
                {
                    string account = item["AccountName"] == null ? null : item["AccountName"].ToString();
                    string manager = item[Constants.PropertyNameManager] == null ? null : item[Constants.PropertyNameManager].ToString();
                    if (!string.IsNullOrEmpty(account) && !accountsInOrganisation.ContainsKey(account))
                    {
                        accountsInOrganisation.Add(account, manager);
                    }
                }
            }

            if (accountsInOrganisation.Count == 0)
            {
                return null;
            }

            return accountsInOrganisation
                .Where(p => string.IsNullOrEmpty(p.Value) || !accountsInOrganisation.ContainsKey(p.Value))
                .Select(p => p.Key)
                .ToList();
        }
    }
}
