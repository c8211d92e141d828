using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Microsoft.Office.Server;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Data
{
    /// <summary>
    /// Reads user profile properties, finds departments through people search and checks whether a
    /// profile exists, all through the current SharePoint site context.
    /// </summary>
    internal static class UserProfileData
    {
        /// <summary>
        /// Returns all user profile properties.
        /// </summary>
        /// <returns></returns>
        internal static Microsoft.Office.Server.UserProfiles.PropertyCollection GetAllProperties()
        {
            // Assigned inside the elevated delegate, so the manager is built under the application
            // pool identity rather than the calling user.
            UserProfileManager profileManager = null;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Opens a new SPSite by ID inside the elevated block; a site object taken from the
                // context would keep the caller's rights.
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    ServerContext context = ServerContext.GetContext(site);
                    profileManager = new UserProfileManager(context);
                }
            });

            // Null when the elevated delegate threw before assigning; callers then get null
            // instead of a property collection.
            if (profileManager != null)
            {
                return profileManager.Properties;
            }

            return null;
        }

        /// <summary>
        /// Maps each internal property name to its localized display name. Throws on a duplicate
        /// name in the input, and on a name the profile store does not know, because
        /// GetPropertyByName then returns null.
        /// </summary>
        internal static Dictionary<string, string> GetPropertyDisplayNameLocalized(string[] propertyDisplayNames)
        {

            Dictionary<string, string> PropertyDisplayNameLocalizedTable = new Dictionary<string, string>();
            // The context site is not disposed here because it belongs to the request.
            SPSite site = SPControl.GetContextSite(HttpContext.Current);
            ServerContext context = ServerContext.GetContext(site);
            UserProfileManager profileManagerNew = new UserProfileManager(context);
            if (profileManagerNew != null)
            {
                Microsoft.Office.Server.UserProfiles.PropertyCollection properties = profileManagerNew.Properties;
                if (properties != null)
                {
                    for (int i = 0; i < propertyDisplayNames.Length; i++)
                    {
                        PropertyDisplayNameLocalizedTable.Add(propertyDisplayNames[i], properties.GetPropertyByName(propertyDisplayNames[i]).DisplayName);
                    }

                    return PropertyDisplayNameLocalizedTable;
                }
            }
            return null;
        }
        /// <summary>
        /// Fetches matching departments based on a search criteria. Returns a DataTable. 
        /// </summary>
        /// <param name="DepartmentName"></param>
        /// <returns></returns>
        public static DataTable GetMatchingDepartments(string strContextSiteUrl, string DepartmentName)
        {
            DataTable dtMatchingDepartemnts = null;
            using (SPSite site = new SPSite(strContextSiteUrl))
            {
                using (Query query = new FullTextSqlQuery(site))
                {
                    // Single quotes are doubled so the department text stays inside the LIKE
                    // literal; null searches for '%%', which matches every people result up to the
                    // row limit.
                    query.QueryText = "SELECT  Department FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and Department like '%" + (DepartmentName ?? string.Empty).Replace("'", "''") + "%'";
                    query.KeywordInclusion = KeywordInclusion.AnyKeyword;
                    query.EnableStemming = true;
                    query.TrimDuplicates = true;
                    query.RowLimit = Constants.FullTextQueryRowLimit;
                    query.ResultTypes = ResultType.RelevantResults;
                    ResultTableCollection results = null;
                    results = query.Execute();
                    if (results != null)
                    {
                        using (ResultTable resultTable = results[ResultType.RelevantResults])
                        {
                            // The table stays null when nothing matches, which leads to the empty
                            // single-column table below.
                            if (resultTable != null && resultTable.TotalRows > 0)
                            {
                                dtMatchingDepartemnts = new DataTable();
                                // Invariant locale keeps sorting and comparison in the table
                                // independent of the server culture.
                                dtMatchingDepartemnts.Locale = System.Globalization.CultureInfo.InvariantCulture;
                                dtMatchingDepartemnts.Load(resultTable, LoadOption.OverwriteChanges);
                                dtMatchingDepartemnts.TableName = "MatchingDepatments";

                                // Multi-valued profile properties come back as string arrays; only
                                // the first column's type is checked before every column is
                                // flattened.
                                if (dtMatchingDepartemnts.Columns[0].DataType.Equals(typeof(string[])))
                                {
                                    ParseArrayItems(dtMatchingDepartemnts);
                                }
                            }
                        }
                    }
                }
            }
            // this is just in case we match the same department name with the user that
            // has more than one department. We need to avoid duplicates and to present the search results
            // to the user without duplicates. We will be filtering the records here.
            if (dtMatchingDepartemnts != null && dtMatchingDepartemnts.Rows.Count > 0)
            {
                // ToTable with distinct set to true keeps one row per department, so a person
                // listed under several departments does not repeat names. The column lookup is
                // case-insensitive, so "department" matches "Department".
                DataView dv = dtMatchingDepartemnts.DefaultView;
                DataTable dtDistictDepartment = dv.ToTable("MatchingDepartments", true, "department");
                return dtDistictDepartment;
            }
            else
            {
                // make an empty department table with a column header
                dtMatchingDepartemnts = new DataTable();
                // Callers always get a table with a Department column, never null, even when
                // nothing matched.
                DataColumn colDepartment = new DataColumn("Department");
                dtMatchingDepartemnts.Columns.Add(colDepartment);
                return dtMatchingDepartemnts;
            }
        }

        /// <summary>
        /// Parses ';' delimited string to ', '. This needs to be done in some cases when 
        /// data from the FullText Search 
        /// query is returned as an array in the results table. This causes datacolumns are not matching with the 
        /// number of columns. This method "flattens" the table to avoid having this mismatch.
        /// </summary>
        /// <param name="dtMatchingDepartemnts">Table with array columns.</param>
        private static void ParseArrayItems(DataTable dtMatchingDepartemnts)
        {
            if (dtMatchingDepartemnts != null
                && dtMatchingDepartemnts.Rows != null
                && dtMatchingDepartemnts.Rows.Count > 0)
            {
                DataRow matchingRow;

                foreach (DataRow row in dtMatchingDepartemnts.Rows)
                {
                    // For example, an array {"Sales","Marketing"} becomes "Sales, Marketing".
                    matchingRow = (DataRow)row;

                    foreach (DataColumn col in dtMatchingDepartemnts.Columns)
                    {
                        matchingRow[col.ColumnName] = Utilities.ParseValueFromStringArrayObjectToString(matchingRow[col.ColumnName], col.DataType.ToString(), ", ");
                    }
                }

                // Accepting changes leaves the flattened values as the unchanged state of the
                // rows.
                dtMatchingDepartemnts.AcceptChanges();
            }
        }      
        /// <summary>
        /// Checks whether user profile exists. Uses user profile manager
        /// </summary>
        /// <param name="accountName"> Account name in domain\username format. </param>
        /// <returns></returns>
        public static bool IsProfileExists(string accountName)
        {
            // Any failure, including a missing profile that the manager reports by throwing, is
            // logged and reported as false.
            try
            {
                UserProfile userProfile;
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    ServerContext context = ServerContext.GetContext(site);
                    UserProfileManager profileManager = new UserProfileManager(context);
                    userProfile = profileManager.GetUserProfile(accountName);
                    if (userProfile != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof(UserProfileData));
            }
            return false;
        }
    }
}
