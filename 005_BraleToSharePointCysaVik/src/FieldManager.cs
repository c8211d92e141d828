/*
 * Keeps a list on the site collection's root web in which each entry ties a SharePoint group to a
 * data source name and a "~"-separated string of restricted field names. AddFields writes an
 * entry, and UpdateFields and the two delete methods change or remove entries by list item ID. The
 * three ReadFields overloads read the same list: all entries, one entry by ID, or the merged field
 * names for one group and data source. CheckRestrictedItemExists tells whether a group already has
 * an entry for a data source. GetGroups lists the groups of the current context web, keyed by
 * group ID.
 */
namespace BraleTo.SharePoint.CysaVik
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using BraleTo.SharePoint.CysaVik.Common;
    using BraleTo.SharePoint.CysaVik.Data;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// Provided necessary Field managenment operation
    /// </summary>
    class FieldManager
    {
        /// <summary>
        /// Stores the group object under "Group" and the data source as its enum name, which is the
        /// text that the later queries compare against.
        /// </summary>
        internal static void AddFields(string fieldsToAdd, SPGroup groupName, UserDataSource dataSource)
        {
            Dictionary<string, object> dictFields = new Dictionary<string, object>()
            {
                {"Group",groupName},
                {"RestrictedFields",fieldsToAdd},
                {"DataSource",dataSource.ToString()}
            };

            // The entry is written to the field-management list of the root web, not the current
            // web, so entries are shared across the whole site collection.
            ListOperations.AddRestrictedFieldsItem(dictFields, SPContext.Current.Site.RootWeb, Constants.FieldManagementListName);
        }

        /// <summary>
        /// Passes no Where clause, so the table holds every entry with only the default select
        /// fields; the URL argument is not read here.
        /// </summary>
        internal static DataTable ReadFields(string UserInfoListUrl)
        {
            SPList spList = SPContext.Current.Site.RootWeb.Lists[Constants.FieldManagementListName];

            SPListItemCollection listItemCol = Utilities.GetCamlQueryResultWithSelectFields(
                SPContext.Current.Site.RootWeb,
                spList,
                Constants.DefaultSelectFieldsManageFieldsList
                , null,
                false);

            DataTable itemTable = listItemCol.GetDataTable();

            return itemTable;
        }

        internal static DataTable ReadFields(int id, string UserInfoListUrl)
        {
            // ID is an item counter, so this matches at most one entry and the table has zero or
            // one row.
            string queryFormat = string.Format(@"<Where>
                                  <Eq>
                                    <FieldRef Name='ID' />
                                    <Value Type='Counter'>{0}</Value>
                                  </Eq>
                                 </Where>",
            id);

            SPList spList = SPContext.Current.Site.RootWeb.Lists[Constants.FieldManagementListName];

            SPListItemCollection listItemCol = Utilities.GetCamlQueryResultWithSelectFields(
                SPContext.Current.Site.RootWeb,
                spList,
                Constants.DefaultSelectFieldsManageFieldsList
                , queryFormat,
                false);

            DataTable itemTable = listItemCol.GetDataTable();

            return itemTable;
        }

        /// <summary>
        /// Merges the restricted field names of every entry for the group and data source into one
        /// list without duplicates, in order of first appearance. For example, entries
        /// "Title~Department" and "Department~Office" give Title, Department, Office.
        /// </summary>
        internal static List<string> ReadFields(UserDataSource datasource, string groupName, string UserInfoListUrl)
        {
            // The group name is XML-escaped so that characters such as & or < cannot break the
            // CAML; the data source is matched by its enum name, as AddFields stores it.
            string queryFormat = string.Format(@"<Where>
                  <And>
                     <Eq>
                        <FieldRef Name=""Group"" />
                        <Value Type=""User"">{0}</Value>
                     </Eq>
                     <Eq>
                        <FieldRef Name=""DataSource"" />
                        <Value Type=""Text"">{1}</Value>
                     </Eq>
                  </And>
               </Where>", System.Security.SecurityElement.Escape(groupName), datasource.ToString());

            SPList spList = SPContext.Current.Site.RootWeb.Lists[Constants.FieldManagementListName];

            SPListItemCollection listItemCol = Utilities.GetCamlQueryResultWithSelectFields(
                SPContext.Current.Site.RootWeb,
                spList,
                Constants.DefaultSelectFieldsManageFieldsList
                , queryFormat,
                false);
            List<string> restrictedFields = new List<string>();

            if (listItemCol != null && listItemCol.Count > 0)
            {
                foreach (SPListItem item in listItemCol)
                {
                    string restrictedfieldsStr = item["RestrictedFields"] != null ? item["RestrictedFields"].ToString() : "";
                    string[] fieldsarray = restrictedfieldsStr.Split("~".ToCharArray());

                    foreach (string fielditem in fieldsarray)
                    {
                        // Only an entry whose whole value is empty is skipped; Contains keeps a
                        // name that appears in several entries from being added twice.
                        if (!String.IsNullOrEmpty(restrictedfieldsStr) && !(restrictedFields.Contains(fielditem)))
                        {
                            restrictedFields.Add(fielditem);
                        }
                    }
                }
            }

            return restrictedFields;
        }

        /// <summary>
        /// Finds the entry by ID and overwrites only Group and RestrictedFields; the stored
        /// DataSource keeps its value.
        /// </summary>
        internal static void UpdateFields(int id, string fieldsToAdd, SPGroup groupName, UserDataSource dataSource, string UserInfoListUrl)
        {
            string queryFormat = string.Format(@"<Where>
                                  <Eq>
                                    <FieldRef Name='ID' />
                                    <Value Type='Counter'>{0}</Value>
                                  </Eq>
                                 </Where>",
            id);

            Dictionary<string, object> dictFields = new Dictionary<string, object>();
            dictFields.Add("Group", groupName);
            dictFields.Add("RestrictedFields", fieldsToAdd);

            SPListItemCollection listItemCol = Utilities.GetCamlQueryResultWithSelectFields(
                SPContext.Current.Site.RootWeb,
                Constants.FieldManagementListName,
                (List<string>)null,
                queryFormat,
                false);

            // Takes the first hit without a count check, so an ID with no entry makes this indexer
            // throw before anything is written.
            SPListItem item = listItemCol[0];
            foreach (string fieldName in dictFields.Keys)
            {
                item[fieldName] = dictFields[fieldName];
            }
            item.Update();
        }

        /// <summary>
        /// The ID comes in as a string, so it is XML-escaped before it goes into the CAML.
        /// </summary>
        internal static void DeleteField(string Id)
        {
            string queryFormat = string.Format(@"<Where>
                                  <Eq>
                                    <FieldRef Name='ID' />
                                    <Value Type='Counter'>{0}</Value>
                                  </Eq>
                                 </Where>",
            System.Security.SecurityElement.Escape(Id));

            Utilities.DeleteListItems(
                SPContext.Current.Site.RootWeb,
                Constants.FieldManagementListName,
                queryFormat,
                false);
        }

        internal static void DeleteFields(List<string> deleteIds)
        {
            // All IDs go into one OR query so the items are deleted in a single call.
            string queryFormat = Utilities.GetQueryWithOrConditions(deleteIds, "ID");

            Utilities.DeleteListItems(
                SPContext.Current.Site.RootWeb,
                Constants.FieldManagementListName,
                queryFormat,
                false);
        }

        internal static bool CheckRestrictedItemExists(string groupName, UserDataSource dataSource, string UserInfoListUrl)
        {
            // The match is on the group name alone; the data source is compared afterwards on each
            // hit.
            string queryFormat = string.Format(@"<Where>
                                  <Eq>
                                    <FieldRef Name='Group' />
                                    <Value Type='Text'>{0}</Value>
                                  </Eq>
                                 </Where>",
            System.Security.SecurityElement.Escape(groupName));

            SPList spList = Utilities.GetSPListFromUrl(UserInfoListUrl);

            SPListItemCollection listItemCol = Utilities.GetCamlQueryResultWithSelectFields(
                SPContext.Current.Site.RootWeb,
                Constants.FieldManagementListName,
                Constants.DefaultSelectFieldsManageFieldsList,
                queryFormat,
                false);

            // A group has at most one entry for each data source, so the result is true when one of
            // its entries has the data source.
            if (listItemCol.Count == 0)//if group name doesnt exit
            {
                return false;
            }
            else if ((listItemCol.Count == 1))//has one instance of the groupName, so check for  DataSource field 
            {
                // Data source names are compared case-insensitively, so "UserProfile" and
                // "userprofile" match.
                if (String.Compare(dataSource.ToString(), listItemCol[0]["DataSource"].ToString(), true) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else //has more instances of the same group, one for each data source
            {
                foreach (SPListItem item in listItemCol)
                {
                    if (String.Compare(dataSource.ToString(), item["DataSource"].ToString(), true) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns group ID (as a string) mapped to group name for the web of the current HTTP
        /// request.
        /// </summary>
        internal static Dictionary<string, string> GetGroups()
        {
            Dictionary<string, string> groups = new Dictionary<string, string>();
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);

            if (spWeb.Groups != null)
            {
                foreach (SPGroup group in spWeb.Groups)
                {
                    groups.Add(group.ID.ToString(), group.Name);
                }
            }
            return groups;
        }
    }
}
