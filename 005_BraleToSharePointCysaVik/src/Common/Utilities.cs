using System;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using System.Web;
using System.Data;
using System.Globalization;
using System.Web.UI;
using Microsoft.Office.Server.Search.Query;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Security;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;
using System.Security;
using System.Security.Permissions;



namespace BraleTo.SharePoint.CysaVik.Common
{
    /// <summary>
    /// This class provide a common set of utility functions for the accessing of SharePoint object model.
    /// It encloses a set of common function which will be used by back-end data access methods across application.
    /// </summary>
    public static class Utilities
    {
        #region Utility Methods

        internal static string ParseValueFromStringArrayObjectToString(object value, string dataTypeName, string valueSeparator)
        {
            // Null input yields null whatever the type name.
            if (value == null)
            {
                return null;
            }
            // The type name is compared with "System.String[]" ignoring case. Any other type name
            // falls back to ToString.
            if (string.Compare(typeof(string[]).FullName, dataTypeName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                string[] items = value as string[];
                // An empty or non-array value under the string[] type name gives null, not an
                // empty string. ["a","b"] with ";" gives "a;b".
                if (items != null && items.Length > 0)
                {
                    return string.Join(valueSeparator, items);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return value.ToString();
            }
        }

        internal static int ConvertStringToInt(string intString)
        {
            int intValue;
            if (!int.TryParse(intString, out intValue))
            {
                // -1 signals a parse failure, which cannot be told apart from the input "-1". Null
                // and empty strings also give -1.
                return -1;
            }
            return intValue;
        }

        /// <summary>
        /// Get specified string resource
        /// </summary>
        /// <param name="key">String resource key</param>
        /// <returns>The specified string resource</returns>
        public static string GetLocalizedString(string key)
        {
            string resource = null;
            // Looked up in the "CysaVik" global resource class for the current culture. A missing
            // key gives null, unlike the two-argument overload, which gives an empty string.
            resource = (string)HttpContext.GetGlobalResourceObject("CysaVik", key, CultureInfo.CurrentCulture);
            if (resource != null)
                return resource;

            return null;
        }

        /// <summary>
        /// This function convert the string to boolean type
        /// </summary>
        /// <param name="boolString">The string to convert</param>
        /// <returns>Converted result</returns>
        public static bool ConvertStringToBool(string boolString)
        {
            bool boolValue = false;
            // Only "true"/"false" parse, ignoring case and surrounding white space. Everything
            // else, including null and "1", gives false.
            if (!bool.TryParse(boolString, out boolValue))
            {
                boolValue = false;
            }
            return boolValue;
        }


        /// <summary>
        /// This function convert the string to SPFieldType
        /// </summary>
        /// <param name="userProfilePropertyType">This is a string representation of SPFieldType</param>
        /// <returns>Converted result</returns>
        public static SPFieldType ConvertStringToSPFieldType(string userProfilePropertyType)
        {
            try
            {
                // Enum.Parse is case-sensitive here and throws on null, empty or unknown names.
                // All of these map to SPFieldType.Invalid.
                return (SPFieldType)Enum.Parse(typeof(SPFieldType), userProfilePropertyType);
            }
            catch
            {
                return SPFieldType.Invalid;
            }
        }

        internal static string GetLocalizedString(string classKey, string resourceKey)
        {
            string resource = string.Empty;
            resource = (string)HttpContext.GetGlobalResourceObject(classKey, resourceKey, CultureInfo.CurrentCulture);
            if (resource != null)
                return resource;

            return string.Empty;
        }

        /// <summary>
        /// Generates the list name where data for each CysaVik row are stored using the Web part id
        /// </summary>
        /// <param name="strWepPartID">Unique Id of the CysaVik instance</param>
        /// <returns>Generate 1OrgChartView list name</returns>
        public static string Get1OrgChartViewListName(string strWepPartID)
        {
            if (!string.IsNullOrEmpty(strWepPartID))
            {
                // For id "abc" the name is "abc_" followed by Constants.ChartViewListName. Null or
                // empty ids give null.
                return strWepPartID + "_" + Constants.ChartViewListName;
            }
            return null;
        }


        /// <summary>
        /// Generate a unique node id using the web part id, parent unique id and subordinate index
        /// </summary>
        /// <param name="baseId">Clear web part ID</param>
        /// <param name="parentUniqueId">The combined unique id of all the parents of this node</param>
        /// <param name="subordinateIndex">current index of the subordinate</param>
        /// <returns>Generated unique id </returns>
        public static string GenerateUniqueNodeId(string baseId, string parentUniqueId, string subordinateIndex)
        {
            // With baseId "w", parent "1_2" and index "3" the id is "w_1_2_3". Without baseId it
            // is "1_2_3", and with neither it is just "3".
            if (!string.IsNullOrEmpty(baseId))
            {
                return baseId + "_" + parentUniqueId + "_" + subordinateIndex;
            }
            if (!string.IsNullOrEmpty(parentUniqueId))
                return parentUniqueId + "_" + subordinateIndex;
            return subordinateIndex;
        }


        /// <summary>
        /// This method appends the passed prefix and webpart id, and return a unique controlid.
        /// </summary>
        /// <param name="webPartId">webpart id</param>
        /// <param name="uniqueLevelId">mode depth id</param>
        /// <param name="prefix">The prefix string.</param>
        /// <returns>
        /// generated control id
        /// </returns>
        public static string GenerateControlId(string webPartId, string uniqueLevelId, string prefix)
        {
            // uniqueLevelId is joined to webPartId with no separator. Prefix "n", level "2", id
            // "w" gives "n_2w".
            return prefix + "_" + uniqueLevelId + webPartId;
        }

        /// <summary>
        /// This method appends the passed prefix and webpart id, and return a unique controlid.
        /// </summary>
        /// <param name="webPartId">webpart id</param>
        /// <param name="prefix">The prefix</param>
        /// <returns>
        /// The generated control id
        /// </returns>
        public static string GenerateControlId(string webPartId, string prefix)
        {
            return prefix + "_" + webPartId;
        }

        /// <summary>
        /// A relative URL, or an http(s) one on one of the given hosts: where a Source parameter may
        /// send the user back to.
        /// </summary>
        internal static bool IsLocalRedirectUrl(string url, params string[] hosts)
        {
            string candidate = url.Trim();
            Uri uri;
            if (!Uri.TryCreate(candidate, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            if (!uri.IsAbsoluteUri)
            {
                // A relative URL is rejected if it starts with // or a backslash form, because
                // browsers can read those as pointing to another host.
                return !(candidate.StartsWith("//") || candidate.StartsWith("/\\") || candidate.StartsWith("\\"));
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            return Array.Exists(hosts, host => string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This function checks if the list exists, if not, create a new 1OrgChart list.
        /// </summary>
        /// <param name="listName">The name of the list to check</param>
        /// <param name="listTemplate">Type of list to create.</param>
        internal static void EnsureList(string listName, string listTemplate)
        {
            SPWeb web = SPContext.Current.Web;

            // When there is no current user or it has no login name, nothing is checked, created
            // or thrown.
            if (web.CurrentUser != null && !string.IsNullOrEmpty(web.CurrentUser.LoginName))
            {
                if (ListOperations.IsListExists(web.Url, listName))
                {
                    if (!UserPermissionVerifier.CheckViewItemPermission())
                    {
                        // An existing list the user cannot view is reported as an error rather
                        // than recreated.
                        throw new SPException(GetLocalizedString("msg_NoPermission_List"));
                    }
                }
                else if (UserPermissionVerifier.CheckCreateListPermission())
                {
                    if (!ListOperations.CreateList(web.Url, listName, listTemplate))
                    {
                        throw new SPException(GetLocalizedString("msg_CannotCreateList"));
                    }
                }
                else
                {
                    throw new SPException(GetLocalizedString("msg_NoPermission_CreateList"));
                }
            }
        }

        /// <summary>
        /// This function checks if the list exists, if not, create a new 1OrgChart list.
        /// </summary>
        /// <param name="listName">The name of the list to check</param>
        /// <param name="listTemplate">Type of list to create.</param>
        /// <param name="web">The SPWeb instance</param>
        internal static void EnsureList(string listName, string listTemplate, SPWeb web)
        {
            if (web.CurrentUser != null && !string.IsNullOrEmpty(web.CurrentUser.LoginName))
            {
                if (ListOperations.IsListExists(web.Url, listName))
                {
                    if (!UserPermissionVerifier.CheckViewItemPermission())
                    {
                        throw new SPException(GetLocalizedString("msg_NoPermission_List"));
                    }
                }
                else if (UserPermissionVerifier.CheckCreateListPermission())
                {
                    if (!ListOperations.CreateList(web.Url, listName, listTemplate))
                    {
                        throw new SPException(GetLocalizedString("msg_CannotCreateList"));
                    }
                }
                else
                {
                    throw new SPException(GetLocalizedString("msg_NoPermission_CreateList"));
                }
            }
        }

        /// <summary>
        /// This function checks if the list exists, if not, create a new 1OrgChart list and execute the 
        /// action against the list.
        /// </summary>
        /// <param name="listName">The name of the list to check</param>
        /// <param name="listTemplate">Type of list to create.</param>
        /// <param name="actionWhenCreate">Action to be executed after creating a new list.</param>
        internal static void EnsureList(string listName, string listTemplate, Action actionWhenCreate)
        {
            EnsureList(listName, listTemplate, SPContext.Current.Web, actionWhenCreate);
        }

        /// <summary>
        /// As above, for the list on the given web (the manage-people list lives on the root web).
        /// </summary>
        internal static void EnsureList(string listName, string listTemplate, SPWeb web, Action actionWhenCreate)
        {
            if (web.CurrentUser != null && !string.IsNullOrEmpty(web.CurrentUser.LoginName))
            {
                if (ListOperations.IsListExists(web.Url, listName))
                {
                    if (!UserPermissionVerifier.CheckViewItemPermission())
                    {
                        throw new SPException(GetLocalizedString("msg_NoPermission_List"));
                    }
                    else
                    {
                        // An existing but empty list is filled by the action only if the user may
                        // add items. Otherwise it stays empty without an error.
                        if (web.Lists[listName].ItemCount == 0 && UserPermissionVerifier.CheckAddListItemPermission())
                        {
                            actionWhenCreate();
                        }
                    }
                }
                else if (UserPermissionVerifier.CheckCreateListPermission())
                {
                    // The action runs as part of list creation. A false return from CreateList
                    // becomes an SPException with a localized message.
                    if (!ListOperations.CreateList(web.Url, listName, listTemplate, () => actionWhenCreate()))
                    {
                        throw new SPException(GetLocalizedString("msg_CannotCreateList"));
                    }
                }
                else
                {
                    throw new SPException(GetLocalizedString("msg_NoPermission_CreateList"));
                }
            }
        }

        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="userInfoList">The UserInfo list</param>
        /// <param name="camlQuery">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <returns>CAML querying results.</returns>
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, SPList userInfoList, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            SPListItemCollection allViews = null;
            SPQuery Query = null;

            if (isRunWithElevatedPrivileges)
            {
                String siteUrl = web.Url;
                // The delegate runs under the application pool identity. Only objects opened
                // inside it, such as the new SPSite here, carry that identity.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            Query = new SPQuery();
                            Query.Query = camlQuery;
                            allViews = spWeb.Lists[userInfoList.ID].GetItems(Query);
                            // Reading Count loads the items while the web is still open.
                            int loadedCount = allViews.Count;
                        }
                    }
                });
            }
            else
            {
                Query = new SPQuery();
                Query.Query = camlQuery;
                allViews = userInfoList.GetItems(Query);
            }
            return allViews;
        }

        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="userInfoList">The UserInfo list</param>
        /// <param name="query">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <param name="RowLimit">The row limit.</param>
        /// <returns>
        /// CAML querying results.
        /// </returns>
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, SPList userInfoList, SPQuery query, bool isRunWithElevatedPrivileges, int RowLimit)
        {
            SPListItemCollection allViews = null;

            if (isRunWithElevatedPrivileges)
            {
                string siteUrl = web.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            allViews = spWeb.Lists[userInfoList.ID].GetItems(query);

                            // The position of the next page is written back into the caller's query.
                            // Calling again with the same query object fetches the following page, and the
                            // position is null after the last page.
                            query.ListItemCollectionPosition = allViews.ListItemCollectionPosition;
                        }
                    }
                });
            }
            else
            {
                allViews = userInfoList.GetItems(query);
                query.ListItemCollectionPosition = allViews.ListItemCollectionPosition;
            }
            return allViews;
        }

        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="listName">The UserInfo list</param>
        /// <param name="camlQuery">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <returns>CAML querying results.</returns>
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, string listName, string camlQuery, bool isRunWithElevatedPrivileges)
        {

            SPListItemCollection allViews = null;
            SPQuery Query = null;
            if (isRunWithElevatedPrivileges)
            {
                string siteUrl = web.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // The site and web opened here are disposed when the delegate ends. Results
                    // are read from the web opened inside the delegate.
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            Query = new SPQuery();
                            Query.Query = camlQuery;
                            allViews = spWeb.Lists[listName].GetItems(Query);
                            // Reading Count loads the items while the web is still open.
                            int loadedCount = allViews.Count;
                        }
                    }
                });
            }
            else
            {
                Query = new SPQuery();
                Query.Query = camlQuery;
                allViews = web.Lists[listName].GetItems(Query);
            }
            return allViews;
        }

        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="listName">The UserInfo list</param>
        /// <param name="query">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <param name="RowLimit">The row limit.</param>
        /// <returns>
        /// CAML querying results.
        /// </returns>
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, string listName, SPQuery query, bool isRunWithElevatedPrivileges, int RowLimit)
        {

            SPListItemCollection allViews = null;

            if (isRunWithElevatedPrivileges)
            {
                string siteUrl = web.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            allViews = spWeb.Lists[listName].GetItems(query);
                            // Paging position is copied back into the caller's query, as in the
                            // other paging overload.
                            query.ListItemCollectionPosition = allViews.ListItemCollectionPosition;
                        }
                    }
                });
            }
            else
            {
                allViews = web.Lists[listName].GetItems(query);
                query.ListItemCollectionPosition = allViews.ListItemCollectionPosition;
            }
            return allViews;
        }



        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="userInfoList">The UserInfo list</param>
        /// <param name="selectFields">The fields to be selected.</param>
        /// <param name="camlQuery">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <returns>CAML querying results.</returns>
        internal static SPListItemCollection GetCamlQueryResultWithSelectFields(SPWeb web, SPList userInfoList, List<string> selectFields, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            SPListItemCollection allViews = null;
            SPQuery Query = null;
            string fieldsToSelect = null;
            if (selectFields != null)
                fieldsToSelect = GetSelectFieldsCamlQuery(selectFields);
            if (isRunWithElevatedPrivileges)
            {
                String siteUrl = web.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            Query = new SPQuery();
                            if (!string.IsNullOrEmpty(camlQuery))
                                Query.Query = camlQuery;
                            if (!string.IsNullOrEmpty(fieldsToSelect))
                                Query.ViewFields = fieldsToSelect;
                            allViews = spWeb.Lists[userInfoList.ID].GetItems(Query);
                            // Reading Count loads the items while the web is still open.
                            int loadedCount = allViews.Count;
                        }
                    }
                });
            }
            else
            {
                Query = new SPQuery();
                if (!string.IsNullOrEmpty(camlQuery))
                    Query.Query = camlQuery;
                if (!string.IsNullOrEmpty(fieldsToSelect))
                    Query.ViewFields = fieldsToSelect;
                allViews = userInfoList.GetItems(Query);
            }
            return allViews;
        }

        /// <summary>
        /// Return all the CAML querying results.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="listName">The UserInfo list</param>
        /// <param name="selectFields">The fields to be selected.</param>
        /// <param name="camlQuery">The query string.</param>
        /// <param name="isRunWithElevatedPrivileges">Flag for browsing under elevated access</param>
        /// <returns>CAML querying results.</returns>
        internal static SPListItemCollection GetCamlQueryResultWithSelectFields(SPWeb web, string listName, List<string> selectFields, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            SPListItemCollection allViews = null;
            SPQuery Query = null;
            string fieldsToSelect = null;
            if (selectFields != null)
                fieldsToSelect = GetSelectFieldsCamlQuery(selectFields);
            if (isRunWithElevatedPrivileges)
            {
                string siteUrl = web.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            Query = new SPQuery();
                            if (!string.IsNullOrEmpty(camlQuery))
                                Query.Query = camlQuery;
                            if (!string.IsNullOrEmpty(fieldsToSelect))
                                Query.ViewFields = fieldsToSelect;
                            allViews = spWeb.Lists[listName].GetItems(Query);
                            // Reading Count loads the items while the web is still open.
                            int loadedCount = allViews.Count;
                        }
                    }
                });
            }
            else
            {
                Query = new SPQuery();
                if (!string.IsNullOrEmpty(camlQuery))
                    Query.Query = camlQuery;
                if (!string.IsNullOrEmpty(fieldsToSelect))
                    Query.ViewFields = fieldsToSelect;
                allViews = web.Lists[listName].GetItems(Query);
            }
            return allViews;
        }

        /// <summary>
        /// This function deletes an item from a list
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of list containing the item to be deleted</param>
        /// <param name="camlQuery">CAML Query of the query to be applied</param>
        /// <param name="isRunWithElevatedPrivileges">Run this API with elevated privileges.</param>
        internal static void DeleteListItems(SPWeb web, string listName, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            SPListItemCollection items;
            SPQuery Query = new SPQuery();
            Query.Query = camlQuery;
            string currentweb = web.Url;

            if (isRunWithElevatedPrivileges)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(currentweb))
                    {
                        using (SPWeb spWeb = site.OpenWeb())
                        {
                            try
                            {
                                // Writes in a GET request are refused unless AllowUnsafeUpdates is
                                // on. The finally block turns it off again even when a delete
                                // throws.
                                spWeb.AllowUnsafeUpdates = true;
                                items = spWeb.Lists[listName].GetItems(Query);
                                if (items != null)
                                {
                                    // Each Delete removes the item from the collection, so the
                                    // loop always deletes index 0 until Count reaches zero. A
                                    // forward index loop would skip every other item as the
                                    // collection shrinks.
                                    while (items.Count > 0)
                                    {
                                        items[0].Delete();
                                    }
                                }
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                spWeb.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                });
            }
            else
            {
                try
                {
                    // Same rule as the elevated branch, but this flag is set on the caller's own
                    // web. It is cleared in finally, so it is off afterwards even if it was on
                    // before the call.
                    web.AllowUnsafeUpdates = true;
                    items = web.Lists[listName].GetItems(Query);
                    if (items != null)
                    {
                        while (items.Count > 0)
                        {

                            items[0].Delete();

                        }
                    }
                }
                catch
                {
                    throw;
                }

                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// This method construct a CAML query string combining a list of item names using or operator.
        /// </summary>
        /// <param name="ItemNames">Item Name List</param>
        /// <param name="fieldName">Field name of the item</param>
        /// <returns>The combined CAML query string</returns>
        internal static string GetQueryWithOrConditions(List<string> ItemNames, string fieldName)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < ItemNames.Count; index++)
            {
                if (index == 0)
                {
                    // Only the value goes through SecurityElement.Escape, so a quote or ampersand
                    // in a name cannot break the XML. The field name is inserted as given.
                    stringBuilder.Append(@"<Eq><FieldRef Name='").Append(fieldName).Append(@"' /><Value Type='Text'>").Append(SecurityElement.Escape(ItemNames[index])).Append("</Value></Eq>");
                }
                else
                {
                    // Each further name wraps everything built so far in a new Or, giving a
                    // left-nested tree, since a CAML Or takes exactly two children. For A, B, C
                    // the result is <Where><Or><Or><Eq A/><Eq B/></Or><Eq C/></Or></Where>. An
                    // empty list yields just <Where></Where>.
                    stringBuilder.Insert(0, "<Or>");
                    stringBuilder.Append(@"<Eq><FieldRef Name='").Append(fieldName).Append(@"' /><Value Type='Text'>").Append(SecurityElement.Escape(ItemNames[index])).Append("</Value></Eq>");
                    stringBuilder.Append("</Or>");
                }
            }
            stringBuilder.Insert(0, "<Where>");
            stringBuilder.Append("</Where>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// This method construct a CAML query string combining a list of item names and an item using both or and and operators.
        /// </summary>
        /// <param name="orItemNames">Item Name List using "Or"</param>
        /// <param name="andItem">And item</param>
        /// <param name="orFieldName">orFieldName</param>
        /// <param name="andFieldName">andFieldName</param>
        /// <returns>The combined CAML query string</returns>
        internal static string GetQueryWithAndOrConditions(List<string> orItemNames, string andItem, string orFieldName, string andFieldName)
        {
            bool isSingleOrItem = true;
            StringBuilder stringBuilder = new StringBuilder();
            if (orItemNames.Count > 1)
            {
                isSingleOrItem = false;
                for (int index = 0; index < orItemNames.Count; index++)
                {
                    if (index == 0)
                    {
                        stringBuilder.Append(@"<Eq><FieldRef Name='").Append(orFieldName).Append(@"' /><Value Type='Text'>").Append(SecurityElement.Escape(orItemNames[index])).Append(@"</Value></Eq>");
                    }
                    else
                    {
                        stringBuilder.Insert(0, "<Or>");
                        stringBuilder.Append(@"<Eq><FieldRef Name='").Append(orFieldName).Append(@"' /><Value Type='Text'>").Append(SecurityElement.Escape(orItemNames[index])).Append(@"</Value></Eq>");
                        stringBuilder.Append("</Or>");
                    }
                }
            }

            stringBuilder.Insert(0, "<Where>");
            // The and-value is compared as Type='Number', so andItem must hold a numeric string.
            stringBuilder.Append(@"<And><Eq><FieldRef Name='").Append(andFieldName).Append(@"' /><Value Type='Number'>").Append(SecurityElement.Escape(andItem)).Append(@"</Value></Eq>");

            // With exactly one or-name the result is <Where><And><Eq andField/><Eq
            // orField/></And></Where>. An empty orItemNames throws on orItemNames[0].
            if (isSingleOrItem)
            {
                stringBuilder.Append(@"<Eq><FieldRef Name='").Append(orFieldName).Append(@"' /><Value Type='Text'>").Append(SecurityElement.Escape(orItemNames[0])).Append(@"</Value></Eq>");
            }
            stringBuilder.Append("</And>");
            stringBuilder.Append("</Where>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Encodes the key or value using the value provided
        /// </summary>
        /// <param name="keyOrValueToEncode">String holding the value to encode</param>
        internal static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            // Null and empty strings are returned unchanged without creating a writer.
            if (keyOrValueToEncode == null)
            {
                return keyOrValueToEncode;
            }

            if (keyOrValueToEncode.Length == 0)
            {
                return keyOrValueToEncode;
            }

            StringBuilder stringBuilder = new StringBuilder(255);

            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter(stringBuilder, CultureInfo.InvariantCulture));
            // SPHttpUtility writes the encoded text into the writer, which fills stringBuilder.
            SPHttpUtility.UrlKeyValueEncode(keyOrValueToEncode, htmlTextWriter);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Replaces the special characters with specified character
        /// </summary>
        /// <param name="source">The source to replace</param>
        /// <param name="replaceString">The replacement string</param>
        internal static string ReplaceSpecialCharacters(string source, string replaceString)
        {
            // Every character that is not an ASCII letter or digit is replaced, except that "^" is
            // kept because it is listed inside the class. "a b.c" with "_" gives "a_b_c".
            return Regex.Replace(source, @"[^A-Z^a-z^0-9]", replaceString);
        }

        /// <summary>
        /// This function extracts a sub array from a byte array
        /// </summary>
        /// <param name="source">The source byte array</param>
        /// <param name="startIndex">Index to start extraction</param>
        /// <param name="length">Length to extract</param>        
        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            byte[] dest = new byte[length];

            // There is no bounds check. startIndex + length past the end of source throws
            // IndexOutOfRangeException, and a negative length throws when allocating.
            for (int index = startIndex; index < startIndex + length; index++)
            {
                dest[index - startIndex] = source[index];
            }

            return dest;

        }

        /// <summary>
        /// This method construct a CAML query string combining a list of item names using or operator.
        /// </summary>
        /// <param name="selectFields">Item Name List</param>        
        /// <returns>The combined CAML query string</returns>
        internal static string GetSelectFieldsCamlQuery(List<string> selectFields)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string fieldItem in selectFields)
            {
                // Field names are inserted unescaped, so they must be internal names without
                // quotes. ["Title","ID"] gives <FieldRef Name='Title'/><FieldRef Name='ID'/>.
                stringBuilder.Append(string.Format("<FieldRef Name='{0}'/>", fieldItem));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// This method construct a CAML query string combining a list of item names using or operator.
        /// </summary>
        /// <param name="selectFields">Item Name List</param>        
        /// <returns>The combined CAML query string</returns>
        internal static string GetSelectFieldsCamlQueryWithTags(List<string> selectFields)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Same as GetSelectFieldsCamlQuery, but wrapped in ViewFields tags for use inside a
            // full view XML.
            stringBuilder.Append("<ViewFields>");
            foreach (string fieldItem in selectFields)
            {
                stringBuilder.Append(string.Format("<FieldRef Name='{0}'/>", fieldItem));
            }
            stringBuilder.Append("</ViewFields>");

            return stringBuilder.ToString();
        }

        internal static string GetUrlWithoutQS(string url)
        {
            // Null input throws. "a.aspx?x=1" gives "a.aspx".
            if (!url.Contains("?"))
                return url;
            return url.Substring(0, url.IndexOf(@"?", StringComparison.Ordinal));
        }

        /// <summary>
        /// This function gets the physical path where the extension is to be generated
        /// </summary>
        /// <returns>The layouts root directory</returns>
        public static string GetLayoutsPhysicalPath()
        {
            // Resolves the layouts folder under the SharePoint setup path on the local server.
            return SPUtility.GetGenericSetupPath(@"template\layouts");
        }

        /// <summary>
        /// Log an exception using trace provider
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="type">The type of the event.</param>
        public static void LogException(Exception ex, Type type)
        {
            // The provider is registered and unregistered around every single write, so each call
            // is self-contained.
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, type);
            TraceProvider.UnregisterTraceProvider();
        }

        /// <summary>
        /// Log an event using trace provider
        /// </summary>
        /// <param name="level">The severity of the event.</param>
        /// <param name="message">The message.</param>
        /// <param name="type">The type of the event.</param>
        public static void LogException(TraceSeverity level, string message, Type type)
        {
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(level, message, type);
            TraceProvider.UnregisterTraceProvider();
        }

        /// <summary>
        /// This function executes a SQL query and returns the result
        /// </summary>
        /// <param name="querySqlText">SQL statement to execute</param>        
        /// <returns>Execution result</returns>
        internal static DataTable GetSqlQueryResult(string querySqlText)
        {
            DataTable dataTable = null;

            // A new SPSite is built from the context site's ID so it can be disposed without
            // disposing SPContext.Current.Site.
            using (SPSite siteCollection = new SPSite(SPContext.Current.Site.ID))
            {
                using (Query query = new FullTextSqlQuery(siteCollection))
                {
                    // Set the Querytext to the valid FullTextSQQuery syntax. 
                    query.QueryText = querySqlText;
                    query.KeywordInclusion = KeywordInclusion.AnyKeyword;

                    // Perform stemmed form match (run=ran=running). This means "jump" will also 
                    // match with "jumped", "jumping" too. 
                    query.EnableStemming = true;

                    // Filter out duplicate results.
                    query.TrimDuplicates = true;

                    // The row limit caps how many results are loaded into the table.
                    query.RowLimit = Constants.FullTextQueryRowLimit;
                    query.ResultTypes = ResultType.RelevantResults;

                    ResultTableCollection queryResults = null;
                    queryResults = query.Execute();
                    if (queryResults != null)
                    {
                        using (ResultTable queryREsultTable = queryResults[ResultType.RelevantResults])
                        {
                            // When there are no relevant rows, null is returned rather than an
                            // empty table, so callers must check for null.
                            if (queryREsultTable != null && queryREsultTable.TotalRows > 0)
                            {
                                dataTable = new DataTable();
                                // Invariant locale keeps sorting and formatting of the loaded rows
                                // independent of the request culture.
                                dataTable.Locale = CultureInfo.InvariantCulture;
                                dataTable.Load(queryREsultTable, LoadOption.OverwriteChanges);
                                return dataTable;
                            }
                        }
                    }

                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Change or add a query string to a url. Eg for url http://portal.example/default.aspx?source=search, 
        /// The Utilities.ChangeQueryStringValue("pagenum","1") will return back http://portal.example/default.aspx?source=search&pagenum=1
        /// and Utilities.ChangeQueryStringValue("source","bing") will return back  http://portal.example/default.aspx?source=bing
        /// </summary>
        /// <param name="queryString">The query string collection</param>
        /// <param name="key">The key to add/change</param>
        /// <param name="value">The value of the key</param>
        /// <returns>
        /// The new url with the update queryStrings
        /// </returns>
        internal static string ChangeQueryStringValue(NameValueCollection queryString, string key, string value)
        {

            string url = HttpContext.Current.Request.Url.ToString();
            // Everything after "?" is dropped and rebuilt from the queryString collection, keeping
            // the "?" itself. With a=1&b=2, changing b to 3 gives ?a=1&b=3. The changed key always
            // moves to the end.
            url = url.Contains("?") ? url.Substring(0, url.IndexOf("?", StringComparison.Ordinal) + 1) : url + "?";

            int count = queryString.Count;
            bool first = true;
            for (int i = 0; i < count; i++)
            {
                string keys = queryString.Keys[i];
                // Keys are matched case-insensitively, so "Source" replaces "source". Values are
                // appended without encoding.
                if (!keys.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if (first)
                    {
                        url = url + keys + "=" + queryString[i];
                        first = false;
                    }
                    else
                    {
                        url = url + "&" + keys + "=" + queryString[i];
                    }
                }
            }
            // first still being true means no other key was kept, so no "&" is needed before the
            // new pair.
            if (first)
            {
                url = url + key + "=" + value;
                first = false;
            }
            else
            {
                url = url + "&" + key + "=" + value;
            }
            return url;
        }


        /// <summary>
        /// Returns the path of the current page with the server relative url of the current site collection removed.
        /// </summary>
        /// <param name="siteUrl">Not used.</param>
        /// <param name="pageRelativeUrl">Not used.</param>
        /// <returns>Page path relative to the site collection</returns>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public static string SiteRelativePageUrl(string siteUrl, string pageRelativeUrl)
        {
            // The trailing slash is added so the result has no leading slash. For site /sites/hr
            // and path /sites/hr/Pages/a.aspx the result is Pages/a.aspx. Replace removes every
            // occurrence of the site prefix, not only the first.
            string url = SPContext.Current.Site.ServerRelativeUrl;
            url += "/";
            string path = HttpContext.Current.Request.Url.LocalPath;

            string serverRelativeURl = path.Replace(url, string.Empty);
            return serverRelativeURl;
        }


        public static List<string> ExcludeNameArray(string strUserNames)
        {
            List<string> ExcludeNameList = new List<string>();

            // Entries are trimmed and empty ones dropped: "a, b," gives "a" and "b". Null input
            // throws.
            string[] arrayUserToBeExcluded = Array.ConvertAll(strUserNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), name => name.Trim());

            ExcludeNameList = new List<string>(arrayUserToBeExcluded.Length);
            ExcludeNameList.AddRange(arrayUserToBeExcluded);

            return ExcludeNameList;
        }

        public static SPList GetSPListFromUrl(string strUrl)
        {
            SPList list = null;

            using (SPSite site = new SPSite(strUrl))
            {
                using (SPWeb spWeb = site.OpenWeb())
                {
                    try
                    {
                        // A url that does not point into a list is logged and null is returned.
                        // The list object outlives the web it came from.
                        list = spWeb.GetList(strUrl);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, typeof(Utilities));
                    }

                    return list;
                }
            }
        }

        public static string TopLevelUserInfoListUrl
        {
            get
            {
                string userInfoUrl = string.Empty;
                string serverRelativeUrl = SPContext.Current.Site.RootWeb.ServerRelativeUrl;
                // A root site collection has server-relative url "/". That branch avoids a double
                // slash, because the list's RootFolder.Url has no leading slash.
                if (serverRelativeUrl != "/")
                {
                    // The host part is taken from the root web's absolute url by cutting its
                    // server-relative path.
                    userInfoUrl = GetBaseUrl(serverRelativeUrl, SPContext.Current.Site.RootWeb.Url);

                    return userInfoUrl + serverRelativeUrl + "/" + SPContext.Current.Site.RootWeb.Lists[Constants.ChartUserInfoListName].RootFolder.Url;
                }
                else
                {
                    userInfoUrl = SPContext.Current.Site.RootWeb.Url;

                    return userInfoUrl + serverRelativeUrl + SPContext.Current.Site.RootWeb.Lists[Constants.ChartUserInfoListName].RootFolder.Url;
                }
            }
        }

        public static string GetBaseUrl(string serverRelativeUrl, string siteUrl)
        {
            // Removes serverRelativeUrl wherever it appears in siteUrl. For an absolute url ending
            // in /sites/hr with serverRelativeUrl /sites/hr, only the scheme and host remain.
            return siteUrl.Replace(serverRelativeUrl, "");

        }

        public static bool IsMossInstalled
        {
            get
            {
                string name = "SOFTWARE\\Microsoft\\Office Server\\12.0";
                bool returnMessage = false;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        // The key is opened with write access, and reading HKLM needs rights the
                        // request user may lack, hence the elevation. A missing key leaves the
                        // result false.
                        RegistryKey subkey = Registry.LocalMachine.OpenSubKey(name, true);
                        if (subkey != null)
                        {
                            string buildVersion = subkey.GetValue("BuildVersion") as string;
                            if (buildVersion != null)
                            {
                                // new Version throws on a malformed BuildVersion. That exception
                                // and any registry error fall back to the feature-definition
                                // check.
                                Version version = new Version(buildVersion);
                                // Only major version 12 counts. Any other installed build returns
                                // false.
                                if (version.Major == 12)
                                {
                                    returnMessage = true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        returnMessage = Utilities.IsMossSpecificFeaturesInstalled;
                    }

                });
                return returnMessage;
            }
        }

        private static bool IsMossSpecificFeaturesInstalled
        {
            get
            {
                bool returnMessage = false;

                List<string> mossFeatureList = new List<string>();
                mossFeatureList.Add(@"99ee0928-7342-4739-865d-35b61ea4eaf0");
                mossFeatureList.Add(@"e4e6a041-bc5b-45cb-beab-885a27079f74");
                mossFeatureList.Add(@"a573867a-37ca-49dc-86b0-7d033a7ed2c8");
                mossFeatureList.Add(@"a10b6aa4-135d-4598-88d1-8d4ff5691d13");
                mossFeatureList.Add(@"cdfa39c6-6413-4508-bccf-bf30368472b3");
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Starts true and turns false at the first listed feature definition that is
                    // missing or cannot be read, so all of them must be present.
                    returnMessage = true;
                    SPFeatureDefinition featureDefination;
                    foreach (string feature in mossFeatureList)
                    {
                        try
                        {
                            // The farm's definitions are read under elevation. Either a null entry
                            // or a throwing lookup stops the loop with false.
                            featureDefination = SPFarm.Local.FeatureDefinitions[new Guid(feature)];
                            if (featureDefination == null)
                            {
                                returnMessage = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            returnMessage = false;
                            break;
                        }
                    }

                });
                return returnMessage;
            }
        }

        #endregion
    }
}
