/*
 * Manages a list on the root web of people or conditions to hide, with each entry tagged by a
 * numeric data source. GetUsers turns picker entries or a separator-joined string into lower-case
 * login names, expanding groups into their members, and AddListItems turns names into prefix
 * expressions stored beside each name. GetManagePeopleUserProfile is the shared reader:
 * GetExpressions and GetFieldsUsedInFilters both build on its table, and it creates the list and
 * moves data from the older list when the list is missing. EnsureList checks that the signed-in
 * user may view or create the list and throws an SPException with a localized message otherwise.
 */
namespace BraleTo.SharePoint.CysaVik
{
    #region Using
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Data;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using BraleTo.SharePoint.CysaVik.Common;
    using BraleTo.SharePoint.CysaVik.Data;
    using BraleTo.SharePoint.CysaVik.Expressions;
    #endregion

    /// <summary>
    /// Class contains methods to add &amp; remove people from MP exclude list &amp; get people to be excluded from MP
    /// </summary>
    class PeopleManager
    {
        /// <summary>
        /// Gets the list item values from the ManagePeople List
        /// of the logged in user
        /// </summary>
        /// <returns>returns the account names</returns>
        internal static List<string> GetHiddenPeople()
        {
            // Returns null rather than an empty list when there are no items, because the list is
            // only created on the first item.
            SPListItemCollection hdPeopleList = ManagePeopleData.GetManagePeopleList();
            List<string> hiddenPpl = null;

            if (hdPeopleList != null)
            {
                foreach (SPListItem item in hdPeopleList)
                {
                    if (hiddenPpl == null)
                    {
                        hiddenPpl = new List<string>();
                    }

                    hiddenPpl.Add(item["AccountDisplayName"].ToString());
                }
            }
            return hiddenPpl;
        }

        /// <summary>
        /// Check if list exists
        /// </summary>
        /// <returns></returns>
        private static bool IsListExists()
        {
            return ManagePeopleData.IsListExists();
        }

        /// <summary>
        /// Get selected users to be excluded from org chart
        /// </summary>
        /// <param name="ppManagePeople">Control with user entities in it</param>
        /// <returns>users to be excluded from org chart from the People Picker Control</returns>
        internal static List<string> GetUsers(PeopleEditor ppManagePeople)
        {
            List<string> selectedAccounts = new List<string>();

            // Opens its own site and web so that group membership is read from the same web the
            // request runs in; both are disposed at the end.
            using (SPSite siteCollection = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb selectedWeb = siteCollection.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    for (int index = 0; index < ppManagePeople.ResolvedEntities.Count; index++)
                    {
                        PickerEntity itemorg = (PickerEntity)ppManagePeople.ResolvedEntities[index];
                        SPUserInfo userEntity = new SPUserInfo();
                        userEntity.LoginName = itemorg.Key;

                        // A resolved key that equals a group name is expanded into that group's
                        // members, so the result holds users only and can contain the same user
                        // more than once.
                        if ((isGroup(selectedWeb, userEntity) == true))
                        {
                            foreach (SPUser link in selectedWeb.Groups[userEntity.LoginName].Users)
                            {
                                selectedAccounts.Add(link.LoginName.ToLowerInvariant());
                            }

                            continue;
                        }

                        selectedAccounts.Add(userEntity.LoginName.ToLowerInvariant());
                    }
                }
            }

            return selectedAccounts;
        }

