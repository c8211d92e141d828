/*
 * Reads people straight from the user profile store and returns them as DataTables of string
 * columns, each named by a search (managed) property name. All three public readers go through
 * Search, which walks every profile, keeps those whose department matches when a department is
 * given, and fills each cell through Value. Value turns a managed property name back into the
 * profile property that carries it. The Path column is built from the person's personal space or
 * from a profile-page address under the given site.
 */
namespace OrgChart_DAL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using Microsoft.Office.Server.UserProfiles;
    using OrgChart_DAL.Constants;

    /// <summary>
    /// People from the user profile store, as employee tables named like people search results: a
    /// column per search (managed) property, UserProfile_GUID, and Path (the person's profile page).
    /// </summary>
    public static class OrgChartUserProfiles
    {
        /// <summary>
        /// Columns every chart table starts with; the caller's extra fields are appended after
        /// these, and a name that is already present is skipped in Search.
        /// </summary>
        private static readonly string[] ChartColumns =
        {
            "UserProfile_GUID", ProfilePropertiesConstants.AccountName, ProfilePropertiesConstants.PreferredName,
            ProfilePropertiesConstants.FirstName, ProfilePropertiesConstants.LastName, ProfilePropertiesConstants.UserName,
            "JobTitle", ProfilePropertiesConstants.Department, "Manager", ProfilePropertiesConstants.WorkEmail,
            ProfilePropertiesConstants.PictureUrl, ProfilePropertiesConstants.Path
        };

        private static readonly string[] ManagePeopleColumns =
        {
            ProfilePropertiesConstants.AccountName, ProfilePropertiesConstants.PreferredName, ProfilePropertiesConstants.FirstName,
            ProfilePropertiesConstants.LastName, ProfilePropertiesConstants.UserName, "JobTitle", ProfilePropertiesConstants.Department, "Manager"
        };

        /// <summary>
        /// Creates a new UserProfileManager on each call, the same way Search does.
        /// </summary>
        public static Microsoft.Office.Server.UserProfiles.PropertyCollection GetAllProperties()
        {
            return new UserProfileManager().Properties;
        }

        /// <summary>Everyone, with the chart columns and the requested fields (search property names).</summary>
        public static DataTable GetAllEmployees(string strContextSiteUrl, List<string> lstFields)
        {
            // A null department skips the department filter entirely; a null field list adds no
            // extra columns.
            return Search(strContextSiteUrl, null, ChartColumns.Concat(lstFields ?? new List<string>()));
        }

        public static DataTable GetDepartmentEmployees(string strContextSiteUrl, string strDepartmentName, List<string> lstFields)
        {
            // A null department becomes the empty string, so the filter still runs and only people
            // whose Department value is empty are kept.
            return Search(strContextSiteUrl, strDepartmentName ?? string.Empty, ChartColumns.Concat(lstFields ?? new List<string>()));
        }

        /// <summary>Everyone for the Manage People grid, with the hidden-user flag.</summary>
        public static DataTable GetAllEmployeesForManagePeople(string strContextSiteUrl)
        {
            DataTable table = Search(strContextSiteUrl, null, ManagePeopleColumns);
            // The profile store has no hidden-user value, so the flag column is added here and set
            // to "false" for every row.
            table.Columns.Add(RemoteMethodConstants.HideUserPropertyName, typeof(string));
            foreach (DataRow row in table.Rows)
            {
                row[RemoteMethodConstants.HideUserPropertyName] = "false";
            }
            // AcceptChanges marks every row Unchanged, so only edits made afterwards show up in
            // the row states.
            table.AcceptChanges();
            return table;
        }

        private static DataTable Search(string strContextSiteUrl, string strDepartmentName, IEnumerable<string> columns)
        {
            UserProfileManager manager = new UserProfileManager();
            Microsoft.Office.Server.UserProfiles.PropertyCollection properties = manager.Properties;
            DataTable table = new DataTable("People");
            foreach (string column in columns)
            {
                // Prevents a duplicate-column error when the requested fields repeat a chart
                // column, for example a caller asking for "Manager" again.
                if (!table.Columns.Contains(column))
                {
                    table.Columns.Add(column, typeof(string));
                }
            }
            foreach (UserProfile profile in manager)
            {
                string department = profile[ProfilePropertiesConstants.Department].ToString();
                // The department match ignores case, so "sales" and "Sales" count as the same
                // department.
                if (strDepartmentName != null && !string.Equals(department, strDepartmentName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    // Each cell, including UserProfile_GUID, is filled through Value by that
                    // column's name.
                    row[column] = Value(profile, properties, column.ColumnName, strContextSiteUrl);
                }
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }

        /// <summary>The value of a search property for one person (values of a multi-valued property joined by "; ").</summary>
        private static string Value(UserProfile profile, Microsoft.Office.Server.UserProfiles.PropertyCollection properties, string managedName, string strContextSiteUrl)
        {
            if (string.Equals(managedName, ProfilePropertiesConstants.Path, StringComparison.OrdinalIgnoreCase))
            {
                string personal = profile["PersonalSpace"].ToString();
                return personal.Length > 0 ? personal : (strContextSiteUrl ?? string.Empty).TrimEnd('/') + "/Person.aspx?accountname="
                    + HttpUtility.UrlEncode(profile[ProfilePropertiesConstants.AccountName].ToString());
            }
            // Scans all profile properties for every cell; when no property has this managed name,
            // the name is used as the profile property name itself.
            Property property = properties.Cast<Property>().FirstOrDefault(p => string.Equals(p.ManagedPropertyName, managedName, StringComparison.OrdinalIgnoreCase));
            return profile[property == null ? managedName : property.Name].ToString();
        }
    }
}
