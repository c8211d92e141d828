/*
 * Administration page for restricted fields. Each entry ties a SharePoint group and a data source
 * (user profile or user info list) to a "~"-joined set of field names, stored in a field
 * management list on the root web. Selecting fields happens in two list boxes. The chosen names
 * reach the server through a hidden field that FillFields seeds and client script keeps in step.
 * EditId in view state decides whether a save updates an existing entry or adds a new one. After
 * each change the grid is rebuilt from the list, and checked grid rows drive edit and delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    /// <summary>
    /// This code-behind file is for CCManageField.aspx. This page contains the UI for adding new restricted fields.
    /// </summary>
    public class CCManageFields : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.WebControls.RadioButtonList rblDataSource;
        protected Microsoft.SharePoint.WebControls.PeopleEditor ppRestrictedFields;
        protected System.Web.UI.WebControls.ListBox lstbxDisplaySource;
        protected System.Web.UI.WebControls.ListBox lstbxDisplayDestination;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSelectedColumns;
        protected System.Web.UI.WebControls.Button btnAddRestrictedFields;
        protected System.Web.UI.WebControls.Button btnAddDisplayColumn;
        protected System.Web.UI.WebControls.Button btnRemoveRestrictedFields;
        protected Microsoft.SharePoint.WebControls.SPGridView gvManageFields;
        protected Microsoft.SharePoint.WebControls.SPDataSource spdManageFields;
        protected System.Web.UI.WebControls.Button btnEdit;
        protected System.Web.UI.WebControls.Button btnDeleteFieldsTop;
        protected System.Web.UI.WebControls.Button btnDeleteBottom;
        protected System.Web.UI.WebControls.Image imgSelectAll;

        /// <summary>The restriction being edited (set by Edit, cleared by a save).</summary>
        private int EditId
        {
            // With no stored value this returns -1. Because a save tests for a value above zero,
            // both -1 and 0 mean a new entry is being added.
            get { return ViewState["EditId"] == null ? -1 : (int)ViewState["EditId"]; }
            set { ViewState["EditId"] = value; }
        }

        private UserDataSource SelectedDataSource
        {
            // Only the second radio option selects the SharePoint list. Any other index, including
            // no selection, means the user profile.
            get { return rblDataSource.SelectedIndex == 1 ? UserDataSource.SharePointList : UserDataSource.UserProfile; }
        }

        /// <summary>The URL of the field management list on the root web.</summary>
        private static string FieldListUrl
        {
            get
            {
                SPWeb rootWeb = SPContext.Current.Site.RootWeb;
                // Root web URL with any trailing slash removed, joined to the list's root folder
                // path. A root web ending in "/sites/a/" and a folder of "Lists/F" give
                // "/sites/a/Lists/F".
                return rootWeb.Url.TrimEnd('/') + "/" + rootWeb.Lists[Constants.FieldManagementListName].RootFolder.Url;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The permission check sits outside the try block, so a non-administrator gets the
            // exception itself rather than the on-page error message.
            if (!UserPermissionVerifier.IsAdministrator)
            {
                throw new UnauthorizedAccessException(Utilities.GetLocalizedString("CreateView_UnauthorizedAction"));
            }
            try
            {
                Utilities.EnsureList(Constants.FieldManagementListName, "CysaVikFieldManagementList", SPContext.Current.Site.RootWeb);
                if (!IsPostBack)
                {
                    // Without MOSS the user profile option is disabled and the SharePoint list
                    // option is forced, so FillFields reads fields from the user info list.
                    if (!Utilities.IsMossInstalled)
                    {
                        rblDataSource.Items[0].Enabled = false;
                        rblDataSource.SelectedIndex = 1;
                    }
                    FillFields(null);
                    BindGrid();
                }
                // These handlers are attached on every request, each receiving the client ids of
                // both list boxes and of the hidden field.
                btnAddDisplayColumn.Attributes.Add("onclick", "return AddItemToDisplayDestination('" + lstbxDisplaySource.ClientID + "','" + lstbxDisplayDestination.ClientID + "','','" + hdnSelectedColumns.ClientID + "','');");
                btnRemoveRestrictedFields.Attributes.Add("onclick", "return RemoveItemFromDisplayDestination('" + lstbxDisplaySource.ClientID + "','" + lstbxDisplayDestination.ClientID + "','','" + hdnSelectedColumns.ClientID + "','');");
                imgSelectAll.Attributes.Add("onclick", "selectAll1(this)");
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void rblDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                FillFields(null);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void btnAddRestrictedFields_Click(object sender, EventArgs e)
        {
            try
            {
                ppRestrictedFields.Validate();
                SPGroup group = null;
                // Only the first resolved picker entry is used. Its key is matched by name,
                // ignoring case, against the root web's groups, and the loop does not stop early,
                // so the last matching group wins.
                if (ppRestrictedFields.ResolvedEntities.Count > 0)
                {
                    string groupName = ((PickerEntity)ppRestrictedFields.ResolvedEntities[0]).Key;
                    foreach (SPGroup candidate in SPContext.Current.Site.RootWeb.Groups)
                    {
                        if (string.Equals(candidate.Name, groupName, StringComparison.OrdinalIgnoreCase))
                        {
                            group = candidate;
                        }
                    }
                }
                if (group == null)
                {
                    ShowMessage(Utilities.GetLocalizedString("ManageFields_SelectGroup_Description"));
                    return;
                }
                // The "~"-joined field names set by FillFields or changed in the browser.
                string fields = hdnSelectedColumns.Value;
                if (EditId > 0)
                {
                    FieldManager.UpdateFields(EditId, fields, group, SelectedDataSource, FieldListUrl);
                }
                else if (FieldManager.CheckRestrictedItemExists(group.Name, SelectedDataSource, FieldListUrl))
                {
                    ShowMessage(Utilities.GetLocalizedString("CreateViewPage_ViewNameAlreadyExist"));
                    return;
                }
                else
                {
                    FieldManager.AddFields(fields, group, SelectedDataSource);
                }
                // Leaving edit mode and clearing the picker here stops the next save from updating
                // the same entry again.
                EditId = -1;
                ppRestrictedFields.Entities.Clear();
                FillFields(null);
                BindGrid();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void btnEdit_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> ids = GetCheckedIds();
                if (ids.Count == 0)
                {
                    return;
                }
                // Only the first checked row is edited, even when several are checked.
                DataTable item = FieldManager.ReadFields(Utilities.ConvertStringToInt(ids[0]), FieldListUrl);
                if (item == null || item.Rows.Count == 0)
                {
                    return;
                }
                DataRow row = item.Rows[0];
                EditId = Utilities.ConvertStringToInt(ids[0]);
                // A stored data source of "SharePointList", in any case, selects the second radio
                // option; any other value selects the first. This must run before FillFields,
                // which reads the selection.
                rblDataSource.SelectedIndex = string.Equals(Convert.ToString(ColumnValue(row, "DataSource")), UserDataSource.SharePointList.ToString(), StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                // The stored group value is reduced to its plain name before it goes into the
                // picker.
                ppRestrictedFields.CommaSeparatedAccounts = GroupName(ColumnValue(row, "Group"));
                FillFields(Convert.ToString(ColumnValue(row, "RestrictedFields")));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> ids = GetCheckedIds();
                if (ids.Count > 0)
                {
                    // Deletes every checked entry; the grid is rebound even when none are checked.
                    FieldManager.DeleteFields(ids);
                }
                BindGrid();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Fills the field lists of the selected data source; the restricted ones ("~"-joined) go
        /// to the destination list.
        /// </summary>
        private void FillFields(string restrictedFields)
        {
            // Empty segments are dropped, so "Phone~~Mobile" gives Phone and Mobile, and null
            // gives no restricted fields.
            List<string> restricted = new List<string>((restrictedFields ?? string.Empty).Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries));
            lstbxDisplaySource.Items.Clear();
            lstbxDisplayDestination.Items.Clear();
            // The SharePoint list source reads its fields from the top-level user info list; the
            // user profile source needs no URL.
            FieldCollection fields = SelectedDataSource == UserDataSource.SharePointList
                ? FieldCollection.GetAllIndexedFields(SelectedDataSource, true, Utilities.TopLevelUserInfoListUrl)
                : FieldCollection.GetAllIndexedFields(SelectedDataSource, true);
            if (fields != null)
            {
                foreach (Field field in fields)
                {
                    ListItem item = new ListItem(field.DisplayName, field.Name);
                    (restricted.Contains(field.Name) ? lstbxDisplayDestination : lstbxDisplaySource).Items.Add(item);
                }
            }
            // The hidden field is reset to the requested names even when some do not match an
            // available field. Matching above uses List.Contains and so is case-sensitive.
            hdnSelectedColumns.Value = string.Join("~", restricted.ToArray());
        }

        private void BindGrid()
        {
            DataTable table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Group");
            table.Columns.Add("RestrictedFields");
            table.Columns.Add("DataSource");
            DataTable items = FieldManager.ReadFields(FieldListUrl);
            if (items != null)
            {
                foreach (DataRow row in items.Rows)
                {
                    // Rows are flattened for display: the group shows by name, and "Phone~Mobile"
                    // shows as "Phone, Mobile".
                    table.Rows.Add(ColumnValue(row, "ID"), GroupName(ColumnValue(row, "Group")),
                        Convert.ToString(ColumnValue(row, "RestrictedFields")).Replace("~", ", "), ColumnValue(row, "DataSource"));
                }
            }
            gvManageFields.DataSource = table.DefaultView;
            gvManageFields.DataBind();
        }

        private List<string> GetCheckedIds()
        {
            List<string> ids = new List<string>();
            foreach (GridViewRow row in gvManageFields.Rows)
            {
                CheckBox check = row.FindControl("chkColumn") as CheckBox;
                // Keeps only rows whose "chkColumn" checkbox is checked and which have a data key,
                // returning the key values as strings in grid order.
                if (check != null && check.Checked && gvManageFields.DataKeys[row.RowIndex] != null)
                {
                    ids.Add(Convert.ToString(gvManageFields.DataKeys[row.RowIndex].Value));
                }
            }
            return ids;
        }

        private static object ColumnValue(DataRow row, string column)
        {
            // A missing column yields null instead of the exception the DataRow indexer would
            // throw.
            return row.Table.Columns.Contains(column) ? row[column] : null;
        }

        /// <summary>A group field reads back as "id;#name"; the name is the part after "#".</summary>
        private static string GroupName(object value)
        {
            string text = Convert.ToString(value);
            int index = text.IndexOf(";#", StringComparison.Ordinal);
            // For example, "12;#Managers" gives "Managers". Text without ";#" is returned
            // unchanged, and a null value gives an empty string.
            return index < 0 ? text : text.Substring(index + 2);
        }

        private void ShowMessage(string message)
        {
            // Messages reuse the error label, which stays visible until it is changed on a later
            // request.
            lblExceptionHandlingText.Visible = true;
            lblExceptionHandlingText.Text = message;
        }

        private void HandleException(Exception ex)
        {
            // Shows a generic localized message and logs the full exception with this page's type.
            ShowMessage(Utilities.GetLocalizedString("Orgchart_UnknownError"));
            Utilities.LogException(ex, GetType());
        }
    }
}
