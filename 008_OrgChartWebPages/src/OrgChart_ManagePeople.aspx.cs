/*
 * Shows every employee from either the user profile source or the SharePoint user info list in a
 * sortable grid, where each person can be marked hidden, and saves those marks. On first load the
 * data source and the hidden-list name are taken from the chart kept in session and held in
 * ViewState, together with the sort state that drives both SortAndBind and the header arrow. Row
 * binding fills the name and reports-to cells and seeds each checkbox and its hidden field with
 * the stored hide flag. On submit the two are compared to find changes, which are written to the
 * hidden user list. The cached charts are then dropped, and the chart is rebuilt into session
 * before redirecting back.
 */
using System;
using Microsoft.SharePoint;
using OrgChart_DAL.Constants;
using System.Web;
using OrgChart_BOL;
using System.Data;
using System.Web.UI;
using OrgChart_DAL;
using Logger = OrgChart_BOL.Logger;
using OrgChart_DAL.Enumeration;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace OrgChart_WebPages
{
    public partial class OrgChart_ManagePeople : System.Web.UI.Page
    {
        #region Constants
        /// <summary>
        /// Cell positions in gvPeople rows; they must match the column order in the page markup,
        /// since cells are read and written by these indexes.
        /// </summary>
        private const int COLID_ACCOUNT_NAME = 0;
        private const int COLID_HIDE_USER = 1;
        private const int COLID_USER_NAME = 2;
        private const int COLID_TITLE = 3;
        private const int COLID_DEPARTMENT = 4;
        private const int COLID_REPORTS_TO = 5;

        /// <summary>
        /// Number of account names per group in the change strings built on submit; after each full
        /// group the separator switches from a comma to a pipe.
        /// </summary>
        private const int USER_NAME_BUNCH_COUNT = 200;
        #endregion
        
        #region Properties

        /// <summary>
        /// Web part id from the WpId query string, or empty when absent; the session name, the view
        /// list name and the hidden list names are all derived from it.
        /// </summary>
        public string WpId
        {
            get
            {
                if (!string.IsNullOrEmpty(Page.Request.QueryString["WpId"]))
                {
                    return Page.Request.QueryString["WpId"];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Kept in ViewState so the source chosen on first load survives postbacks; until it is
        /// set, the default source from GeneralConstants is returned.
        /// </summary>
        public UserDataSource ChartDataSource
        {
            get
            {
                if (ViewState["ChartDataSource"] != null)
                {
                    return (UserDataSource)ViewState["ChartDataSource"];
                }
                return GeneralConstants.DefaultDataSource;
            }
            set
            {
                ViewState["ChartDataSource"] = value;
            }
        }

        public string ChartSessionName
        {
            get
            {
                return Utils.Get1OrgChartSessionName(WpId);
            }
        }

        /// <summary>
        /// Name of the list holding hidden users, chosen on first load by GetHiddenUserListName and
        /// kept in ViewState for the submit handler and SortAndBind.
        /// </summary>
        public string HiddenUserListName
        {
            get
            {
                if (ViewState["HiddenUserListName"] != null)
                {
                    return ViewState["HiddenUserListName"].ToString();
                }
                return string.Empty;
            }
            set
            {
                ViewState["HiddenUserListName"] = value;
            }
        }

        /// <summary>
        /// ASC or DESC for the current grid sort; it is set on first load before any read, because
        /// the getter calls ToString on the ViewState entry.
        /// </summary>
        public string SortDirection
        {
            get
            {
                return ViewState["SortDirection"].ToString();
            }
            set
            {
                ViewState["SortDirection"] = value;
            }
        }

        /// <summary>
        /// One of SortName, SortTitle, SortDepartment or SortReportsTo; gvPeople_Sorting compares
        /// against it to toggle direction, and GetSortColumnIndex maps it to a header cell.
        /// </summary>
        public string SortExpression
        {
            get
            {
                return ViewState["SortExpression"].ToString();
            }
            set
            {
                ViewState["SortExpression"] = value;
            }
        }

        public string CurrentContextUrl
        {
            get { return SPContext.Current.Web.Url; }
        }

        public CacheConfiguration ObjCacheConfiguration
        {
            get
            {
                // A configuration is built from the query only when ICR, ICD and CTU are all
                // present; a value that is not a boolean, or not a CacheTimeUnit name, makes the
                // getter throw.
                if(!string.IsNullOrEmpty(this.Page.Request.QueryString["ICR"])
                    && !string.IsNullOrEmpty(this.Page.Request.QueryString["ICD"])
                    && !string.IsNullOrEmpty(this.Page.Request.QueryString["CTU"]))
                {
                    return new CacheConfiguration(Convert.ToBoolean(this.Page.Request.QueryString["ICR"].ToString()), Convert.ToBoolean(this.Page.Request.QueryString["ICD"].ToString()), (CacheTimeUnit)Enum.Parse(typeof(CacheTimeUnit), this.Page.Request.QueryString["CTU"]));
                }
                else
                {
                    // Any missing parameter falls back to the parameterless configuration.
                    return new CacheConfiguration();
                }  
            }
        }

        public string ViewListName
        {
            get
            {
                return Utils.Get1OrgChartViewListName(WpId);
            }
        }
        #endregion

        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // Resources are filled before any Localization.GetValue call, including the session
            // error message just below.
            Localization.FillResources();

            try
            {
                // Reading Page.Session throws when session state is not enabled for the page. The
                // chart lives in session, so the page stops here with a message and hides its
                // submit buttons.
                Page.Session.ToString();
            }
            catch (Exception exception)
            {
                ShowErrorMessage(Localization.GetValue(LocalizationKeys.CreateViewPage_SessionNotConfigured), false);
                Logger.Instance.LogComment(exception.ToString());
                return;
            }

            try
            {
                if (!Page.IsPostBack)
                {
                    // First load only: the data source is set before the hidden list name, which
                    // depends on it, and both are set before SortAndBind, which reads the hidden
                    // list.
                    ChartDataSource = GetChartDataSource();

                    HiddenUserListName = GetHiddenUserListName(ChartDataSource);

                    // This sort state matches the expression passed to SortAndBind, so the header
                    // arrow lands on the name column pointing up.
                    SortDirection = "ASC";
                    SortExpression = "SortName";
                    SortAndBind("FirstName ASC, LastName ASC");
                }

            }
            catch (Exception exception)
            {
                Logger.Instance.LogComment(exception.ToString());
                Response.Write(exception.ToString());
            }
        }

        /// <summary>
        /// Profile-based charts and SharePoint-list-based charts use differently named hidden user
        /// lists for the same web part id.
        /// </summary>
        private string GetHiddenUserListName(UserDataSource ChartDataSource)
        {
            if (ChartDataSource.Equals(UserDataSource.LDAPProfiles))
            {
                return Utils.Get1OrgChartHiddenUserListName(WpId);
            }
            else
            {
                return Utils.Get1OrgChartHiddenUserListNameForSPList(WpId);
            }
        }

        private UserDataSource GetChartDataSource()
        {
            // The chart is kept in session as serialized bytes. Its view's data source is used
            // when present; with no session name, no entry or a null deserialization, the default
            // source applies.
            if (!string.IsNullOrEmpty(ChartSessionName))
            {
                if (Session[ChartSessionName] != null)
                {
                    Chart objChart = (Chart)Serialization.DeSerialize((byte[])Session[ChartSessionName]);
                    if (objChart != null)
                    {
                        return objChart.ChartView.DataSource;
                    }
                }
            }

            return GeneralConstants.DefaultDataSource;
        }

        /// <summary>
        /// Changes are found by comparing each row's checkbox with the hidden field that row
        /// binding filled with the stored flag, so only rows the user toggled are sent.
        /// </summary>
        protected void btnTopSubmit_Click(object sender, System.EventArgs e)
        {
            #region Manage people in Hidden People list
            string strHideUsers = "";
            string strUnhideUsers = "";
            int hideUsercounter = 0;
            int unHideUsercounter = 0;
            Chart ObjChart = null;
            OrgChart_BOL.View objChartView = null;
            bool isNewSession = true;

            // A fresh chart is loaded for its UserProfilesTable, whose HideUser column is updated
            // in memory for each changed row.
            ObjChart = Chart.GetChart(true, HiddenUserListName, ChartDataSource, WpId, this.ObjCacheConfiguration, this.CurrentContextUrl);

            foreach (GridViewRow gvRow in gvPeople.Rows)
            {
                if (gvRow.RowType == DataControlRowType.DataRow)
                {
                    CheckBox chkHideUser = (CheckBox)gvRow.Cells[COLID_HIDE_USER].FindControl("chkHideUser");
                    HtmlInputHidden hdnHideUser = (HtmlInputHidden)gvRow.Cells[COLID_HIDE_USER].FindControl("hdnHideUser");
                    HtmlInputHidden hdnAccountName = (HtmlInputHidden)gvRow.Cells[COLID_HIDE_USER].FindControl("hdnAccountName");
                    DataView dvUserInfo = new DataView(ObjChart.UserProfilesTable);

                    if ((chkHideUser != null) && (hdnHideUser != null) && (hdnAccountName != null))
                    {
                        // The account name comes from the row's hidden field and is encoded by
                        // Utils.EncodeRowFilterValue before it goes inside the quoted filter
                        // literal.
                        dvUserInfo.RowFilter = "AccountName = '" + Utils.EncodeRowFilterValue(hdnAccountName.Value, false) + "'";

                        if ((dvUserInfo != null) && (dvUserInfo.Count > 0))
                        {
                            // Both sides are compared as lowercase text. For example, a checked
                            // box gives "true" and a stored "False" becomes "false", so the row
                            // counts as changed; unchanged rows add nothing.
                            if (!chkHideUser.Checked.ToString().ToLower().Equals(hdnHideUser.Value.ToLower()))
                            {
                                // The chart table's HideUser cell takes the new value as lowercase
                                // text.
                                dvUserInfo[0][RemoteMethodConstants.HideUserPropertyName] = chkHideUser.Checked.ToString().ToLower();

                                if (chkHideUser.Checked == true)
                                {
                                    // A new group starts every 200 names: the name appended when
                                    // the counter reaches 200, 400 and so on gets a pipe
                                    // separator, and all others get a comma. For example, 450
                                    // names make three groups.
                                    if ((hideUsercounter != 0) && (hideUsercounter % USER_NAME_BUNCH_COUNT == 0))
                                    {
                                        strUnhideUsers = Utils.AppendString(strUnhideUsers, "|", hdnAccountName.Value);
                                    }
                                    else
                                    {
                                        strUnhideUsers = Utils.AppendString(strUnhideUsers, ",", hdnAccountName.Value);
                                    }
                                    hideUsercounter = hideUsercounter + 1;
                                }
                                else
                                {
                                    // Rows whose box was cleared use the same grouping, with their
                                    // own counter.
                                    if ((unHideUsercounter != 0) && (unHideUsercounter % USER_NAME_BUNCH_COUNT == 0))
                                    {
                                        strHideUsers = Utils.AppendString(strHideUsers, "|", hdnAccountName.Value);
                                    }
                                    else
                                    {
                                        strHideUsers = Utils.AppendString(strHideUsers, ",", hdnAccountName.Value);
                                    }
                                    unHideUsercounter = unHideUsercounter + 1;
                                }

                            }
                        }
                    }
                }
            }

            // The edits are accepted on the chart table, and both change strings go to the hidden
            // user list only when that table has rows.
            if ((ObjChart.UserProfilesTable != null) && (ObjChart.UserProfilesTable.Rows.Count > 0))
            {
                ObjChart.UserProfilesTable.AcceptChanges();
                EmployeeNode.UpdateHiddenUsers(strUnhideUsers, strHideUsers, HiddenUserListName);
            }

            #endregion

            #region Set new cache configuration
            // The view to rebuild comes from the chart already in session. If there is none, or it
            // deserializes to null, the default view of the web part's view list is used.
            if (!string.IsNullOrEmpty(ChartSessionName))
            {
                if (Session[ChartSessionName] != null)
                {
                    ObjChart = (Chart)Serialization.DeSerialize((byte[])Session[ChartSessionName]);
                    if (ObjChart != null)
                    {
                        objChartView = ObjChart.ChartView;
                        isNewSession = false;
                    }
                }
            }

            if (isNewSession)
            {
                objChartView = OrgChart_BOL.View.GetDefaultView(ViewListName);
            }

            // When no view can be found, caches and session are left alone and the page does not
            // redirect.
            if (objChartView != null)
            {
                // Every view of the web part leaves out the hidden users, so the cached charts of
                // all its views are dropped, not only the current one.
                foreach (SPListItem viewItem in OrgChart_BOL.View.GetAllViews(ViewListName))
                {
                    ChartCacheVariables.RemoveItemFromCache(viewItem.ID, WpId);
                }
                // The current view's cache entry is removed too, and then the chart is built again
                // so it reflects the updated hidden users.
                ChartCacheVariables.RemoveItemFromCache(objChartView.ViewId, WpId);
                ObjChart = Chart.GetChart(objChartView, HiddenUserListName, WpId, ObjCacheConfiguration, CurrentContextUrl);

                // The rebuilt chart replaces the session copy in serialized form, which
                // GetChartDataSource and later requests deserialize.
                Session[ChartSessionName] = Serialization.Serialize(ObjChart);

                RedirectToCallingPage(Request.QueryString["Source"]);
            }
            #endregion
        }


        /// <summary>
        /// Follows the same rule as RedirectToCallingPage: only a non-empty Source accepted by
        /// Utils.IsLocalUrl is used, and otherwise the current web.
        /// </summary>
        protected void btnTopCancel_Click(object sender, System.EventArgs e)
        {
            if ((Request.QueryString["Source"] != null) && (Request.QueryString["Source"] != string.Empty) && Utils.IsLocalUrl(Request.QueryString["Source"], CurrentContextUrl))
            {
                Response.Redirect(Request.QueryString["Source"]);
            }
            else
            {
                Response.Redirect(CurrentContextUrl);
            }
        }

        protected void gvPeople_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // The grid's source is the sorted DataView set by SortAndBind, so this handler works
            // only during that DataBind; its table also serves for looking up managers.
            DataTable dtDataSource = (DataTable)((DataView)gvPeople.DataSource).Table;

            if (e.Row.RowType == DataControlRowType.Header)
            {
                // The account column is made visible while rows bind, so its cells carry the
                // account name read below; the footer branch, raised after the data rows, hides it
                // again.
                gvPeople.Columns[COLID_ACCOUNT_NAME].Visible = true;

                Image imgSortImage = new Image();
                if (SortDirection == "ASC")
                {
                    imgSortImage.ImageUrl = "/_layouts/Images/SORTUP.GIF";
                }
                else
                {
                    imgSortImage.ImageUrl = "/_layouts/Images/SORTDOWN.GIF";
                }

                // No arrow is added for an unknown sort key, for which GetSortColumnIndex returns
                // -1.
                int columnIndex = GetSortColumnIndex();

                if (columnIndex >= 0)
                {
                    e.Row.Cells[columnIndex].Controls.Add(new LiteralControl(" "));
                    e.Row.Cells[columnIndex].Controls.Add(imgSortImage);
                }
            }
            else if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataView dvUserInfo = new DataView(dtDataSource);

                // The row's data is found again by account name rather than by row index.
                dvUserInfo.RowFilter = "AccountName = '" + Utils.EncodeRowFilterValue(e.Row.Cells[COLID_ACCOUNT_NAME].Text, false) + "'";

                if ((dvUserInfo != null) && (dvUserInfo.Count > 0))
                {
                    CheckBox chkHideUser = (CheckBox)e.Row.Cells[COLID_HIDE_USER].FindControl("chkHideUser");
                    HtmlInputHidden hdnHideUser = (HtmlInputHidden)e.Row.Cells[COLID_HIDE_USER].FindControl("hdnHideUser");
                    HtmlInputHidden hdnAccountName = (HtmlInputHidden)e.Row.Cells[COLID_HIDE_USER].FindControl("hdnAccountName");

                    if ((chkHideUser != null) && (hdnHideUser != null) && (hdnAccountName != null))
                    {
                        // The hidden field starts as False and then takes the stored flag, giving
                        // the submit handler the original value to compare the checkbox against.
                        hdnHideUser.Value = false.ToString();
                        hdnAccountName.Value = e.Row.Cells[COLID_ACCOUNT_NAME].Text;

                        // Only a non-empty stored flag is parsed, and text that is not a boolean
                        // counts as false; for example, "yes" leaves the box unchecked.
                        if ((dvUserInfo[0][RemoteMethodConstants.HideUserPropertyName] != System.DBNull.Value) && (!string.IsNullOrEmpty(dvUserInfo[0][RemoteMethodConstants.HideUserPropertyName].ToString())))
                        {
                            bool bValue = false;
                            if (!bool.TryParse(dvUserInfo[0][RemoteMethodConstants.HideUserPropertyName].ToString(), out bValue))
                            {
                                bValue = false;
                            }

                            chkHideUser.Checked = bValue;
                            hdnHideUser.Value = bValue.ToString();
                        }
                    }

                    string strUserName = "";

                    // The display name is first plus last name when both are non-empty, else
                    // UserName, else AccountName. For example, a row with FirstName set but
                    // LastName empty shows its UserName.
                    if ((dvUserInfo[0]["FirstName"] == System.DBNull.Value) || (dvUserInfo[0]["LastName"] == System.DBNull.Value)
                        || ((string.IsNullOrEmpty(dvUserInfo[0]["FirstName"].ToString())) || (string.IsNullOrEmpty(dvUserInfo[0]["LastName"].ToString()))))
                    {
                        if ((dvUserInfo[0]["UserName"] == System.DBNull.Value) || (string.IsNullOrEmpty(dvUserInfo[0]["UserName"].ToString())))
                        {
                            strUserName = dvUserInfo[0]["AccountName"].ToString();
                        }
                        else
                        {
                            strUserName = dvUserInfo[0]["UserName"].ToString();
                        }
                    }
                    else
                    {
                        strUserName = dvUserInfo[0]["FirstName"].ToString() + " " + dvUserInfo[0]["LastName"].ToString();
                    }
                    e.Row.Cells[COLID_USER_NAME].Text = strUserName;

                    string strReportsTo = "";
                    // The Manager value is an account name; it is looked up in the same table so
                    // the cell shows that person's name by the same fallback rules.
                    if ((dvUserInfo[0]["Manager"] != System.DBNull.Value) || (!string.IsNullOrEmpty(dvUserInfo[0]["Manager"].ToString())))
                    {
                        DataView dvManager = new DataView(dtDataSource);
                        dvManager.RowFilter = "AccountName = '" + Utils.EncodeRowFilterValue(dvUserInfo[0]["Manager"].ToString(), false) + "'";

                        if ((dvManager != null) && (dvManager.Count > 0))
                        {
                            if ((dvManager[0]["FirstName"] == System.DBNull.Value) || (dvManager[0]["LastName"] == System.DBNull.Value)
                                || ((string.IsNullOrEmpty(dvManager[0]["FirstName"].ToString())) || (string.IsNullOrEmpty(dvManager[0]["LastName"].ToString()))))
                            {
                                if ((dvManager[0]["UserName"] == System.DBNull.Value) || (string.IsNullOrEmpty(dvManager[0]["UserName"].ToString())))
                                {
                                    strReportsTo = dvManager[0]["AccountName"].ToString();
                                }
                                else
                                {
                                    strReportsTo = dvManager[0]["UserName"].ToString();
                                }
                            }
                            else
                            {
                                strReportsTo = dvManager[0]["FirstName"].ToString() + " " + dvManager[0]["LastName"].ToString();
                            }
                        }
                        else
                        {
                            // A manager missing from the table is shown as the raw Manager value.
                            strReportsTo = dvUserInfo[0]["Manager"].ToString();
                        }
                    }
                    e.Row.Cells[COLID_REPORTS_TO].Text = strReportsTo;
                }

            }
            else if (e.Row.RowType == DataControlRowType.Footer)
            {
                // Raised after every data row has read the account cell, so the column can be
                // hidden again here.
                gvPeople.Columns[COLID_ACCOUNT_NAME].Visible = false;
            }
        }


        /// <summary>
        /// Clicking the active sort key flips its direction, and clicking another key switches to
        /// that key ascending. For example, SortTitle while sorting by SortTitle ASC binds "Title
        /// DESC" and stores DESC.
        /// </summary>
        protected void gvPeople_Sorting(object sender, GridViewSortEventArgs e)
        {
            string strSortExpression = "";

            switch (e.SortExpression)
            {
                // The name column sorts by first name and then last name, both in the same
                // direction.
                case "SortName":

                    if (SortExpression == "SortName")
                    {
                        if (SortDirection == "ASC")
                        {
                            strSortExpression = "FirstName DESC, LastName DESC";
                            SortDirection = "DESC";
                        }
                        else
                        {
                            strSortExpression = "FirstName ASC, LastName ASC";
                            SortDirection = "ASC";
                        }
                    }
                    else
                    {
                        strSortExpression = "FirstName ASC, LastName ASC";
                        SortDirection = "ASC";
                        SortExpression = "SortName";
                    }
                    break;

                case "SortTitle":

                    if (SortExpression == "SortTitle")
                    {
                        if (SortDirection == "ASC")
                        {
                            strSortExpression = "Title DESC";
                            SortDirection = "DESC";
                        }
                        else
                        {
                            strSortExpression = "Title ASC";
                            SortDirection = "ASC";
                        }
                    }
                    else
                    {
                        strSortExpression = "Title ASC";
                        SortDirection = "ASC";
                        SortExpression = "SortTitle";
                    }
                    break;

                case "SortDepartment":

                    if (SortExpression == "SortDepartment")
                    {
                        if (SortDirection == "ASC")
                        {
                            strSortExpression = "Department DESC";
                            SortDirection = "DESC";
                        }
                        else
                        {
                            strSortExpression = "Department ASC";
                            SortDirection = "ASC";
                        }
                    }
                    else
                    {
                        strSortExpression = "Department ASC";
                        SortDirection = "ASC";
                        SortExpression = "SortDepartment";
                    }
                    break;

                // Reports To sorts on the raw Manager account value, not on the manager display
                // name shown in the cell.
                case "SortReportsTo":

                    if (SortExpression == "SortReportsTo")
                    {
                        if (SortDirection == "ASC")
                        {
                            strSortExpression = "Manager DESC";
                            SortDirection = "DESC";
                        }
                        else
                        {
                            strSortExpression = "Manager ASC";
                            SortDirection = "ASC";
                        }
                    }
                    else
                    {
                        strSortExpression = "Manager ASC";
                        SortDirection = "ASC";
                        SortExpression = "SortReportsTo";
                    }
                    break;
            }

            // A key not listed above leaves the expression empty, so SortAndBind returns without
            // rebinding and the sort state is unchanged.
            SortAndBind(strSortExpression);
        }

        #endregion

        #region Private Methods
        private void RedirectToCallingPage(string strSource)
        {
            // Only a non-empty Source that Utils.IsLocalUrl accepts against the current web URL is
            // followed; anything else returns to the current web.
            if (string.IsNullOrEmpty(strSource) || !Utils.IsLocalUrl(strSource, CurrentContextUrl))
            {
                Response.Redirect(CurrentContextUrl);
            }
            else
            {
                Response.Redirect(strSource);
            }
        }

        private DataTable GetPeopleGridData()
        {
            DataTable dtPeopleGridData = null;
            // Both sources have their job title column renamed to Title, so the Title sort and the
            // grid's title column work whichever source is used.
            if (ChartDataSource.Equals(UserDataSource.LDAPProfiles))
            {
                dtPeopleGridData = OrgChartUserProfiles.GetAllEmployeesForManagePeople(CurrentContextUrl);

                if (dtPeopleGridData.Columns.Contains("JobTitle"))
                {
                    dtPeopleGridData.Columns["JobTitle"].ColumnName = "Title";
                }
            }
            else
            {
                dtPeopleGridData = OrgChartUserInfoList.GetAllEmployeesForManagePeople(GeneralConstants.ChartUserInfoListName);

                if (dtPeopleGridData.Columns.Contains(RemoteMethodConstants.SPListTitleColumnPropertyName))
                {
                    dtPeopleGridData.Columns[RemoteMethodConstants.SPListTitleColumnPropertyName].ColumnName = "Title";
                }
            }

            return dtPeopleGridData;
        }
        private void SortAndBind(string strSortExpression)
        {

            // An empty expression leaves the grid as it is.
            if (string.IsNullOrEmpty(strSortExpression))
            {
                return;
            }


            DataTable dtDataSource = GetPeopleGridData();
            // The HideUser column of the fresh table is filled from the hidden user list on every
            // bind, so the checkboxes show saved state rather than the previous grid.
            string strHiddenUsers = EmployeeNode.GetHiddenUsers(HiddenUserListName);
            Utils.UpdateHiddenUserColumn(ref dtDataSource, strHiddenUsers);



            // A null or empty table shows the no-users message and hides the submit buttons
            // instead of binding.
            if ((dtDataSource != null) && (dtDataSource.Rows.Count > 0))
            {
                gvPeople.DataSource = new DataView(dtDataSource) { Sort = strSortExpression };
                gvPeople.DataBind();
            }
            else
            {
                ShowErrorMessage(Localization.GetValue(LocalizationKeys.ManagePeople_NoUserMessage), false);
            }

        }

        /// <summary>
        /// Maps the sort key to the header cell that gets the arrow, and returns -1 for anything
        /// else.
        /// </summary>
        private int GetSortColumnIndex()
        {
            switch (SortExpression)
            {
                case "SortName":
                    return COLID_USER_NAME;

                case "SortTitle":
                    return COLID_TITLE;

                case "SortDepartment":
                    return COLID_DEPARTMENT;

                case "SortReportsTo":
                    return COLID_REPORTS_TO;

                default:
                    return -1;
            }
        }

        private void ShowErrorMessage(string StrMessage,bool IsShowButton)
        {
            // Each call adds another row to MessageTable, so repeated messages stack; passing
            // false hides both submit buttons, while the cancel buttons stay.
            MessageTable.Visible = true;

            //Create the row dynamically.
            TableRow row = new TableRow();
            //Create column of the row
            TableCell col = new TableCell();
            col.HorizontalAlign = HorizontalAlign.Center;
            col.Text = StrMessage;
            row.Controls.Add(col);
            MessageTable.Controls.Add(row);

            if (!IsShowButton)
            {
                btnBottomSubmit.Visible = false;
                btnTopSubmit.Visible = false;
            }
        }
        #endregion
    }
}
