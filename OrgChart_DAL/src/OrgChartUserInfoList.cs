namespace OrgChart_DAL
{
    using System;
    using System.Data;
    using Microsoft.SharePoint;
    using OrgChart_DAL.Constants;

    /// <summary>
    /// People from the user information list (1OrgChartUserInfoList in the site's top web), as
    /// employee tables: a column per list field by internal name, UserProfile_GUID (the item id),
    /// Path (the PublicUrl field) and the hidden-user flag.
    /// </summary>
    public static class OrgChartUserInfoList
    {
        private static readonly string[] SystemFields = { "ID", "Created", "Modified", "Author" };

        public static SPFieldCollection GetAllProperties(string strListName)
        {
            return ListStore.UserInfoList(strListName).Fields;
        }

        public static DataTable GetAllEmployees(string strListName)
        {
            SPList list = ListStore.UserInfoList(strListName);
            return ToTable(list, list.Items);
        }

        public static DataTable GetDepartmentEmployees(string strDepartmentName, string strListName)
        {
            SPList list = ListStore.UserInfoList(strListName);
            return ToTable(list, ListStore.Query(list, "<Where><Eq><FieldRef Name='Department' /><Value Type='Text'>"
                + ListStore.Escape(strDepartmentName) + "</Value></Eq></Where>"));
        }

        /// <summary>The Manage People table; the job title is in the list's JobTitle column.</summary>
        public static DataTable GetAllEmployeesForManagePeople(string strListName)
        {
            SPList list = ListStore.UserInfoList(strListName);
            DataTable table = ToTable(list, list.Items);
            // the page names the job title column "Title", so the list's own Title is left out
            table.Columns.Remove("Title");
            return table;
        }

        private static DataTable ToTable(SPList list, SPListItemCollection items)
        {
            DataTable table = new DataTable(list.Title);
            table.Columns.Add("UserProfile_GUID", typeof(string));
            foreach (SPField field in list.Fields)
            {
                if (Array.IndexOf(SystemFields, field.InternalName) < 0 && !table.Columns.Contains(field.InternalName))
                {
                    table.Columns.Add(field.InternalName, typeof(string));
                }
            }
            if (!table.Columns.Contains(ProfilePropertiesConstants.Path))
            {
                table.Columns.Add(ProfilePropertiesConstants.Path, typeof(string));
            }
            table.Columns.Add(RemoteMethodConstants.HideUserPropertyName, typeof(string));
            foreach (SPListItem item in items)
            {
                if (string.IsNullOrEmpty(Convert.ToString(item[ProfilePropertiesConstants.AccountName])))
                {
                    continue;
                }
                DataRow row = table.NewRow();
                row["UserProfile_GUID"] = item.ID.ToString();
                foreach (DataColumn column in table.Columns)
                {
                    if (column.ColumnName != "UserProfile_GUID" && list.Fields.ContainsField(column.ColumnName))
                    {
                        row[column] = Convert.ToString(item[column.ColumnName]);
                    }
                }
                row[ProfilePropertiesConstants.Path] = Convert.ToString(item[RemoteMethodConstants.PublicUrlPropertyName]);
                row[RemoteMethodConstants.HideUserPropertyName] = "false";
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }
    }
}
