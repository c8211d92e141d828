/*
 * Runs the page that creates, edits or deletes a chart view stored in the web part's view list. On
 * first load it checks WpId and, given EditViewId, loads that view. It then fills the field,
 * department and person lists for the data source before copying the view into the form, because
 * FillForm selects items those lists must already hold. Save validates the input, keeps the
 * original creator, rejects duplicate names, writes the view, drops its cached chart and stores a
 * freshly built chart in session. Save, Delete and Cancel all leave through RedirectToCallingPage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using View = OrgChart_BOL.View;
using Logger = OrgChart_BOL.Logger;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Layouts page OrgChart_CreateView.aspx: creates a view of the web part's view list, or, with
    /// EditViewId, modifies or deletes that view. The query string carries Source, WpId, ICR, ICD
    /// and CTU as the web part's menus write them.
    /// </summary>
    public class OrgChart_CreateView : OrgChartLayoutsPage
    {
        protected Label lblError;
        protected TextBox txtViewName;
        protected CheckBox chkDefaultView;
        protected RadioButtonList rblDataSource;
        protected RadioButtonList rblChartType;
        protected DropDownList ddlDepartment;
        protected DropDownList ddlEmployee;
        protected TextBox txtTreeDepth;
        protected RadioButtonList rblAudience;
        protected CheckBox chkOnlinePresence;
        protected CheckBox chkShowMySiteImage;
        protected CheckBox chkShowMySiteLink;
        protected TextBox txtImageWidth;
        protected RadioButtonList rblImageAlignment;
        protected CheckBox chkPCWidthFixed;
        protected TextBox txtPCWidth;
        protected DropDownList ddlPCWidthUnit;
        protected CheckBoxList cblFields;
        protected Button btnSave;
        protected Button btnDelete;
        protected Button btnCancel;


        /// <summary>
        /// An empty value means create mode. A non-numeric value makes Convert.ToInt32 throw later;
        /// the handler's catch block then shows the exception message.
        /// </summary>
        public string EditViewId
        {
            get { return string.IsNullOrEmpty(Request.QueryString["EditViewId"]) ? string.Empty : Request.QueryString["EditViewId"]; }
        }

        /// <summary>
        /// Derived from the web part id, so the list name follows WpId.
        /// </summary>
        public string ViewListName
        {
            get { return Utils.Get1OrgChartViewListName(WpId); }
        }

        /// <summary>
        /// Built from ICR, ICD and CTU only when all three are present; otherwise the default
        /// configuration is used. Convert.ToBoolean accepts True or False in any case and throws on
        /// anything else, and Enum.Parse throws on a name that CacheTimeUnit lacks. Each read
        /// builds a new object.
        /// </summary>
        public CacheConfiguration ObjCacheConfiguration
        {
            get
            {
                if (!string.IsNullOrEmpty(Request.QueryString["ICR"]) && !string.IsNullOrEmpty(Request.QueryString["ICD"]) && !string.IsNullOrEmpty(Request.QueryString["CTU"]))
                {
                    return new CacheConfiguration(Convert.ToBoolean(Request.QueryString["ICR"]), Convert.ToBoolean(Request.QueryString["ICD"]), (CacheTimeUnit)Enum.Parse(typeof(CacheTimeUnit), Request.QueryString["CTU"]));
                }
                return new CacheConfiguration();
            }
        }

        /// <summary>
        /// The error label is cleared on every request, so a message shows only on the request that
        /// set it. Postbacks return early so the form keeps the user's entries instead of being
        /// reset from the stored view.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Localization.FillResources();
            lblError.Text = string.Empty;
            if (IsPostBack)
            {
                return;
            }
            try
            {
                // Without WpId nothing is loaded and Save is disabled, so the page can only be
                // cancelled.
                if (WpId == string.Empty)
                {
                    ShowError("The web part id (WpId) is missing.");
                    btnSave.Enabled = false;
                    return;
                }
                btnDelete.Visible = EditViewId != string.Empty;
                View view = null;
                if (EditViewId != string.Empty)
                {
                    view = new View(Convert.ToInt32(EditViewId), ViewListName);
                    // A ViewId of -1 marks an id the View constructor did not find. The form stays
                    // empty, with Save disabled and Delete hidden.
                    if (view.ViewId == -1)
                    {
                        ShowError("The view does not exist any more.");
                        btnSave.Enabled = false;
                        btnDelete.Visible = false;
                        return;
                    }
                }
                // A new view starts from the default data source. The radio list maps UserProfile
                // to "UserProfile" and every other source to "List".
                UserDataSource dataSource = view != null ? view.DataSource : GeneralConstants.DefaultDataSource;
                rblDataSource.SelectedValue = dataSource == UserDataSource.UserProfile ? "UserProfile" : "List";
                // The lists are filled before FillForm so that SelectValue and the field check
                // boxes can find the stored values.
                FillDataSourceLists(dataSource);
                if (view != null)
                {
                    FillForm(view);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The field list, departments and people depend on the data source.
        /// </summary>
        protected void rblDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Switching sources refills the field, department and person lists, which drops
                // any choices made in them; the stored view is not reapplied.
                FillDataSourceLists(SelectedDataSource);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                ShowError(ex.Message);
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A stored name holds the replacing text for the character a list cannot keep.
                string viewName = txtViewName.Text.Trim().Replace(RemoteMethodConstants.InvaildChar, RemoteMethodConstants.ReplacingChar);
                // Trimming comes before this test, so a name of only spaces is rejected. Names are
                // compared in their stored form, with the replacement character.
                if (viewName == string.Empty)
                {
                    ShowError("Enter a view name.");
                    return;
                }
                OrgChartType chartType = (OrgChartType)Enum.Parse(typeof(OrgChartType), rblChartType.SelectedValue);
                string chartTypeValue = chartType == OrgChartType.Department ? ddlDepartment.SelectedValue
                    : (chartType == OrgChartType.Employee ? ddlEmployee.SelectedValue : string.Empty);
                // Only the list that matches the chart type supplies a value. ManagerHierarchy
                // stores an empty string and is the only type allowed without one.
                if (chartType != OrgChartType.ManagerHierarchy && string.IsNullOrEmpty(chartTypeValue))
                {
                    ShowError(chartType == OrgChartType.Department ? "Choose a department." : "Choose a person.");
                    return;
                }
                int treeDepth, imageWidth, pcWidth;
                // All three numbers must parse and be above 0. Checking stops at the first
                // failure; for example, a depth of "0" fails before either width is read.
                if (!int.TryParse(txtTreeDepth.Text, out treeDepth) || treeDepth <= 0
                    || !int.TryParse(txtImageWidth.Text, out imageWidth) || imageWidth <= 0
                    || !int.TryParse(txtPCWidth.Text, out pcWidth) || pcWidth <= 0)
                {
                    ShowError("Tree depth, picture width and people card width must be whole numbers above 0.");
                    return;
                }

                // A new view belongs to the Windows identity the request runs as. An edited view
                // keeps its stored creator when it has one, and both the duplicate check and
                // CreateView get that creator.
                string creator = WindowsIdentity.GetCurrent().Name;
                View oldView = null;
                if (EditViewId != string.Empty)
                {
                    oldView = new View(Convert.ToInt32(EditViewId), ViewListName);
                    if (oldView.ViewId != -1 && !string.IsNullOrEmpty(oldView.ViewCreator))
                    {
                        creator = oldView.ViewCreator;
                    }
                }
                // The old name is compared in stored form, so keeping a view's name while editing
                // skips the duplicate check instead of finding the view itself.
                bool nameChanged = oldView == null || oldView.ViewName.Replace(RemoteMethodConstants.InvaildChar, RemoteMethodConstants.ReplacingChar) != viewName;
                if (nameChanged && View.CheckForDuplicateViewName(viewName, creator, ViewListName))
                {
                    ShowError("A view with this name already exists.");
                    return;
                }

                // Checked field names are joined with ~ below; for example, checking A, B and C
                // stores "A~B~C", and checking none stores an empty string.
                List<string> fields = new List<string>();
                foreach (ListItem item in cblFields.Items)
                {
                    if (item.Selected)
                    {
                        fields.Add(item.Value);
                    }
                }

                // An empty EditViewId creates a view; otherwise that id is updated. The returned
                // ViewId keys the cache removal that follows.
                View view = View.CreateView(EditViewId, viewName, chkDefaultView.Checked, chartType, chartTypeValue, treeDepth,
                    chkOnlinePresence.Checked, chkShowMySiteImage.Checked,
                    (AudienceType)Enum.Parse(typeof(AudienceType), rblAudience.SelectedValue),
                    (PictureAllignment)Enum.Parse(typeof(PictureAllignment), rblImageAlignment.SelectedValue),
                    string.Join("~", fields.ToArray()), creator, ViewListName, chkPCWidthFixed.Checked, pcWidth,
                    ddlPCWidthUnit.SelectedValue, imageWidth, SelectedDataSource, chkShowMySiteLink.Checked);

                // The web part shows the session's chart: it gets the saved view's chart.
                ChartCacheVariables.RemoveItemFromCache(view.ViewId, WpId);
                // The view is already saved at this point, so a failure to build the chart only
                // clears the session entry and the redirect still happens.
                try
                {
                    Chart chart = Chart.GetChart(view, GeneralConstants.Get1OrgChartHiddenUserListName(WpId, view.DataSource), WpId, ObjCacheConfiguration, SPContext.Current.Web.Url);
                    Session[Utils.Get1OrgChartSessionName(WpId)] = Serialization.Serialize(chart);
                }
                catch (Exception ex)
                {
                    // The part builds the chart itself and shows why it cannot.
                    Logger.Instance.LogComment(ex.ToString());
                    Session.Remove(Utils.Get1OrgChartSessionName(WpId));
                }
                RedirectToCallingPage();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                ShowError(ex.Message);
            }
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (EditViewId != string.Empty)
                {
                    // The view is removed first, then its cached chart, then this web part's
                    // session chart.
                    View.DeleteView(EditViewId, ViewListName);
                    ChartCacheVariables.RemoveItemFromCache(Convert.ToInt32(EditViewId), WpId);
                    // The part falls back to the default view.
                    Session.Remove(Utils.Get1OrgChartSessionName(WpId));
                }
                RedirectToCallingPage();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Saves nothing and returns to Source when it is a local URL, otherwise to the current
        /// web.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            RedirectToCallingPage();
        }

        private UserDataSource SelectedDataSource
        {
            // Any value other than "UserProfile", including no selection, counts as the list
            // source.
            get { return rblDataSource.SelectedValue == "UserProfile" ? UserDataSource.UserProfile : UserDataSource.List; }
        }

        /// <summary>
        /// The profile fields to show, and the departments and people a view can start from.
        /// </summary>
        private void FillDataSourceLists(UserDataSource dataSource)
        {
            // All three lists are cleared before refilling, so switching sources never mixes
            // entries from two sources.
            cblFields.Items.Clear();
            FieldCollection indexedFields = FieldCollection.GetAllIndexedFields(dataSource);
            if (indexedFields != null)
            {
                foreach (Field field in indexedFields)
                {
                    cblFields.Items.Add(new ListItem(field.DisplayName, field.Name));
                }
            }

            ddlDepartment.Items.Clear();
            ddlEmployee.Items.Clear();
            // Loads the chart of all users from the source's hidden user list; its distinct
            // departments and its rows feed the two drop-downs.
            Chart allUsers = Chart.GetChart(false, GeneralConstants.Get1OrgChartHiddenUserListName(WpId, dataSource), dataSource, WpId, ObjCacheConfiguration, SPContext.Current.Web.Url);
            DataTable departments = allUsers.GetDistinctDepartments();
            if (departments != null)
            {
                foreach (DataRow row in departments.Rows)
                {
                    // The department text serves as both label and value.
                    ddlDepartment.Items.Add(row[0].ToString());
                }
            }
            if (allUsers.UserProfilesTable != null)
            {
                foreach (DataRow row in allUsers.UserProfilesTable.Rows)
                {
                    string account = row[ProfilePropertiesConstants.AccountName].ToString();
                    // Without a PreferredName column, the name falls back to the account, so the
                    // label repeats it, as in "x (x)". An empty preferred name gives just the
                    // account. The value is always the account, which is what an Employee view
                    // stores.
                    string name = allUsers.UserProfilesTable.Columns.Contains(ProfilePropertiesConstants.PreferredName) ? row[ProfilePropertiesConstants.PreferredName].ToString() : account;
                    ddlEmployee.Items.Add(new ListItem(string.IsNullOrEmpty(name) ? account : name + " (" + account + ")", account));
                }
            }
        }

        private void FillForm(View view)
        {
            txtViewName.Text = view.ViewName;
            chkDefaultView.Checked = view.DefaultView;
            rblChartType.SelectedValue = view.OrgChartType == OrgChartType.Department ? "Department"
                : (view.OrgChartType == OrgChartType.Employee ? "Employee" : "ManagerHierarchy");
            // Any type other than Department, ManagerHierarchy included, looks up the person list.
            // When no item has that value, the selection is left as it is.
            SelectValue(view.OrgChartType == OrgChartType.Department ? ddlDepartment : ddlEmployee, view.OrgChartTypeValue);
            txtTreeDepth.Text = view.TreeDepth.ToString();
            // Any audience other than MeOnly shows as All.
            rblAudience.SelectedValue = view.AudienceType == AudienceType.MeOnly ? "MeOnly" : "All";
            chkOnlinePresence.Checked = view.OnlinePresence;
            chkShowMySiteImage.Checked = view.ShowMySiteImage;
            chkShowMySiteLink.Checked = view.ShowMySiteLink;
            txtImageWidth.Text = view.PCImageWidth.ToString();
            // Any alignment other than Right shows as Left.
            rblImageAlignment.SelectedValue = view.ImageAllignment == PictureAllignment.Right ? "Right" : "Left";
            chkPCWidthFixed.Checked = view.IsPCWidthFixed;
            txtPCWidth.Text = view.PeopleCardWidth.ToString();
            foreach (ListItem unit in ddlPCWidthUnit.Items)
            {
                // Each unit item is selected when its value parses to the stored unit. Enum.Parse
                // throws if an item's value is not a WidthUnits name.
                unit.Selected = (WidthUnits)Enum.Parse(typeof(WidthUnits), unit.Value) == view.PeopleCardWidthUnit;
            }
            if (view.UserProfileItems != null)
            {
                foreach (ListItem item in cblFields.Items)
                {
                    // A stored field that is not among the current source's check boxes stays
                    // unchecked, so it is dropped on the next save.
                    item.Selected = view.UserProfileItems.Contains(item.Value);
                }
            }
        }

        private static void SelectValue(DropDownList list, string value)
        {
            // A null value is looked up as empty. Clearing the selection first leaves a single
            // selected item, as a DropDownList requires.
            ListItem item = list.Items.FindByValue(value ?? string.Empty);
            if (item != null)
            {
                list.ClearSelection();
                item.Selected = true;
            }
        }

        private void ShowError(string message)
        {
            // Encoded because the message can be exception text shown in the label.
            lblError.Text = Server.HtmlEncode(message);
        }
    }
}
