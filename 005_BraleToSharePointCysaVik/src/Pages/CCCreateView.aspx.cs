/*
 * Serves the SharePoint page that creates, edits and deletes org-chart view definitions kept in a
 * per-web-part view list, built from either a user-profile or a SharePoint-list data source.
 * Page_Load checks add permission, makes sure the supporting lists exist and sets up the
 * data-source controls. On first load it fills the form from the view named by the viewid query
 * value or seeds defaults; on postbacks it reloads that view into _ViewItem so the event handlers
 * can read it. Display columns move between two list boxes in the browser, and '~'-joined hidden
 * fields let each postback replay those moves on the server. Submitting checks the name,
 * validates, passes every control's value to ChartView.CreateView and redirects back with the
 * saved id.
 */
namespace BraleTo.SharePoint.CysaVik.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using BraleTo.SharePoint.CysaVik.Common;
    using BraleTo.SharePoint.CysaVik.Controls;
    using BraleTo.SharePoint.CysaVik.Data;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System.Security.Principal;
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// Code-behind for the view editor. The protected control fields below are bound by ASP.NET to
    /// the server controls with the same ID in the page markup. Between requests the page keeps
    /// only what those controls, ViewState and the hidden fields carry.
    /// </summary>
    public class CCCreateView : Page
    {
        /// <summary>
        /// The view being edited, rebuilt on every request in Page_Load from the viewid query
        /// value. It stays null when a new view is being created, and SetVisibilityDeleteButton,
        /// AddItemToCreateViewList, SetAttributes and the column fillers all branch on that null.
        /// </summary>
        private ChartView _ViewItem;

        protected EncodedLiteral title;
        protected CssLink CreateView_OwsCssLink;
        protected Literal literal55;
        protected Label lblExceptionHandlingText;
        protected Literal literal2;
        protected Button btnTopDelete;
        protected Button btnTopSubmit;
        protected Button btnTopCancel;
        protected Literal literal3;
        protected Literal literal4;
        protected Literal literal5;
        protected TextBox txtViewName;
        protected TextBox txtUserInfoListUrl;
        protected TextBox ListTextBox;
        protected CheckBox chbDefaultView;
        protected Literal literal6;
        protected Literal literal7;
        protected Literal literal8;
        protected Literal literal9;
        /// <summary>
        /// Data-source choice. The code treats item 0 as the user-profile source and item 1 as a
        /// SharePoint list, and also casts the selected index straight to UserDataSource.
        /// </summary>
        protected RadioButtonList rBListProfileDataBase;
        protected RadioButtonList rblApplicationLink;
        protected HtmlAnchor hLinkToUserProfile;
        protected Literal literal10;
        protected Literal literal11;
        protected Literal literal12;
        protected Literal literal13;
        protected RadioButton rbOrganisation;
        protected Literal literal14;
        protected RadioButton rbDepartment;
        protected Literal literal15;
        protected RadioButton rbPerson;
        protected Literal literal16;
        protected TextBox txtPeopleEditor;
        protected PeopleEditor peopleEditorAdmins;
        protected Literal literal17;
        protected Literal literal18;
        protected Literal literal19;
        protected DropDownList ddlLevel;
        protected DropDownList ddlTargetGroup;
        protected Literal literal20;
        protected Literal literal54;
        protected Literal literal21;
        protected RadioButton rbPeopleCardYes;
        protected Literal literal53;
        protected TextBox tbxPeopleCardWidth;
        protected DropDownList ddlPeopleCardWidthUnit;
        protected RadioButton rbPeopleCardNo;
        protected Literal literal52;
        protected Literal literal22;
        protected Literal literal23;
        protected Literal literal24;
        protected Literal literal25;
        protected CheckBox chbOnlinePrsnChart;
        protected CheckBox chbOnlinePrsnTree;
        protected CheckBox chbOnlinePrsnList;
        protected Literal literal26;
        protected Literal literal27;
        protected Literal literal28;
        protected Literal literal29;
        protected Literal literal30;
        protected CheckBox chbImage;
        protected TextBox txtImageWidth;
        protected Literal literal31;
        protected DropDownList ddlImageAllignment;
        protected Literal literal32;
        protected Literal literal33;
        protected Literal literal34;
        protected RadioButton rbPersonalView;
        protected Literal literal35;
        protected Literal literal36;
        protected RadioButton rbPublicView;
        protected Literal literal37;
        protected Literal literal38;
        protected Literal literal1;
        protected Literal literal41;
        protected Label labelSelectSource;
        protected Label labelSelectDestination;
        protected ListBox listBoxDisplaySource;
        protected Button btnAddDisplayColumn;
        protected Button btnRemoveDisplayColumn;
        protected ListBox listBoxDisplayDestination;
        /// <summary>
        /// The chosen column values, lowercased and '~'-joined in display order.
        /// FillDisplayColumnDestinationDdl fills it, the client-side list scripts receive its ID,
        /// and on postback it is read back and saved as the view's properties.
        /// </summary>
        protected HtmlInputHidden hdnSelectedColumns;
        /// <summary>
        /// On postback this is read as the '~'-joined values to move back from the destination list
        /// to the source list.
        /// </summary>
        protected HtmlInputHidden hdnDisplayColumns;
        protected Button btnUp;
        protected Button btnDown;
        protected Literal literal39;
        protected Literal literal40;
        protected CheckBox chbShowMySiteLink;
        protected Button btnBottomDelete;
        protected Button btnBottomSubmit;
        protected Button btnBottomCancel;
        protected CheckBox chkShowTreeView;
        protected CheckBox chkShowDiagramView;
        protected CustomEntityEditor entityPickerDept;
        protected PeopleEditor peopleEditorTreeRootNode;
        protected TextBox txtPeopleRootNode;
        protected HtmlTable tblOrgHierarchy;
        protected RadioButton rbPeopleExplorerYes;
        protected RadioButton rbPeopleExplorerRootNode;
        protected RadioButton rbPeopleExplorerNo;
        protected HtmlInputHidden hdnDataSourceState;
        protected HtmlInputHidden hdnOrgHierarchyState;
        protected HtmlInputHidden hdnPropertiesState;
        protected HtmlInputHidden hdnChartLayoutState;
        protected HtmlInputHidden hdnProfilePictureState;
        protected HtmlInputHidden hdnPeopleCardState;
        protected HtmlInputHidden hdnOnlinePresenceState;
        protected HtmlInputHidden hdnNameLinkState;
        protected HtmlInputHidden hdnPeopleExplorerState;
        protected HtmlInputImage btnListPicker;
        protected HtmlGenericControl button;

        /// <summary>
        /// Name of the list holding this web part's views, derived from WpId. With no WpId in the
        /// query string, a null id is passed to Utilities.Get1OrgChartViewListName.
        /// </summary>
        private string ViewListName
        {
            get { return Utilities.Get1OrgChartViewListName(WpId); }
        }
        /// <summary>
        /// Returns the WpId query value, or null when the value is missing or empty, so an empty
        /// parameter and an absent one look the same to callers.
        /// </summary>
        public string WpId
        {
            get
            {
                string Id = null;

                if (!string.IsNullOrEmpty(this.Page.Request.QueryString["WpId"]))
                {
                    Id = this.Page.Request.QueryString["WpId"];
                }

                return Id;
            }
        }
        /// <summary>
        /// Absolute URL of the web the request runs in. It serves as the fallback redirect target
        /// and as the context URL for profile lookups.
        /// </summary>
        public string CurrentContextUrl
        {
            get { return SPContext.Current.Web.Url; }
        }

        public string SourceUrl
        {
            get
            {
                if (Request.QueryString["Source"] != null && IsLocalUrl(Request.QueryString["Source"]))
                    return Request.QueryString["Source"];
                else
                    return CurrentContextUrl;
            }
        }

        /// <summary>
        /// Accepts a URL only if it is non-empty, resolves against the request URL, uses http or
        /// https, and points at either the request host or the site collection's host, compared
        /// without case. Relative values resolve to the request host and pass. A value such as
        /// mailto:x resolves with a non-http scheme and is rejected.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            // Uri.TryCreate with a base URI combines the two, so a value starting with '/' takes
            // its scheme and host from the current request.
            Uri baseUri = Request.Url;
            Uri target;
            if (!Uri.TryCreate(baseUri, url, out target))
            {
                return false;
            }
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
            if (string.Equals(target.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // A target whose host differs from the request host is still accepted when it matches
            // the host of the site collection URL.
            Uri siteUri;
            return Uri.TryCreate(SPContext.Current.Site.Url, UriKind.Absolute, out siteUri)
                && string.Equals(target.Host, siteUri.Host, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Runs on every request before any click or change handler, so the data-source controls,
        /// _ViewItem and the client-side attributes it sets are in place when those handlers run.
        /// Without add-item permission it throws UnauthorizedAccessException instead of building
        /// the page. Other failures inside are caught and shown through HandleException.
        /// </summary>
        [SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            if (UserPermissionVerifier.CheckAddListItemPermission())
            {
                try
                {
                    // If probing for the profile service fails, the page does not stop. The catch
                    // falls back to the list source and shows the generic error label, then
                    // loading continues.
                    try
                    {
                        // Without the profile service, the profile option (item 0) is disabled and
                        // the list option selected. The URL box is made editable and the picker
                        // button hidden.
                        if (!Utilities.IsMossInstalled)
                        {
                            this.rBListProfileDataBase.Items[0].Enabled = false;
                            this.rBListProfileDataBase.SelectedIndex = 1;
                            this.txtUserInfoListUrl.Enabled = true;
                            this.btnListPicker.Visible = false;
                            this.txtUserInfoListUrl.ReadOnly = false;
                        }
                        else
                        {
                            // With the profile service available, the list picker button is shown
                            // and its dialog script registered through ConfigureListPicker.
                            this.txtUserInfoListUrl.Attributes.Add("readOnly", "false");
                            this.btnListPicker.Visible = true;
                            this.ConfigureListPicker();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.rBListProfileDataBase.Items[0].Enabled = false;
                        this.rBListProfileDataBase.SelectedIndex = 1;

                        this.HandleException(ex);
                        this.lblExceptionHandlingText.Visible = true;
                        this.lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
                    }

                    // The four supporting lists are ensured on every request, before anything
                    // reads them. The view list is named per web part by ViewListName; the others
                    // live in the root web. The migration delegates are only handed to EnsureList,
                    // which decides whether they run.
                    Utilities.EnsureList(Constants.ChartUserInfoListName, Constants.ChartUserInfoListName, SPContext.Current.Site.RootWeb);
                    Utilities.EnsureList(this.ViewListName, "CysaVikViewList", delegate()
                    {
                        //Migrate old views
                        ChartView.AddDirectPersonViews(this.ViewListName);
                    });
                    Utilities.EnsureList("CysaVik Colour Codes", "CysaVikColourCodes", SPContext.Current.Site.RootWeb);
                    Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb, delegate()
                        {
                            //Migrate old data
                            PeopleManager.MigrateOldData(Constants.ManagePeopleListName_V_4_2, Constants.ManagePeopleListName, SPContext.Current.Site.RootWeb);
                        });

                    // The picker button's onClick script is rebuilt on each request from the
                    // current web's URLs.
                    CreateListPicker();
                    // The department entity picker is pointed at the same source as the chart.
                    // Index 0 disables the list picker. Index 1 gives the picker the typed list
                    // URL; when the box is empty it fills the box with the top-level user
                    // information list URL instead, leaving the picker's own URL unset on that
                    // request.
                    if (this.rBListProfileDataBase.SelectedIndex == 0)
                    {
                        this.entityPickerDept.DataSource = UserDataSource.UserProfile;
                        this.btnListPicker.Disabled = true;
                    }
                    else
                    {
                        this.entityPickerDept.DataSource = UserDataSource.SharePointList;
                        this.btnListPicker.Disabled = false;
                        if (!string.IsNullOrEmpty(txtUserInfoListUrl.Text))
                        {
                            this.entityPickerDept.UserInfoListUrl = txtUserInfoListUrl.Text;
                        }
                        else
                        {
                            txtUserInfoListUrl.Text = Utilities.TopLevelUserInfoListUrl;
                        }
                    }
                    // First load only. The depth list is built before FillForm or the defaults
                    // below select a value in it.
                    if (!IsPostBack)
                    {
                        FillDepthDDList();
                        // Editing an existing view. A non-numeric viewid makes int.Parse throw,
                        // and the outer catch turns that into the generic error label.
                        if (Request.QueryString["viewid"] != null)
                        {
                            string viewId = Request.QueryString["viewid"];
                            _ViewItem = new ChartView(int.Parse(viewId), this.ViewListName);
                            this.FillForm(this._ViewItem);
                        }
                        else
                        {
                            // New view. The source columns are filled, and the default settings
                            // are read from a fresh ChartView, built with the trimmed list URL
                            // when the list source is selected.
                            this.FillDisplayColumnsSourceDdl();
                            ChartView item;
                            if (this.rBListProfileDataBase.SelectedIndex == 0)
                            {
                                item = new ChartView();
                            }
                            else
                            {
                                item = new ChartView(this.txtUserInfoListUrl.Text.Trim());
                            }
                            // Setting SelectedValue to a depth that is not among the items
                            // 1..Constants.TreeDepth throws, which would land in the outer catch.
                            this.ddlLevel.SelectedValue = item.TreeDepth.ToString();
                            this.tbxPeopleCardWidth.Text = item.PeopleCardWidth.ToString();
                            this.chbOnlinePrsnChart.Checked = item.ShowOnlinePrsnChart;
                            this.chbImage.Checked = item.ShowMySiteImage;
                            // Image width and alignment are copied only when the default shows an
                            // image; otherwise the controls keep their markup values.
                            if (item.ShowMySiteImage)
                            {
                                this.txtImageWidth.Text = item.ImageWidth.ToString();
                                this.ddlImageAllignment.SelectedValue = item.ImageAlignment.ToString();
                            }
                            if (item.AudienceType == Audience.Private)
                            {
                                this.rbPersonalView.Checked = true;
                            }
                            else
                            {
                                this.rbPublicView.Checked = true;
                            }
                            // The root-node input matches the source: a free-text box for the list
                            // source, a people picker for profiles. The URL box and picker button
                            // are enabled only for the list source.
                            if (this.rBListProfileDataBase.SelectedIndex == 1)
                            {
                                this.txtPeopleRootNode.Visible = true;
                                this.peopleEditorTreeRootNode.Visible = false;
                                this.txtUserInfoListUrl.Enabled = true;
                                btnListPicker.Disabled = false;
                            }
                            else
                            {
                                this.txtPeopleRootNode.Visible = false;
                                this.peopleEditorTreeRootNode.Visible = true;                                
                                this.txtUserInfoListUrl.Enabled = false;
                                btnListPicker.Disabled = true;
                            }
                        }
                    }
                    else
                    {
                        // A page instance does not survive between requests, so _ViewItem is
                        // rebuilt on every postback. The change and click handlers that run after
                        // Page_Load rely on it.
                        if (Request.QueryString["viewid"] != null)
                        {
                            string viewId = Request.QueryString["viewid"];
                            _ViewItem = new ChartView(int.Parse(viewId), this.ViewListName);
                        }

                        // A personal view cannot be the default, so the checkbox is disabled.
                        // AddItemToCreateViewList then stores false for a disabled checkbox.
                        if (rbPersonalView.Checked)
                        {
                            this.chbDefaultView.Enabled = false;
                        }


                    }
                    // These run after FillForm. That order lets SetVisibilityDeleteButton hide
                    // delete buttons that FillForm made visible, and lets SetAttributes see the
                    // final _ViewItem.
                    this.SetVisibilityDeleteButton();
                    this.SetAttributes();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

            }
            else
            {
                // Missing permission ends the request with an exception rather than rendering the
                // form.
                throw new UnauthorizedAccessException(Utilities.GetLocalizedString("CreateView_UnauthorizedAction"));
            }
        }

        /// <summary>
        /// Fires on postback when the list URL text has changed. It refills the source columns from
        /// the typed list, leaving out columns already in the destination, and points the
        /// department picker at that list. Clearing the box changes nothing.
        /// </summary>
        protected void txtUserInfoListUrl_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtUserInfoListUrl.Text))
            {
                this.FillDisplayColumnsSourceDdl(txtUserInfoListUrl.Text.Trim());
                this.entityPickerDept.DataSource = UserDataSource.SharePointList;
                this.entityPickerDept.UserInfoListUrl = txtUserInfoListUrl.Text.Trim();
            }
        }

        /// <summary>
        /// Registers the PickerTreeDialog.js script on the page. A registration failure only shows
        /// the error label, and the page continues.
        /// </summary>
        private void ConfigureListPicker()
        {
            try
            {
                Microsoft.SharePoint.WebControls.ScriptLink.Register(this.Page, "PickerTreeDialog.js", true);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Builds the list picker button's client click handler. It passes mso_launchListSmtPicker
        /// the URL textbox's client ID, the current web URL, a base URL, and the client IDs of the
        /// page and the department picker.
        /// </summary>
        private void CreateListPicker()
        {
            //Set all the properties for the text field in HTML
            txtUserInfoListUrl.Style.Add(HtmlTextWriterStyle.Width, "60%");
            txtUserInfoListUrl.ToolTip = "Select List";

            string relativeWebUrl = string.Empty;

            // When the root web's server-relative URL is not '/', the site collection sits under a
            // path. In that case the base URL comes from Utilities.GetBaseUrl, using the current
            // web's relative and absolute URLs. At the server root, the root web's URL is used
            // directly.
            string webRelativeUrl = SPContext.Current.Site.RootWeb.ServerRelativeUrl;
            if (webRelativeUrl != "/")
            {
                 relativeWebUrl = Utilities.GetBaseUrl(SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.ServerRelativeUrl),
                                                       SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url));
            }
            else
            {
                relativeWebUrl = SPContext.Current.Site.RootWeb.Url;
            }

            // EcmaScriptStringLiteralEncode escapes values so they can sit inside the
            // single-quoted JavaScript literals of the handler.
            btnListPicker.Attributes.Add("onClick", "mso_launchListSmtPicker( '" + SPHttpUtility.EcmaScriptStringLiteralEncode(txtUserInfoListUrl.ClientID) + "', '" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url) + "', '" + relativeWebUrl + "', '" + this.ClientID + "','" + this.entityPickerDept.ClientID + "');");
        }

        /// <summary>
        /// Hides both delete buttons for users without delete permission. For Person and Department
        /// view types it hides them regardless of permission and also locks the data-source,
        /// hierarchy, person and department inputs. It must run after FillForm, which sets the
        /// buttons visible.
        /// </summary>
        private void SetVisibilityDeleteButton()
        {
            if (!UserPermissionVerifier.CheckDeleteListItemPermission())
            {
                this.btnTopDelete.Visible = false;
                this.btnBottomDelete.Visible = false;
            }
            if (_ViewItem != null)
            {
                switch (_ViewItem.ViewType)
                {
                    case ViewType.Person:
                    case ViewType.Department:
                        this.btnTopDelete.Visible = false;
                        this.btnBottomDelete.Visible = false;
                        //Built-in views cannot be modified or deleted, so their controls are disabled.
                        this.rBListProfileDataBase.Enabled = false;
                        //We are disabiling Organization Hierarchy radio button (Organization\Department\Person)
                        this.tblOrgHierarchy.Disabled = true;
                        //We are disabiling Person text-box and check the exist one
                        this.txtPeopleEditor.Enabled = false;
                        this.peopleEditorAdmins.Enabled = false;
                        //We are disabiling Department entitypicker and check the exist one
                        this.entityPickerDept.Enabled = false;
                        this.rbPeopleExplorerYes.Enabled = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Hides both delete buttons unconditionally.
        /// </summary>
        private void HideDeleteButtons()
        {
            btnTopDelete.Visible = false;
            btnBottomDelete.Visible = false;
        }
        /// <summary>
        /// Saves the view. The duplicate-name check runs first, then ValidateControls; only when
        /// both pass is the view written and the browser redirected with the saved id. Each check
        /// reports its failure through an alert registered on the page and re-shows the form. The
        /// second block then replays the column moves recorded in the hidden fields, so the list
        /// boxes show the user's choices again.
        /// </summary>
        [SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // Null when the query value is missing or empty. The same value goes to the
                // duplicate check.
                string viewId = null;
                if (!string.IsNullOrEmpty(Request.QueryString["viewid"]))
                {
                    viewId = Request.QueryString["viewid"];
                }
                bool duplicateViewFlag = CheckForDuplicateViewName(viewId);

                // The && short-circuits, so ValidateControls is skipped when a duplicate name was
                // reported and only one alert appears.
                if (!duplicateViewFlag && ValidateControls())
                {
                    int sourceId = AddItemToCreateViewList();
                    RedirectToCallingPage(sourceId);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // The hidden fields hold '~'-joined column values: 'title~department' splits to
            // [title, department], while an empty field splits to one empty string that matches no
            // item. Selected values move into the destination first; removed ones then move back
            // to the source.
            try
            {
                //In case of Error in DB save the persited list display properties are needed to be maintained
                //Source and Destination controls must be refilled with corresponding values.

                List<string> selectedFields = new List<string>(this.hdnSelectedColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnDestinationDdl(selectedFields);
                List<string> removedFields = new List<string>(this.hdnDisplayColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnSourceDdl(removedFields);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Deletes the view named by viewid from this web part's view list. It then returns to the
        /// Source page if IsLocalUrl accepts it, otherwise to the current web. Without a viewid it
        /// only shows the localized 'view not found' alert. The ConfirmForDelete prompt wired in
        /// SetAttributes runs in the browser before this postback.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (Request.QueryString["viewid"] != null)
                {
                    string viewId = Request.QueryString["viewid"];
                    ChartView.DeleteView(Utilities.ConvertStringToInt(viewId), this.ViewListName);
                    if (!string.IsNullOrEmpty(Request.QueryString["Source"]) && IsLocalUrl(Request.QueryString["Source"]))
                    {
                        Response.Redirect(Request.QueryString["Source"]);
                    }
                    else
                    {
                        Response.Redirect(SPContext.Current.Web.Url);
                    }
                }
                else
                {
                    string errMsg = Utilities.GetLocalizedString("CreateViewPage_ViewNotFound");
                    // The registration key is shared with the duplicate-name and not-found alerts.
                    // Because startup scripts with the same type and key are registered only once,
                    // at most one of these alerts is emitted per response.
                    this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForDupliateViewName", "<script language=javascript>alert('" + errMsg + "');</script>");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Goes back without saving. A missing, non-numeric or zero viewid (for example viewid=abc)
        /// counts as a new view and returns to SourceUrl unchanged. A real id is appended to
        /// SourceUrl by RedirectToCallingPage, so the calling page receives it.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                int viewId;
                if (!int.TryParse(this.Page.Request.QueryString["viewid"], out viewId))
                {
                    viewId = 0;
                }
                if (viewId == 0)
                {
                    Response.Redirect(SourceUrl);
                }
                else
                {
                    RedirectToCallingPage(viewId);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
        /// <summary>
        /// Switches the form between the profile source (index 0) and the list source (index 1). It
        /// toggles the root-node input, the URL box and the picker button. It records the choice in
        /// ViewState under DataSource as the enum name and rebuilds the column lists for the new
        /// source.
        /// </summary>
        protected void UPforProfileDataBase_ChechedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.rBListProfileDataBase.SelectedIndex == 0)
                {
                    this.peopleEditorTreeRootNode.Visible = true;
                    this.txtPeopleRootNode.Visible = false;
                    // For profiles, the person picker must hold exactly one account.
                    this.peopleEditorAdmins.AllowEmpty = false;
                    this.peopleEditorAdmins.MultiSelect = false;
                    this.txtUserInfoListUrl.Enabled = false;
                    this.btnListPicker.Disabled = true;
                    // Leaving the list source clears the URL. A later switch back refills it from
                    // the edited view or from the top-level list.
                    this.txtUserInfoListUrl.Text = null;
                    this.ViewState["DataSource"] = UserDataSource.UserProfile.ToString();
                }
                else
                {
                    this.peopleEditorTreeRootNode.Visible = false;
                    this.txtPeopleRootNode.Visible = true;
                    this.txtUserInfoListUrl.Enabled = true;
                    this.btnListPicker.Disabled = false;

                    // An empty URL box is filled from the edited view's list URL, or from the
                    // top-level user information list for a new view.
                    if (string.IsNullOrEmpty(txtUserInfoListUrl.Text))
                    {
                        try
                        {
                            if (this._ViewItem != null)
                            {
                                txtUserInfoListUrl.Text = this._ViewItem.UserInfoListUrl;
                            }
                            else
                            {
                                txtUserInfoListUrl.Text = Utilities.TopLevelUserInfoListUrl;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading the default URL is logged and rethrown as
                            // an SPException with an empty message. The outer catch turns that
                            // into the generic error label.
                            Utilities.LogException(ex, this.GetType());
                            throw new SPException("");
                        }
                    }
                    this.ViewState["DataSource"] = UserDataSource.SharePointList.ToString();
                }
                // The source list is rebuilt for the newly selected source. For the list source,
                // this overload reads the edited view's list URL, not the text box.
                this.FillDisplayColumnsSourceDdl();

                // When editing, the saved columns return to the destination only if the selected
                // source is the view's saved source; on the other source, the destination is
                // emptied. The cast of SelectedIndex to UserDataSource relies on items 0 and 1
                // lining up with the enum values.
                if (Request.QueryString["viewid"] != null && _ViewItem != null)
                {
                    UserDataSource dataSource = (UserDataSource)rBListProfileDataBase.SelectedIndex;
                    if (dataSource == _ViewItem.DataSource)
                    {
                        FillDisplayColumnDestinationDdl(_ViewItem);
                    }
                    else
                    {
                        listBoxDisplayDestination.Items.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        /// <summary>
        /// Turning the image option on enables the width box and resets it to Constants.ImageWidth,
        /// discarding any width typed earlier. Turning it off only disables the box and keeps its
        /// text. The column lists are then rebuilt from the hidden fields, because ListBox items
        /// come from the server's copy rather than from moves made in the browser.
        /// </summary>
        protected void UPforImageChecked_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.chbImage.Checked)
                {
                    this.txtImageWidth.Enabled = true;
                    this.txtImageWidth.Text = Constants.ImageWidth.ToString();
                }
                else
                {
                    this.txtImageWidth.Enabled = false;
                }
                List<string> selectedFields = new List<string>(this.hdnSelectedColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnDestinationDdl(selectedFields);
                List<string> removedFields = new List<string>(this.hdnDisplayColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnSourceDdl(removedFields);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Adjusts the people-explorer choices for the chosen hierarchy level. Every branch checks
        /// the 'Yes' option, discarding an earlier 'root node' or 'No' choice. Department disables
        /// the root-node option and its inputs. Only Person turns on the person picker's validator.
        /// </summary>
        protected void rbOrgHierarchy_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rbOrganisation.Checked)
                {
                    this.rbPeopleExplorerYes.Checked = true;
                    this.rbPeopleExplorerYes.Enabled = true;
                    this.rbPeopleExplorerRootNode.Enabled = true;
                    this.rbPeopleExplorerNo.Enabled = true;

                    this.peopleEditorTreeRootNode.Enabled = true;
                    this.txtPeopleRootNode.Enabled = true;
                    this.peopleEditorAdmins.ValidatorEnabled = false;
                }
                if (rbDepartment.Checked)
                {
                    this.rbPeopleExplorerYes.Checked = true;
                    this.rbPeopleExplorerYes.Enabled = true;
                    this.rbPeopleExplorerNo.Enabled = true;

                    this.rbPeopleExplorerRootNode.Enabled = false;
                    this.peopleEditorTreeRootNode.Enabled = false;
                    this.txtPeopleRootNode.Enabled = false;

                    this.peopleEditorAdmins.ValidatorEnabled = false;
                }
                if (rbPerson.Checked)
                {
                    this.rbPeopleExplorerYes.Checked = true;
                    this.rbPeopleExplorerYes.Enabled = true;
                    this.rbPeopleExplorerRootNode.Enabled = true;
                    this.rbPeopleExplorerNo.Enabled = true;

                    this.peopleEditorTreeRootNode.Enabled = true;
                    this.txtPeopleRootNode.Enabled = true;
                    this.peopleEditorAdmins.ValidatorEnabled = true;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Kept in its own try, so the column lists are restored even when the radio handling
            // above fails.
            try
            {
                List<string> selectedFields = new List<string>(this.hdnSelectedColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnDestinationDdl(selectedFields);
                List<string> removedFields = new List<string>(this.hdnDisplayColumns.Value.Split("~".ToCharArray()));
                FillDisplayColumnSourceDdl(removedFields);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        /// <summary>
        /// Changing the target group rebuilds the source columns and empties the destination, so
        /// previously chosen columns must be picked again.
        /// </summary>
        protected void ddlTargetGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.FillDisplayColumnsSourceDdl();
                this.listBoxDisplayDestination.Items.Clear();
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
            }
        }

        /// <summary>
        /// Reads every form control into the arguments of ChartView.CreateView and returns the id
        /// it reports. The viewid query value is passed unchanged (null for a new view), and an
        /// edited view keeps its type. Input the conversions cannot handle, such as a non-numeric
        /// card or image width, throws. The caller's catch turns that into the error label, and
        /// nothing is saved.
        /// </summary>
        private int AddItemToCreateViewList()
        {
            string viewId;
            if (Request.QueryString["viewid"] != null)
                viewId = Request.QueryString["viewid"];
            else
                viewId = null;

            string viewName = txtViewName.Text.Trim();

            // '<' is stored as '!~!', so 'A<B' becomes 'A!~!B'. FillForm reverses this, and
            // CheckForDuplicateViewName applies the same encoding so names compare in their stored
            // form.
            if (viewName.IndexOf("<") != -1)
                 viewName = viewName.Replace("<", "!~!");

            bool isDefaultViewBoolValue;

            // A disabled default checkbox, as for personal views, always saves false even if it
            // shows as checked.
            if (chbDefaultView.Enabled)
            {
                isDefaultViewBoolValue = chbDefaultView.Checked;
            }
            else
            {
                isDefaultViewBoolValue = false;
            }

            ChartType chartTypeForDatabase;
            string valueFieldFordatabase;

            // The chart type comes from the first radio that is both enabled and checked, in the
            // order Person, Department, Organization. If none qualifies but some radio is enabled
            // and a view is being edited, the saved type and value are kept. Otherwise the type is
            // None with no value.
            if (this.rbPerson.Enabled && this.rbPerson.Checked)
            {
                // For profiles the value is the picker's comma-separated account list; for the
                // list source it is the free text from txtPeopleEditor.
                if (this.rBListProfileDataBase.SelectedIndex == 0)
                {
                    // Render later sets both person inputs' visibility from the data source,
                    // whatever is set here.
                    this.txtPeopleEditor.Visible = true;

                    chartTypeForDatabase = ChartType.Person;
                    valueFieldFordatabase = this.peopleEditorAdmins.CommaSeparatedAccounts.Trim();
                }
                else
                {
                    this.peopleEditorAdmins.Enabled = false;

                    chartTypeForDatabase = ChartType.Person;
                    valueFieldFordatabase = this.txtPeopleEditor.Text;
                }
            }
            else if (this.rbDepartment.Enabled && this.rbDepartment.Checked)
            {
                chartTypeForDatabase = ChartType.Department;
                // Only the key of the first resolved department is stored. With nothing resolved,
                // the value is null.
                if (this.entityPickerDept.ResolvedEntities.Count > 0)
                {
                    PickerEntity entity = (PickerEntity)this.entityPickerDept.ResolvedEntities[0];
                    valueFieldFordatabase = entity.Key;
                }
                else
                {
                    valueFieldFordatabase = null;
                }
            }
            else if (this.rbOrganisation.Enabled && this.rbOrganisation.Checked)
            {
                chartTypeForDatabase = ChartType.Organization;
                valueFieldFordatabase = null;
            }
            else if ((this.rbPerson.Enabled || this.rbDepartment.Enabled || this.rbOrganisation.Enabled) && _ViewItem != null)
            {
                chartTypeForDatabase = _ViewItem.ChartType;
                valueFieldFordatabase = _ViewItem.OrgChartTypeValue;
            }
            else
            {
                chartTypeForDatabase = ChartType.None;
                valueFieldFordatabase = null;
            }

            // ShowTree is true for 'Yes' or 'root node', and false for 'No' or when none is
            // checked.
            bool showTreeBoolValue = false;
            if (this.rbPeopleExplorerYes.Checked || this.rbPeopleExplorerRootNode.Checked)
            {
                showTreeBoolValue = true; ;
            }
            if (this.rbPeopleExplorerNo.Checked)
            {
                showTreeBoolValue = false;
            }
            // Root of the explorer tree; with 'No' there is none. Otherwise an explicit root wins,
            // because the root-node option is tested before the chart type: profiles take the key
            // of the first resolved entity, and the list source takes the typed text. A Person
            // chart without an explicit root uses the chart's own person, while Department and
            // plain 'Yes' store null. For example, a Person chart 'acct1' with 'Yes' saves root
            // 'acct1'.
            string rootAccountNameForDatabase = null;
            if (rbPeopleExplorerNo.Checked == false)
            {
                if (rBListProfileDataBase.SelectedIndex == 0)
                {
                    if (rbPeopleExplorerRootNode.Checked)
                    {
                        if (peopleEditorTreeRootNode.Accounts.Count > 0)
                        {
                                PickerEntity entity = (PickerEntity)peopleEditorTreeRootNode.ResolvedEntities[0];
                                rootAccountNameForDatabase = entity.Key;
                        }
                    }
                    else if (rbPerson.Checked)
                    {
                        rootAccountNameForDatabase = valueFieldFordatabase;
                    }
                    else if (this.rbDepartment.Checked)
                    {
                        rootAccountNameForDatabase = null;
                    }
                    else if (rbPeopleExplorerYes.Checked)
                    {
                        rootAccountNameForDatabase = null;
                    }
                }
                else
                {
                    if (rbPeopleExplorerRootNode.Checked)
                    {
                        if (!string.IsNullOrEmpty(txtPeopleRootNode.Text))
                        {
                            rootAccountNameForDatabase = txtPeopleRootNode.Text;
                        }
                    }
                    else if (rbPerson.Checked)
                    {
                        rootAccountNameForDatabase = valueFieldFordatabase;
                    }
                    else if (this.rbDepartment.Checked)
                    {
                        rootAccountNameForDatabase = null;
                    }
                    else if (rbPeopleExplorerYes.Checked)
                    {
                        rootAccountNameForDatabase = null;
                    }
                }
            }
            else
            {
                rootAccountNameForDatabase = null;
            }

            // The depth is read from the selected item's text, so '3' gives 3. FillDepthDDList
            // fills the texts 1..Constants.TreeDepth.
            int treeDepthForDatabase = Convert.ToInt32(this.ddlLevel.SelectedItem.Text);

            bool isPeopleCardWidthFixedForDatabase;
            int peopleCardWidthForDatabase;
            string peopleCardWidthUnitForDatabase;

            // A fixed card width takes the typed number and the unit drop-down's value. Otherwise
            // 200 pixels is stored with the 'not fixed' flag.
            if (this.rbPeopleCardYes.Checked)
            {
                isPeopleCardWidthFixedForDatabase = true;
                peopleCardWidthForDatabase = Convert.ToInt32(this.tbxPeopleCardWidth.Text);
                peopleCardWidthUnitForDatabase = this.ddlPeopleCardWidthUnit.SelectedItem.Value.ToString();
            }
            else
            {
                isPeopleCardWidthFixedForDatabase = false;
                peopleCardWidthForDatabase = 200;
                peopleCardWidthUnitForDatabase = WidthUnits.Pixels.ToString();
            }
            bool showOnlinePrsnChartForDatabase = this.chbOnlinePrsnChart.Checked;

            bool showMySiteImageForDatabase;
            int imageWidthForDatabase;

            // Without an image, the width is stored as 0. The alignment below is parsed from the
            // drop-down in both cases, and a value that is not an Alignment name makes Enum.Parse
            // throw.
            if (this.chbImage.Checked)
            {
                showMySiteImageForDatabase = this.chbImage.Checked;
                imageWidthForDatabase = Convert.ToInt32(this.txtImageWidth.Text);
            }
            else
            {
                showMySiteImageForDatabase = false;
                imageWidthForDatabase = 0;
            }

            Audience audianceForDatabase;
            Alignment imageAlignment = (Alignment)Enum.Parse(typeof(Alignment), this.ddlImageAllignment.SelectedItem.Value);

            // Personal maps to Private, Public to Public, and neither checked to None.
            if (this.rbPersonalView.Checked)
                {
                    audianceForDatabase = Audience.Private;
                }
                else if (this.rbPublicView.Checked)
                {
                    audianceForDatabase = Audience.Public;
                }
                else
                {
                    audianceForDatabase = Audience.None;
                }

            // The owner is the name of the Windows identity the request thread runs under, not an
            // SPUser.
            string userNameForDatabase = WindowsIdentity.GetCurrent().Name;
            // The selected columns are saved as the '~'-joined string kept in hdnSelectedColumns
            // by FillDisplayColumnDestinationDdl and the client scripts.
            string propertiesForDatabase = hdnSelectedColumns.Value;

            UserDataSource dataSourceForDatabase;
            string userInfoListRelativeUrlForDatabase = null;

            // Index 1 saves the trimmed list URL and index 0 saves no URL. No selection (-1) falls
            // back to Constants.DefaultDataSource with no URL.
            if (this.rBListProfileDataBase.SelectedIndex == 1)
            {
                dataSourceForDatabase = UserDataSource.SharePointList;
                userInfoListRelativeUrlForDatabase = this.txtUserInfoListUrl.Text.Trim();
            }
            else if (this.rBListProfileDataBase.SelectedIndex == 0)
            {
                dataSourceForDatabase = UserDataSource.UserProfile;
                userInfoListRelativeUrlForDatabase = null;
            }
            else
            {
                dataSourceForDatabase = Constants.DefaultDataSource;
            }

            bool showMySiteLinkForDatabase = this.chbShowMySiteLink.Checked;
            ApplicationLinkType applicationLinkTypeForDatabase = ApplicationLinkType.DataSource;

            // The link type is read only when the MySite link is shown. The radio index is cast
            // straight to ApplicationLinkType, so the item order must match the enum values.
            // Otherwise DataSource is stored.
            if (showMySiteLinkForDatabase)
            {
                applicationLinkTypeForDatabase = (ApplicationLinkType)this.rblApplicationLink.SelectedIndex;
            }

            ViewType updateViewTypeForDatabase;

            // Editing keeps the stored view type, so Person and Department views keep their type;
            // new views are Normal.
            if (_ViewItem != null)
            {
                updateViewTypeForDatabase = _ViewItem.ViewType;
            }
            else
            {
                updateViewTypeForDatabase = ViewType.Normal;
            }

            int id = ChartView.CreateView(
                viewId
                , viewName
                , isDefaultViewBoolValue
                , chartTypeForDatabase
                , valueFieldFordatabase
                , rootAccountNameForDatabase
                , treeDepthForDatabase
                , showOnlinePrsnChartForDatabase
                , showTreeBoolValue
                , showMySiteImageForDatabase
                , audianceForDatabase
                , imageAlignment
                , propertiesForDatabase
                , userNameForDatabase
                , this.ViewListName
                , isPeopleCardWidthFixedForDatabase
                , peopleCardWidthForDatabase
                , peopleCardWidthUnitForDatabase
                , imageWidthForDatabase
                , dataSourceForDatabase
                , userInfoListRelativeUrlForDatabase
                , showMySiteLinkForDatabase
                , applicationLinkTypeForDatabase
                , updateViewTypeForDatabase);

            return id;
        }

        /// <summary>
        /// Appends the view id to SourceUrl with '&amp;' when it already has a query string, else
        /// with '?'. With id 5, 'Chart.aspx?a=1' becomes 'Chart.aspx?a=1&amp;viewid=5' and
        /// 'Chart.aspx' becomes 'Chart.aspx?viewid=5'. A viewid already in SourceUrl is not
        /// removed.
        /// </summary>
        private void RedirectToCallingPage(int sourceId)
        {
            if (SourceUrl.Contains("?"))
            {
                Response.Redirect(SourceUrl + "&viewid=" + sourceId);
            }
            else
            {
                Response.Redirect(SourceUrl + "?viewid=" + sourceId);
            }
        }
        /// <summary>
        /// Fills the depth list with the texts 1 through Constants.TreeDepth and selects the second
        /// item, which is depth 2.
        /// </summary>
        private void FillDepthDDList()
        {
            this.ddlLevel.Items.Clear();
            for (int i = 1; i <= Constants.TreeDepth; i++)
            {
                string tempItem = i.ToString();
                this.ddlLevel.Items.Add(tempItem);
            }
            this.ddlLevel.SelectedIndex = 1;
        }
        /// <summary>
        /// Rebuilds the target-group list. A localized 'select group' placeholder with value -1
        /// comes first, followed by the groups from FieldManager.GetGroups ordered by display name,
        /// each with its key as the value. A null dictionary leaves only the placeholder, which is
        /// selected.
        /// </summary>
        private void FillGroupDDList()
        {
            this.ddlTargetGroup.Items.Clear();
            Dictionary<string, string> groups = FieldManager.GetGroups();

            ListItem li = new ListItem(Utilities.GetLocalizedString("CreateViewPage_SelectGroup"), "-1");
            this.ddlTargetGroup.Items.Add(li);

            if (groups != null)
            {
                var groupSortedList = from entry in groups
                                      orderby entry.Value
                                      select entry;

                foreach (var group in groupSortedList)
                {
                    li = new ListItem(group.Value, group.Key);
                    this.ddlTargetGroup.Items.Add(li);
                }
            }
            this.ddlTargetGroup.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects the data-source option for a view's source, using Constants.DefaultDataSource
        /// when none is given. For profiles it also calls UserProfileData.GetMatchingDepartments
        /// with an empty filter. For the list source it calls
        /// ListOperations.GetDepartmentNamesFromList on the edited view's list URL, so _ViewItem
        /// must be set on that path.
        /// </summary>
        private void SetDataSourceRadioButton(UserDataSource? ChartDataSource)
        {
            if (!ChartDataSource.HasValue)
            {
                ChartDataSource = Constants.DefaultDataSource;
            }

            if ((ChartDataSource).Equals(UserDataSource.UserProfile))
            {
                rBListProfileDataBase.SelectedIndex = 0;
                UserProfileData.GetMatchingDepartments(CurrentContextUrl, "");
            }
            else
            {
                this.rBListProfileDataBase.SelectedIndex = 1;
                string path = _ViewItem.UserInfoListUrl;
                ListOperations.GetDepartmentNamesFromList(path);
            }
        }
        /// <summary>
        /// Copies a stored view into the form on first load. It switches the header text to the
        /// modify message and shows the delete buttons, which SetVisibilityDeleteButton may hide
        /// again later. A null view, or one with ViewId -1, only shows the 'view not found' alert.
        /// Its one caller passes _ViewItem, so viewItem and _ViewItem are the same object in the
        /// reads below.
        /// </summary>
        private void FillForm(ChartView viewItem)
        {
            try
            {
                this.literal55.Text = Utilities.GetLocalizedString("CreateViewPage_ModifyMessage");
                this.btnBottomDelete.Visible = true;
                this.btnTopDelete.Visible = true;
                if (viewItem != null)
                {
                    if (viewItem.ViewId != -1)
                    {
                        string viewName = viewItem.ViewName;
                        // Reverses the encoding applied on save, so 'A!~!B' shows as 'A<B'.
                        if (viewName.IndexOf("!~!") != -1)
                            viewName = viewName.Replace("!~!", "<");
                        this.txtViewName.Text = viewName;
                        // The decoded name is kept in ViewState under ViewName, either added or
                        // overwritten.
                        if (this.ViewState["ViewName"] != null)
                        {
                            this.ViewState["ViewName"] = viewName;
                        }
                        else
                        {
                            this.ViewState.Add("ViewName", viewName);
                        }
                        this.chbDefaultView.Checked = viewItem.IsDefaultView;
                        // The data source sets the state of the picker and the URL box. A stored
                        // list URL is trimmed and also given to the department picker.
                        if (viewItem.DataSource.Equals(UserDataSource.UserProfile))
                        {
                            this.rBListProfileDataBase.SelectedIndex = 0;
                            this.txtUserInfoListUrl.Enabled = false;
                            this.entityPickerDept.DataSource = UserDataSource.UserProfile;
                        }
                        else
                        {
                            this.rBListProfileDataBase.SelectedIndex = 1;
                            this.txtUserInfoListUrl.Enabled = true;
                            this.btnListPicker.Disabled = false;
                            this.entityPickerDept.DataSource = UserDataSource.SharePointList;
                            if (viewItem.UserInfoListUrl != null)
                            {
                                this.txtUserInfoListUrl.Text = viewItem.UserInfoListUrl.Trim();
                                this.entityPickerDept.UserInfoListUrl = this.txtUserInfoListUrl.Text.Trim();
                            }
                        }
                        // All three hierarchy radios are set explicitly. Any type other than
                        // Department or Person is shown as Organization.
                        if (viewItem.ChartType == ChartType.Department)
                        {
                            this.rbDepartment.Checked = true;
                            this.rbOrganisation.Checked = false;
                            this.rbPerson.Checked = false;
                            this.peopleEditorAdmins.ValidatorEnabled = false;
                            // A stored department goes back into the picker as a resolved entity
                            // whose text and key are both the stored value.
                            if (!string.IsNullOrEmpty(viewItem.OrgChartTypeValue))
                            {
                                PickerEntity entity = new PickerEntity();
                                entity.DisplayText = viewItem.OrgChartTypeValue;
                                entity.Key = viewItem.OrgChartTypeValue;
                                entity.IsResolved = true;
                                this.entityPickerDept.Entities.Add(entity);
                            }
                        }
                        else if (viewItem.ChartType == ChartType.Person)
                        {
                            this.rbDepartment.Checked = false;
                            this.rbOrganisation.Checked = false;
                            this.rbPerson.Checked = true;
                            // The stored person goes to the picker for profiles and to the text
                            // box for the list source, mirroring how AddItemToCreateViewList read
                            // it.
                            if (this.rBListProfileDataBase.SelectedIndex == 0)
                            {
                                this.peopleEditorAdmins.CommaSeparatedAccounts = viewItem.OrgChartTypeValue;
                            }
                            else
                            {
                                this.txtPeopleEditor.Text = viewItem.OrgChartTypeValue;
                            }
                        }
                        else
                        {
                            this.rbOrganisation.Checked = true;
                            this.rbDepartment.Checked = false;
                            this.rbPerson.Checked = false;
                        }


                        // Explorer options for the profile source. For Organization and Person
                        // charts with a tree, no stored root or a root equal to the chart value
                        // (ignoring case) selects 'Yes'; a different root selects 'root node' and
                        // fills the picker. Without a tree, 'No' is selected. Department charts
                        // have the root-node option disabled. For example, a Person chart 'acct1'
                        // with root 'ACCT1' selects 'Yes', while root 'acct2' selects 'root node'
                        // with 'acct2'.
                        if (viewItem.DataSource == UserDataSource.UserProfile)
                        {
                            this.txtPeopleRootNode.Visible = false;
                            this.peopleEditorTreeRootNode.Visible = true;
                            if (_ViewItem.ChartType == ChartType.Organization)
                            {
                                if (_ViewItem.ShowTree == true)
                                {
                                    if (!string.IsNullOrEmpty(_ViewItem.RootAccountName))
                                    {
                                        if (_ViewItem.OrgChartTypeValue != null && _ViewItem.OrgChartTypeValue.Equals(_ViewItem.RootAccountName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            this.rbPeopleExplorerYes.Checked = true;
                                        }
                                        else
                                        {
                                            this.rbPeopleExplorerRootNode.Checked = true;
                                            this.peopleEditorTreeRootNode.CommaSeparatedAccounts = _ViewItem.RootAccountName;
                                        }                                        
                                    }
                                    else
                                    {
                                        this.rbPeopleExplorerYes.Checked = true;
                                    }
                                }
                                else
                                {
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                            if (_ViewItem.ChartType == ChartType.Department)
                            {
                                this.rbPeopleExplorerRootNode.Enabled = false;
                                this.peopleEditorTreeRootNode.Enabled = false;
                                if (_ViewItem.ShowTree == true)
                                {
                                    this.rbPeopleExplorerYes.Checked = true;
                                    this.rbPeopleExplorerNo.Checked = false;
                                }
                                else
                                {
                                    this.rbPeopleExplorerYes.Checked = false;
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                            if (_ViewItem.ChartType == ChartType.Person)
                            {
                                if (_ViewItem.ShowTree == true)
                                {
                                    if (!string.IsNullOrEmpty(_ViewItem.RootAccountName))
                                    {
                                        if (_ViewItem.OrgChartTypeValue != null && _ViewItem.OrgChartTypeValue.Equals(_ViewItem.RootAccountName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            this.rbPeopleExplorerYes.Checked = true;
                                        }
                                        else
                                        {
                                            this.rbPeopleExplorerRootNode.Checked = true;
                                            this.peopleEditorTreeRootNode.CommaSeparatedAccounts = _ViewItem.RootAccountName;
                                        }
                                    }
                                    else
                                    {
                                        this.rbPeopleExplorerYes.Checked = true;
                                    }
                                }
                                else
                                {
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                        }
                        else
                        {
                            // The same rules apply for the list source, except the root is written
                            // to the free-text box instead of the picker.
                            this.txtPeopleRootNode.Visible = true;
                            this.peopleEditorTreeRootNode.Visible = false;
                            if (_ViewItem.ChartType == ChartType.Organization)
                            {
                                if (_ViewItem.ShowTree == true)
                                {
                                    if (!string.IsNullOrEmpty(_ViewItem.RootAccountName))
                                    {
                                        if (_ViewItem.OrgChartTypeValue != null && _ViewItem.OrgChartTypeValue.Equals(_ViewItem.RootAccountName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            this.rbPeopleExplorerYes.Checked = true;
                                        }
                                        else
                                        {
                                            this.rbPeopleExplorerRootNode.Checked = true;
                                            this.txtPeopleRootNode.Text = _ViewItem.RootAccountName;
                                        }
                                    }
                                    else
                                    {
                                        this.rbPeopleExplorerYes.Checked = true;
                                    }
                                }
                                else
                                {
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                            if (_ViewItem.ChartType == ChartType.Department)
                            {
                                this.rbPeopleExplorerRootNode.Enabled = false;
                                this.txtPeopleRootNode.Enabled = false;
                                if (_ViewItem.ShowTree == true)
                                {
                                    this.rbPeopleExplorerYes.Checked = true;
                                    this.rbPeopleExplorerNo.Checked = false;
                                }
                                else
                                {
                                    this.rbPeopleExplorerYes.Checked = false;
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                            if (_ViewItem.ChartType == ChartType.Person)
                            {
                                if (_ViewItem.ShowTree == true)
                                {
                                    if (!string.IsNullOrEmpty(_ViewItem.RootAccountName))
                                    {
                                        if (_ViewItem.OrgChartTypeValue != null && _ViewItem.OrgChartTypeValue.Equals(_ViewItem.RootAccountName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            this.rbPeopleExplorerYes.Checked = true;
                                        }
                                        else
                                        {
                                            this.rbPeopleExplorerRootNode.Checked = true;
                                            this.txtPeopleRootNode.Text = _ViewItem.RootAccountName;
                                        }
                                    }
                                    else
                                    {
                                        this.rbPeopleExplorerYes.Checked = true;
                                    }
                                }
                                else
                                {
                                    this.rbPeopleExplorerNo.Checked = true;
                                }
                            }
                        }
                        // The saved depth is matched by text. If it is not in the list, the
                        // default selected by FillDepthDDList stays.
                        if (this.ddlLevel.Items.FindByText(viewItem.TreeDepth.ToString()) != null)
                        {
                            this.ddlLevel.SelectedIndex = this.ddlLevel.Items.IndexOf(this.ddlLevel.Items.FindByText(viewItem.TreeDepth.ToString()));
                        }
                        // The saved width and unit are restored only for a positive width;
                        // otherwise the box keeps its markup value.
                        if (viewItem.IsPCWidthFixed)
                        {
                            this.rbPeopleCardYes.Checked = true;
                            if (viewItem.PeopleCardWidth > 0)
                            {
                                this.tbxPeopleCardWidth.Text = viewItem.PeopleCardWidth.ToString();
                                if (this.ddlPeopleCardWidthUnit.Items.FindByValue(viewItem.PeopleCardWidthUnit.ToString()) != null)
                                {
                                    this.ddlPeopleCardWidthUnit.SelectedIndex = this.ddlPeopleCardWidthUnit.Items.IndexOf(this.ddlPeopleCardWidthUnit.Items.FindByValue(viewItem.PeopleCardWidthUnit.ToString()));
                                }
                            }
                        }
                        else
                        {
                            this.rbPeopleCardNo.Checked = true;
                        }
                        this.chbOnlinePrsnChart.Checked = viewItem.ShowOnlinePrsnChart;
                        // Overrides the 'Yes' choice made above. It stays checked only when the
                        // view shows a tree and 'root node' is not checked, so for a tree-less
                        // view 'Yes' is cleared.
                        this.rbPeopleExplorerYes.Checked = viewItem.ShowTree && !this.rbPeopleExplorerRootNode.Checked;
                        if (viewItem.ShowMySiteImage)
                        {
                            this.chbImage.Checked = true;
                            this.txtImageWidth.Text = viewItem.ImageWidth.ToString();
                            // The alignment is matched by enum name against item values. Without
                            // an image, the item whose text is the localized 'None' string is
                            // selected instead.
                            if (this.ddlImageAllignment.Items.FindByValue((Enum.GetName(typeof(Alignment), viewItem.ImageAlignment))) != null)
                            {
                                this.ddlImageAllignment.SelectedIndex = this.ddlImageAllignment.Items.IndexOf(this.ddlImageAllignment.Items.FindByValue((Enum.GetName(typeof(Alignment), viewItem.ImageAlignment))));
                            }
                        }
                        else
                        {
                            this.chbImage.Checked = false;
                            this.txtImageWidth.Text = "";
                            if (this.ddlImageAllignment.Items.FindByText(Utilities.GetLocalizedString("Constants_String_None")) != null)
                            {
                                this.ddlImageAllignment.SelectedIndex = this.ddlImageAllignment.Items.IndexOf(this.ddlImageAllignment.Items.FindByText(Utilities.GetLocalizedString("Constants_String_None")));
                            }
                        }
                        // An audience of None is shown as public.
                        if (viewItem.AudienceType != Audience.None)
                        {
                            if (viewItem.AudienceType != Audience.Private)
                            {
                                this.rbPublicView.Checked = true;
                                this.rbPersonalView.Checked = false;
                            }
                            else
                            {
                                this.rbPersonalView.Checked = true;
                                this.rbPublicView.Checked = false;
                            }
                        }
                        else
                        {
                            this.rbPublicView.Checked = true;
                            this.rbPersonalView.Checked = false;
                        }

                        // The source must be filled before the destination, because the
                        // destination is built by moving items out of the source list.
                        this.FillDisplayColumnsSourceDdl();
                        this.FillDisplayColumnDestinationDdl(viewItem);
                        this.chbShowMySiteLink.Checked = viewItem.ShowMySiteLink;
                        if (viewItem.ShowMySiteLink)
                        {
                            // The link option is selected by casting the stored enum to its index,
                            // the reverse of the save.
                            this.rblApplicationLink.SelectedIndex = (int)viewItem.ApplicationLinkType;
                        }
                    }
                    else
                    {
                        string errMsg = Utilities.GetLocalizedString("CreateViewPage_ViewNotFound");
                        this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForDupliateViewName", "<script language=javascript>alert('" + errMsg + "');</script>");
                    }
                }
                else
                {
                    string errMsg = Utilities.GetLocalizedString("CreateViewPage_ViewNotFound");
                    this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForDupliateViewName", "<script language=javascript>alert('" + errMsg + "');</script>");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the available-columns list for the selected source. For the list source it
        /// reads fields and ignore rules from the edited view's list URL, or uses the overloads
        /// without a URL for a new view. Profile fields never take a URL. Item values are
        /// lowercased field names, and the list allows multiple selection.
        /// </summary>
        private void FillDisplayColumnsSourceDdl()
        {
            UserDataSource listType = (UserDataSource)rBListProfileDataBase.SelectedIndex;

            FieldCollection fields = null;
            FieldCollection ignoreFieldCollection = null;

            if (listType == UserDataSource.SharePointList)
            {
                if (_ViewItem != null)
                {
                    fields = FieldCollection.GetAllIndexedFields(listType, true, _ViewItem.UserInfoListUrl);
                }
                else
                {
                    fields = FieldCollection.GetAllIndexedFields(listType, true);
                }
            }
            else
            {
                fields = FieldCollection.GetAllIndexedFields(listType, true);
            }

            this.listBoxDisplaySource.Items.Clear();

            if (listType == UserDataSource.SharePointList)
            {
                if (_ViewItem != null)
                {
                    ignoreFieldCollection = ChartView.GetIgnoreFields(listType, _ViewItem.UserInfoListUrl);
                }
                else
                {
                    ignoreFieldCollection = ChartView.GetIgnoreFields(listType);
                }
            }
            else
            {
                ignoreFieldCollection = ChartView.GetIgnoreFields(listType);
            }

            if (fields != null)
            {
                foreach (Field field in fields)
                {
                    //Ignored fields, multivalued fields and the PublicUrl field are not offered,
                    //as they are not supported by the PeopleEditor control.
                    if (!ignoreFieldCollection.Contains(field.Name)
                        && !field.IsMultivalued
                        && !field.Name.Equals("PublicUrl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Names in Constants.CreateViewMandatoryMarkedFields get ' *' appended to
                        // their display text, for example 'Name *'. The value stays the lowercased
                        // field name.
                        if (Constants.CreateViewMandatoryMarkedFields.Contains(field.Name))
                            listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + " *", field.Name.ToLowerInvariant()));
                        else
                            listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName, field.Name.ToLowerInvariant()));
                    }
                }
            }
            this.listBoxDisplaySource.SelectionMode = ListSelectionMode.Multiple;
        }

        /// <summary>
        /// Variant used when the list URL box changes. Fields and ignore rules come from the given
        /// URL, and columns already in the destination are left out so they are not offered twice.
        /// The destination itself is not touched.
        /// </summary>
        private void FillDisplayColumnsSourceDdl(string strUserInfoListUrl)
        {
            UserDataSource listType = (UserDataSource)rBListProfileDataBase.SelectedIndex;

            FieldCollection fields = null;
            FieldCollection ignoreFieldCollection = null;

            fields = FieldCollection.GetAllIndexedFields(listType, true, strUserInfoListUrl);

            this.listBoxDisplaySource.Items.Clear();

            ignoreFieldCollection = ChartView.GetIgnoreFields(listType, strUserInfoListUrl);
            if (fields != null)
            {
                foreach (Field field in fields)
                {
                    //Ignored fields, multivalued fields and the PublicUrl field are not offered,
                    //as they are not supported by the PeopleEditor control.
                    if (!ignoreFieldCollection.Contains(field.Name)
                        && !field.IsMultivalued
                        && !field.Name.Equals("PublicUrl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (Constants.CreateViewMandatoryMarkedFields.Contains(field.Name))
                        {
                            // ListItem equality compares text and value, so the ' *' suffix has to
                            // be built exactly as it was when the item was added.
                            if (!this.listBoxDisplayDestination.Items.Contains(new ListItem(field.DisplayName + " *", field.Name.ToLowerInvariant())))
                            {
                                listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + " *", field.Name.ToLowerInvariant()));
                            }
                        }
                        else
                        {
                            if (!this.listBoxDisplayDestination.Items.Contains(new ListItem(field.DisplayName, field.Name.ToLowerInvariant())))
                            {
                                listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName, field.Name.ToLowerInvariant()));
                            }
                        }
                    }
                }
            }
            this.listBoxDisplaySource.SelectionMode = ListSelectionMode.Multiple;
        }

        /// <summary>
        /// Clears the destination and moves the view's saved columns into it from the source, in
        /// saved order, matching names without case; saved columns missing from the source are
        /// skipped. The moved values are written to hdnSelectedColumns, lowercased and '~'-joined,
        /// and hdnDisplayColumns is reset. For example, saved [Title, Department] with source
        /// [title, manager, department] leaves source [manager], destination [title, department]
        /// and 'title~department'.
        /// </summary>
        private void FillDisplayColumnDestinationDdl(ChartView ViewItem)
        {
            if (ViewItem.SelectFields != null)
            {
                int sourceItemCounter = this.listBoxDisplaySource.Items.Count;
                string hdnString = null;
                string appndhdnString = null;
                this.listBoxDisplayDestination.Items.Clear();
                foreach (Field selectField in ViewItem.SelectFields)
                {
                    ListItem selectedfieldLi = null;
                    string selectFieldUpper = selectField.Name.ToUpperInvariant();
                    foreach (ListItem li in this.listBoxDisplaySource.Items)
                    {
                        string sourceFieldUpper = li.Value.ToUpperInvariant();
                        if (sourceFieldUpper.Equals(selectFieldUpper))
                        {
                            // The same ListItem object is added to the destination here and
                            // removed from the source only after the inner loop. Removing it
                            // inside the foreach would change the collection being enumerated.
                            this.listBoxDisplayDestination.Items.Add(li);
                            selectedfieldLi = li;
                            break;
                        }
                    }
                    if (selectedfieldLi != null)
                    {
                        this.listBoxDisplaySource.Items.Remove(selectedfieldLi);

                        if (string.IsNullOrEmpty(hdnString))
                        {
                            hdnString = selectedfieldLi.Value.ToLowerInvariant();
                        }
                        else
                        {
                            hdnString = hdnString + "~" + selectedfieldLi.Value.ToLowerInvariant();
                        }
                    }
                }
                this.hdnSelectedColumns.Value = hdnString;
                this.hdnDisplayColumns.Value = appndhdnString;
            }
        }

        /// <summary>
        /// Moves each listed value from the source to the destination, matching without case, and
        /// appends after whatever the destination already holds. Values not in the source are
        /// skipped. It replays the browser's moves recorded in hdnSelectedColumns.
        /// </summary>
        private void FillDisplayColumnDestinationDdl(List<string> selectedFields)
        {
            if (selectedFields != null)
            {
                int sourceItemCounter = this.listBoxDisplaySource.Items.Count;
                foreach (string selectField in selectedFields)
                {
                    ListItem selectedfieldLi = null;
                    foreach (ListItem li in this.listBoxDisplaySource.Items)
                    {
                        string sourceField = li.Value;

                        if (sourceField.Equals(selectField, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.listBoxDisplayDestination.Items.Add(li);
                            selectedfieldLi = li;
                            break;
                        }
                    }
                    if (selectedfieldLi != null)
                    {
                        this.listBoxDisplaySource.Items.Remove(selectedfieldLi);
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of the method above: moves each listed value from the destination to the end
        /// of the source list. A moved column does not regain its earlier position.
        /// </summary>
        private void FillDisplayColumnSourceDdl(List<string> removedFields)
        {
            foreach (string removedField in removedFields)
            {
                ListItem removedfieldLi = null;
                foreach (ListItem li in this.listBoxDisplayDestination.Items)
                {
                    string destinationField = li.Value;
                    if (destinationField.Equals(removedField, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.listBoxDisplaySource.Items.Add(li);
                        removedfieldLi = li;
                        break;
                    }
                }
                if (removedfieldLi != null)
                {
                    this.listBoxDisplayDestination.Items.Remove(removedfieldLi);
                }
            }
        }

        /// <summary>
        /// Attaches the client-side handlers on every request, once _ViewItem is known. Both submit
        /// buttons call validateControls with the same client IDs; for a view that is not Normal,
        /// the organization, person and person-text IDs are passed as empty strings. The delete
        /// buttons ask ConfirmForDelete, and the MySite link checkbox toggles the link options.
        /// </summary>
        private void SetAttributes()
        {
            bool flag = this.IsPostBack;
            string clientId = rbOrganisation.ClientID;
            string personId = rbPerson.ClientID;
            string personEditorId = txtPeopleEditor.ClientID;
            if (this._ViewItem != null && this._ViewItem.ViewType != ViewType.Normal)
            {
                clientId = null;
                personId = null;
                personEditorId = null;
            }
            btnBottomSubmit.Attributes.Add("onclick", "return validateControls('" + txtViewName.ClientID + "','" + chbDefaultView.ClientID + "','','"
                + personId + "','" + clientId + "','" + chbImage.ClientID + "','" + txtImageWidth.ClientID + "','" + this.listBoxDisplayDestination.ClientID + "','" + personEditorId + "','','" + tbxPeopleCardWidth.ClientID + "','" + rbPeopleCardYes.ClientID + "');");

            btnTopSubmit.Attributes.Add("onclick", "return validateControls('" + txtViewName.ClientID + "','" + chbDefaultView.ClientID + "','','" + personId + "','" + clientId + "','" + chbImage.ClientID + "','" + txtImageWidth.ClientID + "','" + this.listBoxDisplayDestination.ClientID + "','" + personEditorId + "','','" + tbxPeopleCardWidth.ClientID + "','" + rbPeopleCardYes.ClientID + "');");

            btnTopDelete.Attributes.Add("onclick", "return ConfirmForDelete();");

            btnBottomDelete.Attributes.Add("onclick", "return ConfirmForDelete();");

            // Returning false from onclick cancels the postback, so reordering stays in the
            // browser. The script receives hdnSelectedColumns, the field the server later reads as
            // the column order.
            btnUp.Attributes.Add("onclick", "MoveItemUp('" + this.listBoxDisplayDestination.ClientID + "','" + hdnSelectedColumns.ClientID + "'); return false;");

            btnDown.Attributes.Add("onclick", "MoveItemDown('" + this.listBoxDisplayDestination.ClientID + "','" + hdnSelectedColumns.ClientID + "'); return false;");

            // Add and remove return the script's result. Both receive the two hidden fields that
            // btnSubmit_Click and the change handlers read back.
            btnAddDisplayColumn.Attributes.Add("onclick", "return AddItemToDisplayDestination('" + listBoxDisplaySource.ClientID + "','" + listBoxDisplayDestination.ClientID + "','','" + hdnSelectedColumns.ClientID + "','" + hdnDisplayColumns.ClientID + "','','');");

            btnRemoveDisplayColumn.Attributes.Add("onclick", "return RemoveItemFromDisplayDestination('" + listBoxDisplaySource.ClientID + "','" + listBoxDisplayDestination.ClientID + "','','" + hdnSelectedColumns.ClientID + "','" + hdnDisplayColumns.ClientID + "','');");

            chbShowMySiteLink.Attributes.Add("onclick", "javascript:ToggleLinkOptions('" + chbShowMySiteLink.ClientID + "','" + rblApplicationLink.ClientID + "');");

            // A startup call applies the toggle once on load, so the link options match the
            // checkbox state the page was rendered with.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "toggleLinkOption", "ToggleLinkOptions('" + chbShowMySiteLink.ClientID + "','" + rblApplicationLink.ClientID + "');", true);
        }

        /// <summary>
        /// Runs after every handler, so it decides last which person input shows: the picker for
        /// the profile source, the text box for the list source. Any visibility set earlier in the
        /// request is overridden.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                if (rBListProfileDataBase.SelectedIndex == 0)
                {
                    this.peopleEditorAdmins.Visible = true;
                    this.txtPeopleEditor.Visible = false;
                }
                else
                {
                    this.peopleEditorAdmins.Visible = false;
                    this.txtPeopleEditor.Visible = true;
                }

                base.Render(writer);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        /// <summary>
        /// Encodes '&lt;' the same way as the save and asks ChartView whether the list already
        /// holds that name, passing viewId. On a duplicate it registers the localized alert and
        /// returns true. If the check itself throws, the error label is shown and false is
        /// returned, so btnSubmit_Click goes on to ValidateControls.
        /// </summary>
        private bool CheckForDuplicateViewName(string viewId)
        {
            try
            {
                string viewName = txtViewName.Text.Trim();

                if (viewName.IndexOf("<") != -1)
                    viewName = viewName.Replace("<", "!~!");

                bool errorFlag = ChartView.CheckForDuplicateViewName(viewName, this.ViewListName, viewId);
                if (errorFlag)
                {
                    string errMsg = Utilities.GetLocalizedString("CreateViewPage_ViewNameAlreadyExist");
                    this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForDupliateViewName", "<script language=javascript>alert('" + errMsg + "');</script>");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Server-side checks that return false at the first failure. With 'root node' chosen,
        /// Organization and Person need a root: a resolved account for profiles, text for lists.
        /// Person also needs a person, and Department needs a resolved department. Every
        /// list-source view needs a list URL. The failures not handled by a picker validator raise
        /// an alert.
        /// </summary>
        private bool ValidateControls()
        {
            if (this.rbOrganisation.Checked)
            {
                if (this.rbPeopleExplorerRootNode.Checked && (
                    (this.rBListProfileDataBase.SelectedIndex == 0
                     && this.peopleEditorTreeRootNode.Accounts.Count <= 0)
                    || (this.rBListProfileDataBase.SelectedIndex == 1
                        && string.IsNullOrEmpty(this.txtPeopleRootNode.Text))
                    )
                    )
                {
                    string errMsg = Utilities.GetLocalizedString("CreateViewPage_RootNodeEmpty");
                    this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForPersonEmpty", "<script language=javascript>alert('" + errMsg + "');</script>");
                    return false;
                }
            }
            else if (this.rbPerson.Checked)
            {
                if (this.rBListProfileDataBase.SelectedIndex == 0)
                {
                    // The picker's validator is forced on and must not accept empty input,
                    // whatever state rbOrgHierarchy_CheckedChanged left it in.
                    this.peopleEditorAdmins.AllowEmpty = false;
                    this.peopleEditorAdmins.ValidatorEnabled = true;
                    this.peopleEditorAdmins.Validate();

                    if (!this.peopleEditorAdmins.IsValid)
                    {
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this.txtPeopleEditor.Text))
                    {
                        string errMsg = Utilities.GetLocalizedString("CreateViewPage_PersonEmpty");
                        this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForPersonEmpty", "<script language=javascript>alert('" + errMsg + "');</script>");
                        return false;
                    }

                }

                if (this.rbPeopleExplorerRootNode.Checked && (
                    (this.rBListProfileDataBase.SelectedIndex == 0
                     && this.peopleEditorTreeRootNode.Accounts.Count <= 0)
                    || (this.rBListProfileDataBase.SelectedIndex == 1
                        && string.IsNullOrEmpty(this.txtPeopleRootNode.Text))
                    )
                    )
                {
                    string errMsg = Utilities.GetLocalizedString("CreateViewPage_RootNodeEmpty");
                    this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForRootNodeEmpty", "<script language=javascript>alert('" + errMsg + "');</script>");
                    return false;
                }
            }
            else if (this.rbDepartment.Checked)
            {
                this.entityPickerDept.AllowEmpty = false;
                this.entityPickerDept.Validate();

                if (!this.entityPickerDept.IsValid)
                {
                    return false;
                }
            }

            // Checked for every chart type, after the type-specific checks.
            if (this.rBListProfileDataBase.SelectedIndex == 1 &&
                string.IsNullOrEmpty(this.txtUserInfoListUrl.Text))
            {
                string errMsg = Utilities.GetLocalizedString("CreateViewPage_UserInfoListUrlEmpty");
                this.ClientScript.RegisterStartupScript(this.GetType(), "CheckForUserInfoListUrlEmpty", "<script language=javascript>alert('" + errMsg + "');</script>");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the localized generic error in the label and writes the exception to the trace
        /// log, registering and unregistering the trace provider around each write. The label never
        /// shows exception details.
        /// </summary>
        private void HandleException(Exception ex)
        {
            this.lblExceptionHandlingText.Visible = true;
            this.lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, this.GetType());
            TraceProvider.UnregisterTraceProvider();
        }
    }
}