        /// <summary>
        /// Get Users from a serialized string
        /// </summary>
        /// <param name="users">string serialized container users to be hidden in charts </param>
        /// <returns>A list with users to be excluded from charts</returns>
        internal static List<string> GetUsers(string users)
        {
            // Empty pieces are dropped, so "a;;b" style input with repeated separators yields only
            // the non-empty names.
            string[] userarray = users.Split(Constants.ManagePeopleSeperator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            List<string> ppl = userarray.ToList();

            return ppl;
        }

        /// <summary>
        /// Add List items to the list
        /// </summary>
        /// <param name="listItemElements">List of items to be added to list</param>
        internal static void AddListItems(List<string> listItemElements, int dataSource)
        {
            List<string> listItemValues = new List<string>();

            foreach (string elem in listItemElements)
            {
                string accountName = ExpressionBuilder.BuildVariableToken(DataType.String, "AccountName".ToLowerInvariant());
                // A literal ampersand in the name is turned into "&amp;" before the constant token
                // is built, so that "a&b" becomes "a&amp;b" and cannot be read as part of the
                // "&eq;" or "&nbsp;" markers.
                string constantToken = elem.Replace("&", "&amp;");
                constantToken = ExpressionBuilder.BuildConstantToken(DataType.String, constantToken);
                StringBuilder expression = new StringBuilder();
                //Building all expressions placing account name before string
                expression.Append("&eq;").Append("&nbsp;").Append(accountName).Append("&nbsp;").Append(constantToken);
                listItemValues.Add(expression.ToString());
            }

            ManagePeopleData.AddListItems(Constants.ManagePeopleListName, listItemElements, listItemValues, dataSource);
        }

        /// <summary>
        /// Stores a condition that is already in prefix form as it is, with no name list beside it.
        /// </summary>
        internal static void AddListItems(string polishCondition, int dataSource)
        {
            ManagePeopleData.AddListItems(Constants.ManagePeopleListName, polishCondition, dataSource);
        }

        /// <summary>
        /// Deletes list items from the list based of the selected Ids
        /// </summary>
        /// <param name="listItemsElements">List of items to be deleted from the list</param>
        internal static void DeleteListItems(List<int> listItemsElements, int dataSource)
        {
            ManagePeopleData.DeleteListItems(Constants.ManagePeopleListName, listItemsElements, dataSource);
        }

        /// <summary>
        /// This method will create Mange people list if somebody is logged in
        /// and will also check for permissions to create the list
        /// </summary>
        internal static void EnsureList()
        {
            // Does nothing when no user is signed in. When the list exists, only view permission
            // is checked; when it is missing, create permission is checked before an attempt to
            // create it.
            if ((SPContext.Current.Web.CurrentUser != null)
                        && !string.IsNullOrEmpty(
                                SPContext.Current.Web.CurrentUser.LoginName))
            {
                if (IsListExists() == true)
                {
                    if (UserPermissionVerifier.CheckViewItemPermissionManagePeople() == false)
                    {
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("CcPeopleDirectoryResources", "msg_NoPermission_ViewList", System.Globalization.CultureInfo.CurrentCulture));
                    }
                }
                else
                {
                    //Check if list can be created
                    if (UserPermissionVerifier.CheckCreateListPermission() == true)
                    {
                        if (ManagePeopleData.CreateList() == false)
                        {
                            throw new SPException((string)HttpContext.GetGlobalResourceObject("CcPeopleDirectoryResources", "msg_CannotCreateViewList", System.Globalization.CultureInfo.CurrentCulture));
                        }
                    }
                    else
                    {
                        //Throw a exception here - no permissions to create the list
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("CcPeopleDirectoryResources", "msg_NoPermission_CreateList", System.Globalization.CultureInfo.CurrentCulture));
                    }
                }
            }
        }

        /// <summary>
        /// The user profile source has its own display-name lookup; every other data source goes
        /// through the manage-people data.
        /// </summary>
        internal static Dictionary<string, string> GetProfilePropertiesDisplayNamesLocalized(string[] profileProperties, UserDataSource dataSource)
        {
            switch (dataSource)
            {
                case UserDataSource.UserProfile:
                    return UserProfileData.GetPropertyDisplayNameLocalized(profileProperties);
                default:
                    return ManagePeopleData.GetPropertyDisplayNameLocalized(profileProperties);
            }
        }

        /// <summary>
        /// To check if it is a group
        /// via permissons
        /// </summary>
        /// <param name="web">SPWeb Object</param>
        /// <param name="userEntity">SPUserInfo</param>
        /// <returns></returns>
        private static bool isGroup(SPWeb web, SPUserInfo userEntity)
        {
            // Matches the login name against group names with a case-sensitive comparison; any
            // error while enumerating the groups is treated as "not a group".
            bool flag = false;
            try
            {
                foreach (SPGroup currentGroup in web.Groups)
                {
                    if (userEntity.LoginName == currentGroup.Name)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }
            return flag;
        }

        /// <summary>
        /// Reads the ManagePeople list and returns the values
        /// in the form of a DataTable
        /// </summary>
        /// <returns>A DataTable with the ManagePeople field values</returns>
        internal static DataTable GetManagePeopleUserProfile(UserDataSource dataSource)
        {
            using (SPSite spSite = new SPSite(SPContext.Current.Site.Url))
            {
                // The root web of the site opened here, so the context's own root web stays open.
                using (SPWeb spWeb = spSite.OpenWeb(SPContext.Current.Site.RootWeb.ID))
                {
                    SPList spList = null;
                    try
                    {
                        // The list indexer throws when no list of that name exists, which is how a
                        // missing list is detected here.
                        spList = spWeb.Lists[Constants.ManagePeopleListName];
                    }
                    catch (Exception)
                    {
                        // On a missing list, the list is created and the callback moves entries
                        // from the older list into it. spList stays null after this branch, so
                        // this call returns null and the items are read on a later call.
                        Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb, () =>
                        {
                            MigrateOldData(Constants.ManagePeopleListName_V_4_2, Constants.ManagePeopleListName, SPContext.Current.Site.RootWeb);
                        });
                    }
                    if (spList != null)
                    {
                        SPListItemCollection col;
                        SPView view = spList.DefaultView;
                        // The query starts from the default view and then has its Where clause
                        // replaced, so only entries of the given data source number are returned.
                        SPQuery query = new SPQuery(view);
                        query.Query = string.Format("<Where><Eq><FieldRef Name='{0}'/><Value Type='Number'>{1}</Value></Eq></Where>", "DataSource", (int)dataSource);
                        col = spList.GetItems(query);
                        int countOfItems = col.Count;
                        // Returns null rather than an empty table when no entry matches, which the
                        // callers below test for.
                        if (countOfItems == 0)
                            return null;
                        return col.GetDataTable();
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads only the AccountDisplayName field of entries for the data source; returns null
        /// when the list does not exist, but a list, possibly empty, when it does.
        /// </summary>
        internal static List<string> GetHiddenAccounts(UserDataSource dataSource)
        {
            SPList spList;
            SPListItemCollection col;
            SPQuery querySelectFields = new SPQuery();
            querySelectFields.ViewFields = string.Format("<FieldRef Name='{0}'/>", "AccountDisplayName");
            string queryFormat = @"<Where>
                                  <Eq>
                                     <FieldRef Name='{0}' />
                                     <Value Type='Number'>{1}</Value>
                                  </Eq>
                                 </Where>";

            List<string> hiddenPpl = new List<string>();

            try
            {
                spList = SPContext.Current.Site.RootWeb.Lists[Constants.ManagePeopleListName];
            }
            catch (Exception)
            {
                return null;
            }

            querySelectFields.Query = string.Format(queryFormat, "DataSource", (int)dataSource);
            col = spList.GetItems(querySelectFields);

            hiddenPpl = col.ToList("AccountDisplayName");

            return hiddenPpl;
        }

        internal static List<string> GetExpressions(UserDataSource _dataSource)
        {
            // Stays null when the data source has no entries, so callers get null instead of an
            // empty list.
            List<string> expressions = null;

            DataTable dtCompleteList = GetManagePeopleUserProfile(_dataSource);

            if (dtCompleteList != null && dtCompleteList.Rows != null && dtCompleteList.Rows.Count > 0)
            {
                expressions = new List<string>();

                foreach (DataRow dtRow in dtCompleteList.Rows)
                {
                    // Rule: Allow empty conditions...
                    if (dtRow["PolishCondition"] != null)
                    {
                        string polishExpression = dtRow["PolishCondition"].ToString();
                        expressions.Add(polishExpression);
                    }
                }
            }

            return expressions;
        }

        /// <summary>
        /// Collects the variable names used in every stored condition of the data source and builds
        /// one field collection from them; returns null when there are no entries.
        /// </summary>
        internal static FieldCollection GetFieldsUsedInFilters(UserDataSource dataSource)
        {
            FieldCollection fields = null;
            DataTable dtCompleteList = GetManagePeopleUserProfile(dataSource);
            List<string> expressionFields = null;

            if (dtCompleteList != null && dtCompleteList.Rows != null && dtCompleteList.Rows.Count > 0)
            {
                fields = new FieldCollection();
                expressionFields = new List<string>();

                foreach (DataRow dtRow in dtCompleteList.Rows)
                {
                    // Rule: Allow empty conditions...
                    if (dtRow["PolishCondition"] != null)
                    {
                        string polishExpression = dtRow["PolishCondition"].ToString();
                        expressionFields.AddRange(Parser.ExtractVariableNames(polishExpression));
                    }
                }

                // Distinct drops names that several conditions share, and the join with ","
                // matches the separator passed below, so "accountname" used twice and "department"
                // once give "accountname,department".
                var result = expressionFields.Distinct();
                string fieldNames = string.Join(",", result.ToArray());
                fields = FieldCollection.CreateFieldCollectionFromPropertyNameList(fieldNames, ",", null, dataSource);
            }

            return fields;
        }

        /// <summary>
        /// Copies each account name from the old list into the new one through AddListItems, so
        /// each moved name is rebuilt into a condition. The old list is deleted after the loop when
        /// the user has delete permission, even if it held no items.
        /// </summary>
        internal static void MigrateOldData(string oldListName, string newListName, SPWeb web)
        {
            if (ListOperations.IsListExists(web.Url, oldListName))
            {
                SPList spList = null;
                try
                {
                    spList = web.Lists[oldListName];
                }
                catch
                { }
                if (spList != null)
                {
                    if (spList.ItemCount > 0)
                    {
                        foreach (SPListItem item in spList.Items)
                        {
                            try
                            {
                                List<string> listItems = new List<string>();
                                string userName = item["AccountDisplayName"] == null ? null : item["AccountDisplayName"].ToString();
                                string dataSourceString = item["DataSource"] == null ? null : item["DataSource"].ToString();
                                int dataSourceInt = Utilities.ConvertStringToInt(dataSourceString);
                                UserDataSource dataSourceUD;
                                // Only 0 and 1 are taken as data source values; anything else,
                                // such as 5, falls back to UserProfile.
                                if (dataSourceInt < 0 || dataSourceInt > 1)
                                {
                                    dataSourceUD = UserDataSource.UserProfile;
                                }
                                else
                                {
                                    dataSourceUD = (UserDataSource)dataSourceInt;
                                }

                                if (!string.IsNullOrEmpty(userName))
                                {
                                    listItems.Add(userName);
                                    AddListItems(listItems, (int)dataSourceUD);
                                }
                            }
                            catch (Exception exc)
                            {
                                // A failing item is logged and skipped, so one bad row does not
                                // stop the rest of the migration.
                                Utilities.LogException(exc, typeof(PeopleManager));
                            }
                        }
                    }
                    if (spList != null && UserPermissionVerifier.CheckDeleteListPermission())
                    {
                        // Unsafe updates are switched on only for the delete and switched off
                        // again right after it.
                        web.AllowUnsafeUpdates = true;
                        spList.Delete();
                        web.AllowUnsafeUpdates = false;
                    }
                }
            }
        }
    }
}
