/*
 * Renders an organisation chart web part for SharePoint, driven by the view picked from the query
 * string, a person link or the part's default view. CreateChildControls checks the stored licence
 * status and feature activation, then lays out a main table with toolbar menus, an optional search
 * box and result grid, a tree cell and a diagram cell. OnPreRender fills the tree or search grid.
 * The HTML diagram is not built during the page request: a startup script fires an ASP.NET client
 * callback, and RaiseCallbackEvent renders nested tables through BuildBranch and its helpers.
 * Element ids combine the part ID, each node's UniqueLevelId and the prefix constants, linking
 * server markup to the client expand and collapse scripts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.ListView;
using BraleTo.SharePoint.CysaVik.Style;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using BraleTo.SharePoint.CysaVik.Licensing;
using Microsoft.SharePoint.Security;

namespace BraleTo.SharePoint.CysaVik.WebParts
{
    /// <summary>
    /// SilverliteOrgChart web part
    /// </summary>
    [XmlRoot(Namespace = "OrgChart_Webpart")]
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:OrgChart runat=server></{0}:OrgChart>")]
    public class CysaVik : Microsoft.SharePoint.WebPartPages.WebPart, ICallbackEventHandler
    {
        #region Fields

        /// <summary>
        /// Each prefix goes into Utilities.GenerateControlId together with the part ID and a node's
        /// UniqueLevelId. The same id is written on the element and passed in the client onclick
        /// arguments, so a node's expand button, subordinate container and root connector can be
        /// found from one another in the browser.
        /// </summary>
        private const string PREFIX_EXPAND_COLLAPSE = "expand_";
        private const string PREFIX_SUBORDINATE_CONTAINER = "subordinates";
        private const string PREFIX_ROOT_CONNECTOR = "rootConnector";
        private const string PREFIX_PROFILE_IMAGE = "profileImage";
        /// <summary>
        /// The prefix and suffix wrap a script-escaped SIP or email address into the onload handler
        /// of the presence icon that RenderCard writes.
        /// </summary>
        private const string PREFIX_PRESENCE_IMNRC = "javascript:IMNRC_Custom('";
        private const string SUFIX_PRESENCE_IMNRC = "');";

        /// <summary>
        /// Holds the HTML produced by RaiseCallbackEvent until the framework asks for it through
        /// GetCallbackResult. The callback contract calls RaiseCallbackEvent first, so the value
        /// set there is the one returned.
        /// </summary>
        private string ajaxdata;
        /// <summary>
        /// Personalised settings, saved through the ChartSettings property. The instance created
        /// here is what is used when nothing has been stored yet.
        /// </summary>
        private Settings _chartSettings = new Settings();
        /// <summary>
        /// Loaded by GetView both in CreateChildControls and in RaiseCallbackEvent. When it is
        /// null, or IsViewExists is false, no tree, diagram or search result is rendered.
        /// </summary>
        private ChartView _currentView;
        /// <summary>
        /// Created only when the tree is shown and MOSS or a list data source permits it.
        /// OnPreRender and CreateTree check for null or rely on that guard before filling it.
        /// </summary>
        private SPTreeView treeOrgchart;
        /// <summary>
        /// Starts as ID plus "_DiagramCell" and is replaced with the cell's ClientID once the cell
        /// is in the control tree. It is used as the callback context, so the client createDiagram
        /// handler receives the rendered element id.
        /// </summary>
        private string _diagramCellId;
        /// <summary>
        /// Set on every callback from whether the view's SelectFields contain the preferred name.
        /// RenderCard reads it to decide whether to write the name text and link.
        /// </summary>
        private Boolean _isPreferredNameSelected;
        protected Literal _litTrialMessage;
        /// <summary>
        /// Exists only when search is enabled. The Show* properties read its UniqueID to look for
        /// posted search text, so they treat a missing box as "not searching".
        /// </summary>
        private TextBox _txtSearch;
        private ImageButton _imgSearch;
        /// <summary>
        /// Created with both pagers when search is enabled, but added to the page only when
        /// ShowSearchResult holds. Its columns and data are set in OnPreRender.
        /// </summary>
        private SPGridView _gvSearchResults;
        private SPGridViewPager _pagerSearchResultsBottom;
        private SPGridViewPager _pagerSearchResultsTop;
        /// <summary>
        /// Set by AddGridColumns before DataBind, and read during RowDataBound to find where the
        /// name label sits in each row.
        /// </summary>
        private Boolean _isNameFieldSelected;
        /// <summary>
        /// Holds the table returned by the search processor and bound to the grid.
        /// </summary>
        private DataTable _dtSearchResults;
        /// <summary>
        /// Its ClientID is handed to the tree query executors. CreateBottomUpTree writes the
        /// selected node's id into its value.
        /// </summary>
        private HiddenField _hdnSelectedId;
        /// <summary>
        /// Built from the view's data source only in the branch that renders a chart. It is passed
        /// on to every query executor and Diagram.
        /// </summary>
        private DefaultQualifier _qualifier;
        /// <summary>
        /// Assigned by GetSearchTable, so it stays null when search is disabled. The end of
        /// CreateChildControls clears its width.
        /// </summary>
        private Table tblSearchBox;

        /// <summary>
        /// The flag lets a false answer be cached too: without it, a false _isMossInstalled could
        /// not be told apart from "not checked yet".
        /// </summary>
        private bool _isMossInstalledAssigned = false;
        private bool _isMossInstalled = false;

        /// <summary>
        /// Field of style finder
        /// </summary>
        private IStyleFinder _styleFinder = null;

        private List<ColorCode> _nodeStye;
        #endregion

        #region Properties
        /// <summary>
        /// Each access goes straight to LicensingHelper: nothing is cached in this class, so every
        /// read is a fresh read and every assignment stores immediately.
        /// </summary>
        public static ProductStatusInformation StatusInformation
        {
            // Reading the value demands the SharePoint object-model and impersonation permissions
            // from the calling code.
            [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
            [SharePointPermission(SecurityAction.Demand, Impersonate = true)]
            get
            {
                return LicensingHelper.ReadProductStatus();
            }
            set
            {
                LicensingHelper.StoreProductStatus(value);
            }
        }

        /// <summary>
        /// Parses the "viewid" query string on every access. GetView takes a negative result as "no
        /// view id given" and falls back to the part's default view.
        /// </summary>
        private int ViewId
        {
            get
            {
                return Utilities.ConvertStringToInt(Page.Request.QueryString["viewid"]);
            }
        }

        /// <summary>
        /// Gets the diagram mode based on the user's input
        /// </summary>
        private ChartDisplayMode ChartDisplayMode
        {
            get
            {

                // Starts from the saved setting, so without a "mode" parameter the configured mode
                // stands.
                ChartDisplayMode chartDisplayMode = _chartSettings.ChartDisplayMode;
                if (Page.Request.QueryString["mode"] != null)
                {
                    try
                    {
                        // Parsing ignores case, so "?mode=html" selects ChartDisplayMode.HTML.
                        chartDisplayMode = (ChartDisplayMode)Enum.Parse(typeof(ChartDisplayMode), Page.Request.QueryString["mode"], true);
                    }
                    catch (Exception ex)
                    {
                        // An unparsable mode is only logged, and the saved setting is returned
                        // instead.
                        Utilities.LogException(ex, GetType());
                    }
                }
                return chartDisplayMode;
            }
        }

        private bool ShowDiagram
        {
            get
            {
                // All four Show* properties return false without an existing view, and then depend
                // only on display mode, posted search text and the view's flags.
                if (_currentView != null && _currentView.IsViewExists)
                {
                    // Posted search text is read straight from Request.Form under the TextBox's
                    // UniqueID. That gives the same answer whether or not the TextBox has loaded
                    // its posted value yet.
                    bool isSearching = _txtSearch != null && !string.IsNullOrEmpty(Page.Request.Form[_txtSearch.UniqueID]);
                    return ChartDisplayMode == ChartDisplayMode.HTML && !isSearching && _currentView.ShowDiagram &&
                           (WebPartManager.DisplayMode ==
                            WebPartManager.BrowseDisplayMode);
                }

                return false;
            }
        }

        private bool ShowTree
        {
            get
            {
                if (_currentView != null && _currentView.IsViewExists)
                {
                    bool isSearching = _txtSearch != null && !string.IsNullOrEmpty(Page.Request.Form[_txtSearch.UniqueID]);
                    // The tree also appears while searching in Silverlight mode: a search posts
                    // and the mode is not HTML, yet ShowTree still holds when the view enables the
                    // tree.
                    return _currentView.ShowTree && (ChartDisplayMode == ChartDisplayMode.HTML || isSearching) &&
                           (WebPartManager.DisplayMode ==
                            WebPartManager.BrowseDisplayMode);
                }

                return false;
            }
        }

        private bool ShowSearchResult
        {
            get
            {
                if (_currentView != null && _currentView.IsViewExists)
                {
                    bool isSearching = _txtSearch != null && !string.IsNullOrEmpty(Page.Request.Form[_txtSearch.UniqueID]);
                    // Search results need posted text plus either a diagram or a tree enabled in
                    // the view. In HTML mode this excludes ShowDiagram, so the grid replaces the
                    // diagram in the same cell.
                    return isSearching && (_currentView.ShowDiagram || _currentView.ShowTree) &&
                           (WebPartManager.DisplayMode ==
                            WebPartManager.BrowseDisplayMode);
                }

                return false;
            }
        }

        private bool ShowSilverlightChart
        {
            get
            {
                if (_currentView != null && _currentView.IsViewExists)
                {
                    bool isSearching = _txtSearch != null && !string.IsNullOrEmpty(Page.Request.Form[_txtSearch.UniqueID]);
                    // Posted search text switches the Silverlight chart off, and the search grid
                    // takes its place.
                    return ChartDisplayMode == ChartDisplayMode.Silverlight && !isSearching &&
                           (WebPartManager.DisplayMode ==
                            WebPartManager.BrowseDisplayMode);
                }

                return false;
            }
        }

        /// <summary>
        /// Stored in shared personalisation, so every user sees the same settings. The setter
        /// replaces the whole object rather than merging values.
        /// </summary>
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [WebPartStorage(Storage.Shared)]
        [Bindable(true)]
        public Settings ChartSettings
        {
            get { return _chartSettings; }
            set { _chartSettings = value; }
        }
        #endregion

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
        /// <summary>
        /// Builds the control tree in a fixed order. It resolves the view and style finder, adds
        /// the hidden field and the main table, and creates hidden search controls. Then it checks
        /// the licence and the feature, and may stop early with only a message. Finally it adds
        /// menus, the tree or search grid, or registers the diagram callback. Any exception is
        /// logged and replaced by a generic message table.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                // Captured before GetView so the "view not found" branch can tell an explicit but
                // missing view id (above -1) from no id at all.
                int viewId = ViewId;

                ChartDisplayMode chartDisplayMode = ChartDisplayMode;

                // GetView must run first because LoadStyleFinder reads the view's data source and
                // user info list URL.
                _currentView = GetView();
                LoadStyleFinder();

                // A provisional id. It is overwritten with the ClientID once the cell has been
                // added to the control tree.
                _diagramCellId = ID + "_DiagramCell";

                string treeCellId = ID + "_TreeCell";
                // Added before the main table so its ClientID is available to the tree query
                // executors in OnPreRender and TreeNodePopulate.
                _hdnSelectedId = new HiddenField();
                _hdnSelectedId.ID = Utilities.GenerateControlId(ID, "hdnSelectedNode");
                Controls.Add(_hdnSelectedId);

                Table tblMain = new Table();
                tblMain.CellPadding = 0;
                tblMain.CellSpacing = 0;
                tblMain.CssClass = "cc-oc-mainTable ms-WPBorderBorderOnly";
                tblMain.Width = Unit.Percentage(100);
                tblMain.Height = Unit.Percentage(100);
                Controls.Add(tblMain);

                // The search controls are created hidden before the licence check, so the Show*
                // properties can read the textbox's UniqueID. They are made visible only after the
                // licence passes.
                if (_chartSettings.EnableSearchResult)
                {
                    _txtSearch = new TextBox();
                    _txtSearch.ID = "txtSearch";
                    _txtSearch.CssClass = "ms-sbplain cc-oc-ms-sbplain";
                    Controls.Add(_txtSearch);
                    // Later moved into a cell of the search table by GetSearchTable. Adding a
                    // control to a new parent takes it out of its current collection.
                    _imgSearch = new ImageButton();
                    _imgSearch.ID = "imgSearch";
                    _imgSearch.ImageUrl = "/_layouts/images/gosearch.gif";
                    string validationMessage = Utilities.GetLocalizedString("OrgChart_RequiredSearchText");
                    // The handler returns the result of CCValidateSearchBox. A false return from
                    // an onclick cancels the image button's postback. The localized message is
                    // inserted between double quotes in that call.
                    _imgSearch.Attributes.Add("onClick", "javascript:return CCValidateSearchBox(\"" + _txtSearch.ClientID + "\",\"" + validationMessage + "\");");
                    Controls.Add(_imgSearch);
                    _imgSearch.Visible = false;
                    _txtSearch.Visible = false;
                }

                // The toolbar row is always the first row of the main table. The licence-error
                // paths clear the rows so that only the message is left.
                TableRow tblRowMenu = new TableRow();
                TableCell tblCellMenu = new TableCell();
                tblCellMenu.CssClass = "ms-menutoolbar cc-oc-ms-menutoolbar";
                tblRowMenu.Cells.Add(tblCellMenu);

                tblMain.Rows.Add(tblRowMenu);
                tblRowMenu.Visible = true;

                _litTrialMessage = new Literal();

                // The status is re-evaluated from the two stored timestamps.
                ProductStatusInformation productStatus = LicensingHelper.GetProductStatus(StatusInformation.VerifiedTime, StatusInformation.LicenseLastVerifiedTime);
                if (productStatus == null)
                {
                    // null means the stored status is still fresh: it stands.
                    productStatus = StatusInformation;
                }
                // Non-null here means either a fresh status from GetProductStatus or the
                // still-valid stored one. It is written back so the next request starts from it.
                if (productStatus != null)
                {
                    StatusInformation = productStatus;
                }
                else
                {
                    // Reached when neither a new nor a stored status exists. The part shows a
                    // corrupted-licence banner and records an error status with the current time
                    // as VerifiedTime.
                    _litTrialMessage.Text = "<table cellpadding='3' cellspacing='0'" +
                                            "width='100%' style='color:Red; border: 1px solid red; text-align:center; vertical-align:middle; border-style:solid'>" +
                                            "<tr><td style='text-align:center; padding:5px;'>" +
                                            Utilities.GetLocalizedString("CysaVikLicensing", "msg_Error_License_Corrupted") + "</td></tr></table>" +
                                            "<table cellpadding='0' cellspacing='0' border='0'>" +
                                            "<tr><td height='5px'></td></tr></table>";
                    productStatus = new ProductStatusInformation();
                    productStatus.IsError = true;
                    productStatus.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Error_License_Corrupted");
                    productStatus.LicenseLastVerifiedTime = StatusInformation.LicenseLastVerifiedTime;
                    productStatus.VerifiedTime = DateTime.Now;
                    StatusInformation = productStatus;

                    TableRow tblRow = new TableRow();
                    TableCell tblCell = new TableCell();
                    tblCell.Controls.Add(_litTrialMessage);
                    tblRow.Cells.Add(tblCell);

                    // Clearing the rows drops the toolbar row, so only the banner is rendered. The
                    // early return skips search, tree and diagram setup.
                    tblMain.Rows.Clear();
                    tblMain.Rows.Add(tblRow);
                    return;
                }

                // An error message is shown even when IsError is false. In that case it stays as a
                // warning above a working chart, through the row added below.
                if (!string.IsNullOrEmpty(productStatus.ErrorMessage))
                {
                    _litTrialMessage.Text += "<table cellpadding='3' cellspacing='0'" +
                                             "width='100%' style='color:Red; border: 1px solid red; text-align:center; vertical-align:middle; border-style:solid'>" +
                                             "<tr><td style='text-align:center; padding:5px;'>" + productStatus.ErrorMessage +
                                             "</td></tr></table>" + "<table cellpadding='0' cellspacing='0' border='0'>" +
                                             "</table>";
                }
                // IsError stops rendering in the same way as a missing status, with only the
                // accumulated message left in the table.
                if (productStatus.IsError)
                {
                    if (string.IsNullOrEmpty(productStatus.ErrorMessage))
                    {
                        _litTrialMessage.Text += "<br /><div style='width:100%'>" + productStatus.ErrorMessage + "</div>";
                    }
                    TableRow tblRow = new TableRow();
                    TableCell tblCell = new TableCell();
                    tblCell.Controls.Add(_litTrialMessage);
                    tblRow.Cells.Add(tblCell);

                    tblMain.Rows.Clear();
                    tblMain.Rows.Add(tblRow);
                    return;
                }

                // Any message left at this point is a non-blocking notice, placed in its own row
                // above the chart.
                if (!string.IsNullOrEmpty(_litTrialMessage.Text))
                {
                    TableRow tblRow = new TableRow();
                    TableCell tblCell = new TableCell();
                    tblCell.Controls.Add(_litTrialMessage);
                    tblRow.Cells.Add(tblCell);
                    tblMain.Rows.Add(tblRow);
                }

                // Search becomes visible only after the licence checks have passed.
                if (_imgSearch != null && _txtSearch != null)
                {
                    _imgSearch.Visible = true;
                    _txtSearch.Visible = true;
                }

                // Without the site-collection feature, the part hides the toolbar row and search
                // box, adds the localized notice text and returns before any view content is
                // built.
                if (!CheckFeatureActivation())
                {
                    if (_imgSearch != null && _txtSearch != null)
                    {
                        _imgSearch.Visible = false;
                        _txtSearch.Visible = false;
                    }
                    tblRowMenu.Visible = false;
                    _litTrialMessage.Text += Utilities.GetLocalizedString("CysaVik", "msg_FeatureNotActivated");
                    return;
                }

                string modeLinkText = null;
                if (ShowSilverlightChart)
                {
                    modeLinkText = Utilities.GetLocalizedString("Chart_ModeLink_ToHtml");
                }
                else if (!ShowSearchResult)
                {
                    modeLinkText = Utilities.GetLocalizedString("Chart_ModeLink_ToSilverlight");
                }

                // The search row is created whenever search is enabled. The grid and pagers are
                // only constructed here; they are attached to the diagram cell later, when
                // ShowSearchResult holds.
                if (_chartSettings.EnableSearchResult)
                {
                    TableRow tblModeLinkRow = new TableRow();
                    TableCell tblModeLinkCell = new TableCell();
                    tblModeLinkCell.Height = Unit.Pixel(10);
                    tblModeLinkCell.CssClass = "cc-oc-searchCell";
                    tblModeLinkCell.Controls.Add(GetSearchTable());
                    tblModeLinkRow.Cells.Add(tblModeLinkCell);
                    tblMain.Rows.Add(tblModeLinkRow);
                
                    // Columns are not generated automatically: AddGridColumns defines them in
                    // OnPreRender to match the view's fields.
                    _gvSearchResults = new SPGridView();
                    _gvSearchResults.ID = "gvSearchResults";
                    _gvSearchResults.AutoGenerateColumns = false;
                    _gvSearchResults.AllowPaging = true;
                    _gvSearchResults.PageSize = _chartSettings.SearchResultPageSize;
                    _gvSearchResults.AllowFiltering = false;
                    _gvSearchResults.AllowSorting = true;
                    // The handler rewrites presence icons and image sizes on each data row after
                    // binding.
                    _gvSearchResults.RowDataBound += gvSearchResults_RowDataBound;

                    // Two pagers, above and below the grid. Both are linked to the grid by its ID
                    // when they are added.
                    _pagerSearchResultsBottom = new SPGridViewPager();
                    _pagerSearchResultsBottom.ID = "pagerSearchResultsBottom";
                     _pagerSearchResultsTop = new SPGridViewPager();
                    _pagerSearchResultsTop.ID = "pagerSearchResultsTop";
                }

                // The chart table holds the tree cell and the diagram cell side by side in one
                // row. Its ClientID is the print target when the settings include the tree.
                TableRow tblRowChart = new TableRow();
                TableCell tblCellChart = new TableCell();
                Table tblChart = new Table();
                tblChart.ID = "tblChart";
                tblChart.CssClass = "cc-oc-ms-chartTable";
                tblCellChart.Controls.Add(tblChart);
                tblRowChart.Cells.Add(tblCellChart);
                tblMain.Rows.Add(tblRowChart);

                // The tree cell always exists, so later code can add to it, but it joins the row
                // only when ShowTree holds.
                TableCell tblTreeCell = new TableCell();
                TableCell tblDiagramCell = null;

                // Three outcomes: an existing view builds the chart cells; an explicit view id
                // that was not found shows a message; no view at all shows a hint with an optional
                // create-view link.
                if (_currentView != null && _currentView.IsViewExists)
                {
                    // If MOSS user profile service isn't installed and the data source is this one, show in SharePoint group. When MOSS is not installed, support displaying of chart but unsupport displaying of Search and Tree
                    if (!IsMossInstalled && _currentView.DataSource == UserDataSource.UserProfile)
                    {
                        // The message goes into the diagram cell. No tree or search controls are
                        // created on this path.
                        Table tblMessage = GetMessageTable(Utilities.GetLocalizedString("Orgchart_CannotShowUserProfiles"), false);
                        tblDiagramCell = new TableCell();
                        tblDiagramCell.Controls.Add(tblMessage);
                        tblDiagramCell.CssClass = "cc-oc-noBorder";
                        tblDiagramCell.HorizontalAlign = HorizontalAlign.Center;
                        tblDiagramCell.ID = _diagramCellId;

                        TableRow tblDiagramRow = new TableRow();
                        tblDiagramRow.Controls.Add(tblDiagramCell);
                        tblChart.Rows.Add(tblDiagramRow);
                    }
                    else // Moss Installed or The orgnizational chart is created from SharePoint List
                    {
                        // The qualifier is only created here, on the path where chart content can
                        // render.
                        _qualifier = new DefaultQualifier(_currentView.DataSource);

                        tblChart.CellPadding = 0;
                        tblChart.CellSpacing = 0;
                        tblChart.BorderStyle = BorderStyle.None;
                        tblChart.Width = Unit.Percentage(100);
                        tblChart.Height = Unit.Percentage(100);

                        TableRow tblDataRow = new TableRow();

                        // Cells are added in order, so the tree always sits left of the diagram.
                        if (ShowTree)
                        {
                            tblTreeCell.ID = treeCellId;
                            tblTreeCell.CssClass = "cc-oc-treeCell";
                            tblDataRow.Cells.Add(tblTreeCell);
                        }

                        // The one diagram cell hosts the search grid, the HTML diagram or the
                        // Silverlight chart. Which one it gets is decided after
                        // base.CreateChildControls.
                        if (ShowDiagram || ShowSearchResult || ShowSilverlightChart)
                        {
                            tblDiagramCell = new TableCell();
                            tblDiagramCell.ID = _diagramCellId;
                            tblDiagramCell.CssClass = "cc-oc-diagramCell ms-WPBorderBorderOnly";
                            // For the HTML diagram the cell starts with an image. The real chart
                            // comes from the client callback, whose createDiagram handler is given
                            // this cell's id.
                            if(ShowDiagram)
                            {
                             tblDiagramCell.Text = "<img src=\"/_layouts/images/ewr133.gif\" width\"150px\" />";
                            }
                            tblDataRow.Cells.Add(tblDiagramCell);
                        }

                        tblChart.Rows.Add(tblDataRow);
                    }
                }
                else if (viewId > -1)
                {
                    Table tblMessage = GetMessageTable(Utilities.GetLocalizedString("CreateViewPage_ViewNotFound"), false);
                    tblDiagramCell = new TableCell();
                    tblDiagramCell.Controls.Add(tblMessage);
                    tblDiagramCell.CssClass = "cc-oc-noBorder";
                    tblDiagramCell.HorizontalAlign = HorizontalAlign.Center;
                    tblDiagramCell.ID = _diagramCellId;

                    TableRow tblDiagramRow = new TableRow();
                    tblDiagramRow.Controls.Add(tblDiagramCell);
                    tblChart.Rows.Add(tblDiagramRow);
                }
                else
                {
                    // The site root and the current page URL are mapped to the alternate access
                    // URL of the current request. The create-view link then uses the host the user
                    // browsed with, and the page URL is passed as the return source.
                    string returnUrl =                        SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();
                    string returnUrl2 =                        SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();
                    string createViewLink =
                        returnUrl +
                        (returnUrl.EndsWith("/") ? "" : "/") +
                        "_layouts/CysaVik/Pages/CCCreateView.aspx?source=" + Utilities.UrlKeyValueEncode(returnUrl2) + "&wpid=" + ID;
                    string createViewLinkHtml = string.Empty;
                    // The create-view link appears only for users who may add list items; others
                    // see just the hint text.
                    if (UserPermissionVerifier.CheckAddListItemPermission())
                    {
                        createViewLinkHtml = " <a href='" + createViewLink +
                                                 "'>" +
                                                 Utilities.GetLocalizedString("Orgchart_CreateView") +
                                                 "</a>";
                    }
                    string createSettingsMessage = "<img src='/_layouts/Images/CysaVik/FilterInfo.gif' alt='Info' /> " + Utilities.GetLocalizedString("Orgchart_SetDefaultViewMessage") +
                                                   createViewLinkHtml;
                    tblDiagramCell = new TableCell();
                    tblDiagramCell.Text = createSettingsMessage;
                    tblDiagramCell.CssClass = "cc-oc-noBorder";
                    tblDiagramCell.HorizontalAlign = HorizontalAlign.Center;
                    tblDiagramCell.ID = _diagramCellId;

                    TableRow tblDiagramRow = new TableRow();
                    tblDiagramRow.Controls.Add(tblDiagramCell);
                    tblChart.Rows.Add(tblDiagramRow);
                }
                // The base call comes after the tree is built. From here on the diagram cell sits
                // in the control tree, so its ClientID carries the naming-container prefixes that
                // appear in the rendered HTML.
                base.CreateChildControls();

                // Only the rendered ClientID matches what the browser sees. Callbacks and the
                // print menu look the cell up by this value.
                if (tblDiagramCell != null)
                {
                    _diagramCellId = tblDiagramCell.ClientID;
                }

                // The print target is the whole chart table, tree included, when the setting asks
                // for it; otherwise it is only the diagram cell.
                if (_chartSettings.ShowToolBar)
                {
                    if (_chartSettings != null && _chartSettings.IncludeTreeForPrinting)
                    {
                        tblCellMenu.Controls.Add(GetMenuTable(tblChart.ClientID));
                    }
                    else
                    {
                        tblCellMenu.Controls.Add(GetMenuTable(_diagramCellId));
                    }
                }
                else
                {
                    // With the toolbar off, the empty menu cell is shrunk to zero height and font
                    // size rather than removed, so the row structure stays the same.
                    tblCellMenu.Height = Unit.Pixel(0);
                    tblCellMenu.Font.Size = FontUnit.Point(0);
                }

                if(_currentView != null && _currentView.IsViewExists)
                {
                     //When MOSS is installed, only people table is supported, not include user profile service OR Data source is gotten from list
                    if (IsMossInstalled || _currentView.DataSource == UserDataSource.SharePointList)
                    {
                        // The tree gets populate-on-demand nodes: TreeNodePopulate fills children
                        // later, while OnPreRender adds the first nodes through CreateTree or
                        // CreateBottomUpTree.
                        if (ShowTree)
                        {
                            HtmlGenericControl divTreeContainer = new HtmlGenericControl("DIV");
                            divTreeContainer.Attributes.Add("class",
                                                            "cc-oc-treeContainer ms-navSubMenu2 zz2_QuickLaunchMenu_8 ms-WPBorderBorderOnly");

                            treeOrgchart = new SPTreeView();
                            treeOrgchart.TreeNodePopulate += treeOrgchart_TreeNodePopulate;
                            treeOrgchart.ShowLines = true;
                            // Line images come from the site collection's layouts folder. A slash
                            // is added only when the site URL lacks a trailing one.
                            treeOrgchart.LineImagesFolder = SPContext.Current.Site.Url +
                                                            (SPContext.Current.Site.Url.EndsWith("/") ? "" : "/") +
                                                            "_layouts/Images/CysaVik/Tree";
                            treeOrgchart.CssClass = "cc-oc-tree";

                            divTreeContainer.Controls.Add(treeOrgchart);
                            tblTreeCell.Controls.Add(divTreeContainer);
                        }

                        // Search results replace the diagram. The pagers are tied to the grid by
                        // its ID, not by ClientID.
                        if (ShowSearchResult)
                        {
                            tblDiagramCell.Attributes.Add("style", "TEXT-ALIGN: center");
                            _pagerSearchResultsTop.GridViewId = _gvSearchResults.ID;
                            tblDiagramCell.Controls.Add(_pagerSearchResultsTop);
                            tblDiagramCell.Controls.Add(_gvSearchResults);
                            _pagerSearchResultsBottom.GridViewId = _gvSearchResults.ID;
                            tblDiagramCell.Controls.Add(_pagerSearchResultsBottom);
                        }
                        else if (ShowDiagram)
                        {
                            // The operation string carries CreateDiagram and "1".
                            // RaiseCallbackEvent passes the parsed ParentLevelUniqueId to
                            // CreateDiagram, which reads it as a number.
                            OperationParser parser = new OperationParser(CallbackOperation.CreateDiagram, "1");
                            string script = Page.ClientScript.GetCallbackEventReference(this,
                                                                                        "'" + parser.ToString() + "'",
                                                                                        "createDiagram", "'" +
                                                                                        _diagramCellId + "'", true);
                            // The callback script uses single quotes for its arguments, so it fits
                            // inside the double-quoted setTimeout string. The 100 ms delay starts
                            // the request after page load.
                            string startUpScript = "setTimeout(\"" + script + "\", 100);";
                            // The key includes the part ID, so each org chart part on a page
                            // registers its own startup callback and none replaces another's.
                            Page.ClientScript.RegisterStartupScript(GetType(), ID + "_CreateDiagram", startUpScript,
                                                                    true);
                        }
                    }
                }

                // Clears the width on the search table so it sizes to its content.
                if (tblSearchBox != null)
                {
                    tblSearchBox.Width = Unit.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building controls is logged, and a bordered generic error
                // table is appended to the part.
                Utilities.LogException(ex, typeof(CysaVik));
                ShowUnknowMessage();
            }
        }

        /// <summary>
        /// Load style finder
        /// </summary>
        private void LoadStyleFinder()
        {
            // Without an existing view, _styleFinder stays null. The rendering paths that use it
            // run only when a view exists.
            if (_currentView != null && _currentView.IsViewExists)
            {
                _styleFinder = StyleFinderFactory.GetStyleFinder(_currentView.DataSource);
                _styleFinder.Parameters["UserInfoListUrl"] = _currentView.UserInfoListUrl;
            }
        }

        
        /// <summary>
        /// Create edit panel
        /// </summary>
        public override ToolPart[] GetToolParts() {
            // The array order sets the order of the tool pane sections: product info first, then
            // the org chart settings, the custom properties and finally the standard web part
            // properties.
            ToolPart[] toolparts = new ToolPart[4];
            WebPartToolPart wptp = new WebPartToolPart();
            CustomPropertyToolPart custom = new CustomPropertyToolPart();
            OrChartToolPart customToolPart = new OrChartToolPart();
            ProductInfoToolPart infoToolPart = new ProductInfoToolPart();

            customToolPart.Wrap = true;

            // Wrap is set on the org chart tool part before it takes its place in the array.
            toolparts[0] = infoToolPart;
            toolparts[1] = customToolPart;
            toolparts[2] = custom;
            toolparts[3] = wptp;
            return toolparts;
        }

        
        /// <summary>
        /// Create pre render part
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // The base call runs first, then the tree and grid are filled late in the lifecycle,
            // after events and posted values have been handled.
            base.OnPreRender(e);

            try
            {
                //When MOSS is installed, only people table is supported, not include user profile service
                // Nothing to fill when the licence or feature check stopped the part before its view and tree.
                if (_currentView != null && (IsMossInstalled || _currentView.DataSource == UserDataSource.SharePointList))
                {
                    // An "email" query parameter means a person link. The tree is then built
                    // upward from that person, with the path to them opened, instead of from the
                    // roots.
                    if (ShowTree && !ShowSearchResult && treeOrgchart != null)
                    {
                        // Without "email" the ordinary top-down tree is built.
                        if (Page.Request.QueryString["email"] == null)
                        {
                            CreateTree();
                        }
                        else
                        {
                            CreateBottomUpTree();
                        }
                    }

                    // Columns and the data source must be set before DataBind. RowDataBound then
                    // reads _isNameFieldSelected, which AddGridColumns has just set.
                    if (ShowSearchResult && _gvSearchResults != null)
                    {
                        AddGridColumns();
                        _gvSearchResults.DataBind();
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof (CysaVik));
                //Add check for manager property not existing.
                if (!FieldCollection.CheckOrgChartManagerPropertyExists())
                {
                    //Manager property is missing
                    ShowUnknowMessage("Orgchart_PropertyDoesNotExists");
                }
                else
                {
                    ShowUnknowMessage();
                }
            }
            try
            {
                // The script is loaded from a language folder named by the UI culture's LCID; for
                // example LCID 1033 gives /_layouts/1033/CysaVikScript.js.
                ScriptLink script = new ScriptLink();
                script.Language = "javascript";
                // Any failure here is only logged at high severity, naming the expected script
                // path, and the part still renders.
                script.AppRelativeTemplateSourceDirectory = "/_layouts/" +
                                                            Thread.CurrentThread.CurrentUICulture.LCID + "/";
                script.Name = "CysaVikScript.js";
                Controls.Add(script);
            }
            catch (Exception)
            {
                string error = string.Format(Utilities.GetLocalizedString("OrgChart_FileMissing"),
                                                                          "/_layouts/" +
                                                                          Thread.CurrentThread.CurrentUICulture.LCID +
                                                                          "/CysaVikScript.js");
                Utilities.LogException(TraceSeverity.High, error, GetType());
            }

            // Declared outside the try so the catch can name the URL in its log entry. It is still
            // null if GetCssUrl itself threw.
            string cssUrl = null;
            try
            {
                // The stylesheet link goes into the page header, so Page.Header must exist (a head
                // element with runat=server).
                cssUrl = GetCssUrl();
                HtmlLink link = new HtmlLink();
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("href", cssUrl);
                Page.Header.Controls.Add(link);
            }
            catch (Exception)
            {
                string error = string.Format(Utilities.GetLocalizedString("OrgChart_FileMissing"), cssUrl);
                Utilities.LogException(TraceSeverity.High, error, GetType());
            }
        }

        /// <summary>
        /// Get CSS URL
        /// </summary>
        private string GetCssUrl()
        {
            // A configured CssLocation always wins; otherwise the packaged stylesheet URL under
            // _layouts is used.
            string cssUrl;
            if (_chartSettings != null && !string.IsNullOrEmpty(_chartSettings.CssLocation))
            {
                cssUrl = _chartSettings.CssLocation;
            }
            else
            {
                cssUrl = "/_layouts/CysaVik/Style/CysaVik.css";
            }
            return cssUrl;
        }

        private string GetCssPath()
        {

            // Uses the same configured location as GetCssUrl, but the default is a physical file
            // path under the layouts folder rather than a URL. The save-as-image menu item passes
            // it on.
            string csspath;
            if (_chartSettings != null && !string.IsNullOrEmpty(_chartSettings.CssLocation))
            {
                csspath = _chartSettings.CssLocation;
            }
            else
            {
                // The path is built from Utilities.GetLayoutsPhysicalPath plus the relative
                // folder, using backslash separators.
                csspath = Utilities.GetLayoutsPhysicalPath() + "\\CysaVik\\Style\\CysaVik.css";
            }
            return csspath;
        }


        #region ListView
        protected void treeOrgchart_TreeNodePopulate(object sender, TreeNodeEventArgs e)
        {
            try
            {
                // The node's Value is passed as the account whose direct children are fetched.
                // ConstructSelectedNodeTree leaves out the root, so only children come back.
                TreeNodeCollection nodes = ConstructSelectedNodeTree(e.Node.Value);
                if (nodes != null)
                {
                    foreach (TreeNode node in nodes)
                    {
                        e.Node.ChildNodes.Add(node);
                    }
                }

                // A node with no children is marked expanded, so it is no longer shown as
                // collapsed.
                if (nodes == null || nodes.Count == 0)
                {
                    e.Node.Expanded = true;
                }
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof(CysaVik));
                ShowUnknowMessage();
            }
        }
        #endregion

        protected void gvSearchResults_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            
            // Only data rows are changed; header, footer and pager rows pass through.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
  
               // The control paths below follow the column order from AddGridColumns. With profile
               // images, column 0 holds the picture, so the name label is in cell 1.
               if(_currentView.ShowOnlinePrsnList)
                {
                    Label lblName;
                 // with online presence and my site image
                if (_currentView.ShowMySiteImage)
                {
                    
                    // When the preferred name column was added, the label is nested one level
                    // deeper inside the template's container control.
                    if (_isNameFieldSelected)
                    {
                        lblName = (Label)e.Row.Cells[1].Controls[0].Controls[0];
                    }
                    else
                    {
                        lblName = (Label)e.Row.Cells[1].Controls[0];
                    }
                }
                else
                {
                    // Without images, the first column is the presence-and-name template, and its
                    // label is one level down.
                    lblName = (Label)e.Row.Cells[0].Controls[0].Controls[0];
                }
                // The work email of the bound row becomes the sip address for the presence icon.
                DataRowView dataRow = (DataRowView)e.Row.DataItem;

                string sip = dataRow[Constants.PropertyNameWorkEmail].ToString();

                string src = "/_layouts/images/imnhdr.gif";
                    // Element ids come from the row index, so row 3 gives "3_imSpan" and
                    // "3_im,type=smtp". These are unique only within this grid.
                    int intId = e.Row.RowIndex;
                string id = intId.ToString();
                string script = "<SPAN id=\"" + id + "_imSpan\"" +
                                " style=\"width:16 align:left; \">";
                // The sip attribute is HTML-attribute encoded. The IMNRC argument is
                // script-escaped first and then attribute-encoded, because it sits in a JavaScript
                // string inside an HTML attribute.
                string imgTag = "<img border=\"0\" height=12 width=12 " +
                                "src=\"" + src + "\"" +
                                " sip=\"" + HttpUtility.HtmlAttributeEncode(sip) + "\"" +
                                " onload=\"IMNRC('" + HttpUtility.HtmlAttributeEncode(EscapeScriptString(sip)) + "')\"" +
                                " name=\"imnmark\" ShowOfflinePawn=1 " +
                                "id=\"" + id + "_im,type=smtp\">";
                
                string img = script + imgTag + "</SPAN>";
                // The label text is replaced with only the presence markup; whatever text the
                // template put there is dropped.
                lblName.Text = img;
                
                }
                //when show my site image without presence
                if (_currentView.ShowMySiteImage) 
                {
                    // The picture is found by its control id inside the row, and a missing image
                    // control is skipped.
                    Image img = e.Row.FindControl("imgProfilePicture") as Image;
                    if (img != null)
                    {
                        // With aspect ratio kept, a client resize runs 200 ms after load, using
                        // ImageWidth as both the width and height limit. Otherwise the image is
                        // forced to an ImageWidth square.
                        if (_chartSettings.RetainImageAspectRatio)
                        {
                            img.Attributes.Add("onload", "javascript:setTimeout(\"resizeProfileImageCore('" +
                                                         img.ClientID +
                                                         "'," + _currentView.ImageWidth + "," +
                                                         _currentView.ImageWidth + ");\", 200);");
                        }
                        else
                        {
                            img.Width = Unit.Pixel(_currentView.ImageWidth);
                            img.Height = Unit.Pixel(_currentView.ImageWidth);
                        }
                    }
                }
            }
        }

        public string GetCallbackResult()
        {
            // Returns whatever the last RaiseCallbackEvent stored. It is null when the callback
            // left early outside browse mode or named an unknown operation.
            return ajaxdata;
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            // Callbacks render nothing in edit or design display modes, which matches the
            // browse-mode condition in the Show* properties.
            if (WebPartManager.DisplayMode != WebPartManager.BrowseDisplayMode)
                return;
            try
            {
                // The view and style finder are loaded again here, so the callback does not depend
                // on anything set during the request that first rendered the page.
                _currentView = GetView();
                LoadStyleFinder();
                // SelectFields is checked for the preferred-name field before rendering.
                // RenderCard uses the result to decide whether cards carry the name.
                if (_currentView != null && _currentView.IsViewExists && _currentView.SelectFields != null &&
                    _currentView.SelectFields.Contains(Constants.PropertyNamePreferredName))
                {
                    _isPreferredNameSelected = true;
                }
                else
                {
                    _isPreferredNameSelected = false;
                }

                // The operation string is built by the startup script or GenerateOnClickScript.
                // Its operation picks a full diagram or a single node's subordinates.
                OperationParser parser = new OperationParser(eventArgument);
                switch (parser.Operation)
                {
                    case CallbackOperation.CreateDiagram:
                        ajaxdata = CreateDiagram(parser.ParentLevelUniqueId, parser.AccountName);
                        break;
                    case CallbackOperation.ExpandNodeFromServer:
                        ajaxdata = ExpandNode(parser);
                        break;
                }

               
            }
            catch (Exception ex)
            {
                // Failures become a rendered unknown-error table, so the client handler still
                // receives HTML rather than nothing.
                ajaxdata = GetMessageTable(Utilities.GetLocalizedString("Orgchart_UnknownError"),false).RenderControl();
                    Utilities.LogException(ex, typeof(CysaVik));
            }
        }

        private void CreateTree()
        {
            // The callback script is built here and handed to the query executor, along with the
            // hidden field's ClientID and the qualifier.
            string script = Page.ClientScript.GetCallbackEventReference(this,
                                                                        "'{{{{{{1}}}}}}'",
                                                                        "createDiagram", "'" + _diagramCellId + "'",
                                                                        true);
            // The generic factory returns an executor that produces TreeNodes for this view.
            QueryExecutor<TreeNodeCollection> queryExecutor = QueryExecutorFactory<TreeNodeCollection>.CreateQueryExecutor(_currentView, script, _hdnSelectedId.ClientID, _qualifier);
            // Root nodes are included for the initial tree, unlike the on-demand child loads in
            // ConstructSelectedNodeTree.
            queryExecutor.IncludeRootNodes = true;

            string emailAddress = Page.Request.QueryString["email"];

            // The part ID, with special characters replaced by underscores, seeds the nodes'
            // unique level ids, so ids from two parts on one page do not collide.
            queryExecutor.BaseUniqueLevelId = Utilities.ReplaceSpecialCharacters(ID, "_");
            TreeNodeCollection nodes = queryExecutor.Execute();

            // The tree is cleared first so nodes are never added twice if the method runs again.
            treeOrgchart.Nodes.Clear();
            if (nodes != null && nodes.Count > 0)
            {
                foreach (TreeNode node in nodes)
                {
                    treeOrgchart.Nodes.Add(node);
                }
                // The tooltip texts are fixed English strings, not localized.
                treeOrgchart.ExpandImageToolTip = "Expand";
                treeOrgchart.CollapseImageToolTip = "Collapse";
                // ExpandDepth counts levels below the roots: a TreeDepth of 3 gives ExpandDepth 2,
                // so the roots and two levels beneath them open.
                treeOrgchart.ExpandDepth = _currentView.TreeDepth - 1;
                // The first root is expanded explicitly, so it is open even when TreeDepth is 1
                // and ExpandDepth is 0.
                treeOrgchart.Nodes[0].Expand();
                treeOrgchart.NodeStyle.CssClass = "cc-oc-treeNode";
            }
            else
            {
                // An empty result hides the tree and puts a message in the tree's container
                // instead.
                treeOrgchart.Visible = false;
                treeOrgchart.Parent.Controls.Add(GetMessageTable(Utilities.GetLocalizedString("OrgChart_Msg_EmptyTree"), false));
            }
        }

        private void CreateBottomUpTree()
        {
            // Uses the same populate handler and line images as CreateChildControls, so on-demand
            // loading and drawing match the top-down tree.
            treeOrgchart.TreeNodePopulate += treeOrgchart_TreeNodePopulate;
            treeOrgchart.ShowLines = true;
            treeOrgchart.LineImagesFolder = SPContext.Current.Site.Url +
                                            (SPContext.Current.Site.Url.EndsWith("/") ? "" : "/") +
                                            "_layouts/Images/CysaVik/Tree";

            string script = Page.ClientScript.GetCallbackEventReference(this,
                                                                        "'{{{{{{1}}}}}}'",
                                                                        "createDiagram", "'" + _diagramCellId + "'",
                                                                        true);
            // The bottom-up executor starts from the person given in the query string and reports
            // which node is selected.
            QueryExecutorBottomUp queryExecutor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(_currentView, script, _qualifier);
            queryExecutor.SelectedNodeHiddenTextBoxId = _hdnSelectedId.ClientID;
            queryExecutor.BaseUniqueLevelId = Utilities.ReplaceSpecialCharacters(ID, "_");
            TreeNodeCollection nodes = queryExecutor.Execute();

            treeOrgchart.Nodes.Clear();
            // The selected node id is kept in the hidden field, so the client can find the node
            // that was linked to.
            _hdnSelectedId.Value = queryExecutor.SelectedNodeId;
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    treeOrgchart.Nodes.Add(node);
                }
                treeOrgchart.ExpandImageToolTip = "Expand";
                treeOrgchart.CollapseImageToolTip = "Collapse";
                // Everything starts collapsed; only the path to the selected node is opened below.
                treeOrgchart.ExpandDepth = 0;

                if (treeOrgchart.SelectedNode != null)
                {
                    // The ValuePath is split into its segments and the prefixes are rebuilt one by
                    // one. For "a/b/c", first "a" and then "a/b" are expanded, while the selected
                    // node "c" stays as it is.
                    string[] nodeIds = treeOrgchart.SelectedNode.ValuePath.Split('/');
                    StringBuilder nodeId = new StringBuilder();
                    for (int i = 0; i < nodeIds.Length; i++)
                    {
                        nodeId.Append(nodeIds[i]);
                        // The last segment is the selected node itself, which is not expanded.
                        if (i != nodeIds.Length - 1)
                        {
                            TreeNode node = treeOrgchart.FindNode(nodeId.ToString()); 
                            node.Expand();
                        }
                        nodeId.Append(treeOrgchart.PathSeparator);
                    }
                }
            }
            else
            {
                // No result hides the tree and shows the empty-tree message in its container.
                treeOrgchart.Visible = false;
                treeOrgchart.Parent.Controls.Add(GetMessageTable(Utilities.GetLocalizedString("OrgChart_Msg_EmptyTree"), false));
            }
        }

        private string CreateDiagram(string eventArgument, string accountName)
        {
            StringBuilder output = new StringBuilder();
            try
            {
                // Without a view, the callback returns the set-default-view message instead of a
                // chart.
                if (_currentView == null || !_currentView.IsViewExists)
                {
                    output.Append(GetMessageTable(Utilities.GetLocalizedString("Orgchart_SetDefaultViewMessage"), false).RenderControl());
                }
                else
                {
                    // The argument is parsed as an integer and raised by one, so "1" becomes 2. A
                    // non-numeric value throws and ends in the catch below.
                    int level = int.Parse(eventArgument);
                    level++;
                    OperationParser parser = new OperationParser(CallbackOperation.ExpandNodeFromServer, level.ToString());
                    List<string> excludeArray = new List<string>();
                    // The exclusion list comes from the profile-users setting or the list-users
                    // setting, depending on the data source. An empty setting leaves the list
                    // empty.
                    if (_currentView.DataSource == UserDataSource.UserProfile)
                    {
                        if (!string.IsNullOrEmpty(_chartSettings.WarningMessageProfileUsers))
                        {
                            excludeArray = Utilities.ExcludeNameArray(_chartSettings.WarningMessageProfileUsers);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(_chartSettings.WarningMessageListUsers))
                        {
                            //Modification made to send message in comma separated or semicolon separated format.
                            if (_chartSettings.WarningMessageListUsers.Contains(";"))
                            {
                                // Semicolons become commas so both separators are accepted. The
                                // replacement is written back into the in-memory settings object.
                                _chartSettings.WarningMessageListUsers = _chartSettings.WarningMessageListUsers.Replace(';', ',');    
                            }
                            excludeArray = Utilities.ExcludeNameArray(_chartSettings.WarningMessageListUsers);
                        }
                    }

                        // A non-empty account name centres the diagram on that person; without
                        // one, the default diagram for the view is built.
                        Diagram diagram = null;
                        if(!string.IsNullOrEmpty(accountName))
                        {
                            diagram = new Diagram(_currentView, accountName, excludeArray, _qualifier, this._styleFinder.GetFieldCollection());
                        }
                        else
                        {
                            diagram = new Diagram(_currentView, excludeArray, _qualifier, this._styleFinder.GetFieldCollection());
                        }
                        // Only a non-empty TreeCollection is rendered; otherwise the empty-diagram
                        // message is returned.
                        if (diagram != null && diagram.TreeCollection != null && diagram.TreeCollection.Count > 0)
                        {
                            using (StringWriter writer = new StringWriter(output))
                            {
                                using (HtmlTextWriter textWriter = new HtmlTextWriter(writer))
                                {
                                    //Display error message string for user
                                    if (_chartSettings.EnableFriendlyErrorMessage && diagram.HierarchyError != null &&
                                        diagram.HierarchyError.IsError && !string.IsNullOrEmpty(diagram.HierarchyError.ErrorMessage))
                                    {
                                        // When friendly errors are enabled and the hierarchy
                                        // reports an error with text, a one-cell error table and a
                                        // separator table come before the chart.
                                        textWriter.AddTableAtributes("0", "0");
                                        textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-errorTable");
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                        textWriter.Write(diagram.HierarchyError.ErrorMessage);
                                        textWriter.RenderEndTag();
                                        textWriter.RenderEndTag();
                                        textWriter.RenderEndTag();

                                        textWriter.AddTableAtributes("0", "0", "0","100%");
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                                        textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-separatorCell");
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                        textWriter.RenderEndTag();
                                        textWriter.RenderEndTag();
                                        textWriter.RenderEndTag();
                                    }

                                    // All root nodes sit in one table row, one top-aligned cell
                                    // each, so several roots are laid out side by side.
                                    textWriter.AddTableAtributes("0", "0", "0","100%");
                                    textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                                    textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                                    // Each root is rendered with its whole loaded subtree through
                                    // BuildBranch.
                                    foreach (ProfileNode node in diagram.TreeCollection)
                                    {
                                        textWriter.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "top");
                                        textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                        BuildBranch(node, _currentView, textWriter);
                                        textWriter.RenderEndTag();
                                    }
                                    textWriter.RenderEndTag();
                                    textWriter.RenderEndTag();
                                }
                            }
                        }
                        else
                        {
                            // An empty diagram still returns HTML, so the client always has
                            // something to place in the cell.
                            output.Append(GetMessageTable(Utilities.GetLocalizedString("OrgChart_Msg_EmptyDiagram"), false).RenderControl());
                        }
                }
            }
            
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof(CysaVik));
                // After a failure, the check for the manager property decides which message is
                // returned: missing property or unknown error.
                if (!FieldCollection.CheckOrgChartManagerPropertyExists())
                {
                    return GetMessageTable(Utilities.GetLocalizedString("Orgchart_PropertyDoesNotExists"),false).RenderControl();
                }
                else
                {
                    return GetMessageTable(Utilities.GetLocalizedString("Orgchart_UnknownError"),false).RenderControl();
                }
            }
            return output.ToString();
        }

    
       
        private void BuildBranch(ProfileNode node, ChartView view, HtmlTextWriter textWriter)
        {
            // Builds one root's block: a row with the root card, then a row holding its
            // subordinates container, then the table is closed.
            textWriter.AddTableAtributes("0", "0", "0");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // For first level tree, if group contains one people
            //then display on the left side to save space (versus horizontal center alignment)
            if (node.Subordinates != null && node.Subordinates.Count == 1)
            {
                // A root with exactly one subordinate is aligned left instead of centred, keeping
                // a single chain compact.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            }
            else
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            RenderNode(textWriter, node, false, false);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // With DiagramDepth 1 no subordinates are rendered, but an empty container row with
            // the node's container id is still written. The root's expand callback fills it later.
            if (_currentView.DiagramDepth == 1)
            {
                // The id is set before RenderBeginTag, so it lands on the tr that the client
                // script shows, hides or fills.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_SUBORDINATE_CONTAINER));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
            }
            else if (node.Subordinates != null && node.Subordinates.Count > 0)
            {
                // With a deeper diagram and loaded subordinates, they are rendered inside the
                // container row as a horizontal second level.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_SUBORDINATE_CONTAINER));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                BuildSecondLevelTree(textWriter, node.Subordinates);
                textWriter.RenderEndTag();

                textWriter.RenderEndTag();
            }

            // Closes the table opened at the start; the two rows were closed above.
            textWriter.RenderEndTag();
        }

        private void BuildSecondLevelTree(HtmlTextWriter textWriter, ProfileNodeCollection nodes)
        {
            // Renders level-1 siblings side by side. Each sibling sits in its own cell, holding
            // its card with a connector line, an expand row and a container row for its own
            // subordinates.
            textWriter.AddTableAtributes("0", "0", "0");
            // A lone sibling gets its own CSS class. Its line cell is hidden further down, so no
            // horizontal connector is drawn.
            if (nodes.Count == 1)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-node-level-1-singleSibling");
            }
            // The small table width lets the cells below size the table instead.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "10px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // i and count mark the first and last sibling for the connector drawing in RenderNode
            // and for the line image choice.
            int i = 0;
            int count = nodes.Count;
            foreach (ProfileNode node in nodes)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                textWriter.AddTableAtributes("0", "0", "0", "100%");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                // The first/last flags tell RenderTopConnectorCells which half of the horizontal
                // bus line to leave out.
                RenderNode(textWriter, node, (i == 0), i == (count - 1));
                textWriter.RenderEndTag();
                // With only one sibling the line cell is hidden, matching the hidden top
                // connectors for a single child.
                if (nodes.Count == 1)
                {
                    textWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                }
                textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                // The very large width makes the line cell take all space left in the sibling's
                // table, so the stretched line reaches the next sibling.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "50000px");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "LinkLine");
                // The last sibling gets a blank image, so the horizontal line stops there.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                        i == count - 1
                                            ? "/_layouts/Images/CysaVik/Blank.gif"
                                            : "/_layouts/Images/CysaVik/Line.png");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();

                // The expand row comes between the card and the container, so the button sits
                // under the card.
                RenderSecondLevelExpandRow(textWriter, node);

                // The container row is written even without subordinates. An expand callback for a
                // node at the depth limit needs this id as the target for its result.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id, Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_SUBORDINATE_CONTAINER));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                // Third-level nodes are stacked vertically inside this container rather than
                // spread out horizontally.
                if (node.Subordinates != null && node.Subordinates.Count > 0)
                {
                    BuildThirdLevelTree(textWriter, node.Subordinates);
                }
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();

                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
                i++;
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void BuildThirdLevelTree(HtmlTextWriter textWriter, ProfileNodeCollection nodes)
        {
            // Stacks level-2 nodes in one column, one row per node. Each row holds a full-width
            // table filled by BuildVerticalTree.
            textWriter.AddTableAtributes("0", "0", "0");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            int i = 0;
            int count = nodes.Count;
            // First and last positions are passed down, so the last node in the column gets no
            // vertical line below it.
            foreach (ProfileNode node in nodes)
            {
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                textWriter.AddTableAtributes("0", "0", "0", "100%");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                // BuildVerticalTree writes rows into the table opened just above; the table and
                // its surrounding cell and row are closed afterwards.
                BuildVerticalTree(textWriter, node, (i == 0), i == (count - 1));

                textWriter.RenderEndTag();

                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
                i++;
            }
            textWriter.RenderEndTag();
        }

        private void BuildVerticalTree(HtmlTextWriter textWriter, ProfileNode nodeLevelN, bool isFirstNode, bool isLastNode)
        {
            // Writes one node as three rows: its card, its expand row and a container row. The
            // container holds deeper subordinates via BuildNLevelTree, which calls back into this
            // method for each child.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            RenderNode(textWriter, nodeLevelN, isFirstNode, isLastNode);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // Third level node or above
            RenderThirdAndAboveLevelExpandRow(textWriter, isLastNode, nodeLevelN);

            // An empty container is hidden but still rendered with its id, so a later expand
            // callback can fill it and the client can show it.
            if (nodeLevelN.Subordinates == null || nodeLevelN.Subordinates.Count == 0)
            {
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }

            // The id joins this row to the node's expand button through the shared UniqueLevelId.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                    Utilities.GenerateControlId(ID, nodeLevelN.UniqueLevelId,
                                                                PREFIX_SUBORDINATE_CONTAINER));
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            // Recursion stops where the loaded data has no subordinates, so its depth follows the
            // depth of the Diagram data.
            if (nodeLevelN.Subordinates != null && nodeLevelN.Subordinates.Count > 0)
            {
                BuildNLevelTree(textWriter, nodeLevelN.Subordinates, isLastNode);
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void BuildNLevelTree(HtmlTextWriter textWriter, ProfileNodeCollection nodes, bool isLastNode)
        {
            // Lays out a node's children indented to the right. The left link cells carry the
            // parent's own sibling line down past the children.
            textWriter.AddTableAtributes("0", "0", "0", "100%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // isLastNode describes the parent. A last parent gets a blank image here, because no
            // further sibling of the parent lies below.
            RenderLeftLinkCells(textWriter, isLastNode);

            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddTableAtributes("0", "0", "0", "100%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            int i = 0;
            int count = nodes.Count;
            // Each child becomes rows of the inner table, with its own first/last flags.
            foreach (ProfileNode node in nodes)
            {
                BuildVerticalTree(textWriter, node, i == 0, i == (count - 1));
                i++;
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private string ExpandNode(OperationParser operationParser)
        {
            List<string> excludeArray;
            // Missing warning settings become empty strings, and semicolons become commas; unlike
            // CreateDiagram, the settings object is left unchanged.
            if (_currentView.DataSource == UserDataSource.UserProfile)
            {
                excludeArray = Utilities.ExcludeNameArray(_chartSettings.WarningMessageProfileUsers ?? string.Empty);
            }
            else
            {
                excludeArray = Utilities.ExcludeNameArray((_chartSettings.WarningMessageListUsers ?? string.Empty).Replace(';', ','));
            }
            // The Diagram is built for the clicked account and its parent level id, from Level + 1
            // with the further argument 1, so it holds the subordinates that this expand adds.
            Diagram diagram = new Diagram(_currentView,operationParser.AccountName,operationParser.ParentLevelUniqueId, (operationParser.Level + 1), 1,false, excludeArray, _qualifier, this._styleFinder.GetFieldCollection());
                StringBuilder builder = new StringBuilder();
                // Without subordinates the callback returns an empty string, and the container
                // stays empty.
                if (diagram != null && diagram.TreeCollection != null && diagram.TreeCollection.Count > 0)
                {
                    using (StringWriter writer = new StringWriter(builder))
                    {
                        using (HtmlTextWriter textWriter = new HtmlTextWriter(writer))
                        {
                            // The clicked node's level picks the layout matching where the
                            // container sits. Level 0 gets the horizontal second level, level 1
                            // the vertical third level, and deeper levels the indented N-level
                            // with the node's last flag.
                            if (operationParser.Level == 0)
                            {
                                BuildSecondLevelTree(textWriter, diagram.TreeCollection);
                            }
                            else if (operationParser.Level == 1)
                            {
                                BuildThirdLevelTree(textWriter, diagram.TreeCollection);
                            }
                            else
                            {
                                // IsLastNode comes back through the callback, so the parent's
                                // vertical line is drawn or left blank the same way as in the full
                                // render.
                                BuildNLevelTree(textWriter, diagram.TreeCollection, operationParser.IsLastNode);
                            }                            
                        }
                    }
                }
                // Returns the HTML fragment only. The client expandNode handler receives it with
                // the container and button ids from GenerateOnClickScript.
                return builder.ToString();
          
        }

        private TreeNodeCollection ConstructSelectedNodeTree(string selectedNodeAccountName)
        {
            // The same callback script form as CreateTree, so nodes loaded on demand behave like
            // the first nodes.
            string script = Page.ClientScript.GetCallbackEventReference(this,
                                                            "'{{{{{{1}}}}}}'",
                                                            "createDiagram", "'" + _diagramCellId + "'",
                                                            true);
            // The selected node's account is the starting point, and the value 1 is passed
            // alongside the hidden field id and qualifier.
            QueryExecutor<TreeNodeCollection> queryExecutor = QueryExecutorFactory<TreeNodeCollection>
                                                              .CreateQueryExecutor(_currentView, script, 1,
                                                                                   _hdnSelectedId.ClientID,
                                                                                   _qualifier, selectedNodeAccountName);
            
            queryExecutor.BaseUniqueLevelId = Utilities.ReplaceSpecialCharacters(ID, "_");
            // Roots are left out, so only the clicked node's children come back to be added under
            // it.
            queryExecutor.IncludeRootNodes = false;
            return queryExecutor.Execute();
        }

        #region Render table methods

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private Table GetMenuTable(string tblChartId)
        {
            // Lays out the toolbar: actions menu, settings menu, a filler cell, then the
            // right-hand label and the view menu. Menus that come back null are left out.
            Table tblView = new Table();
            tblView.CssClass = "ms-menutoolbar cc-oc-ms-menuToolbar";
            tblView.BorderWidth = 0;
            tblView.CellPadding = 0;
            tblView.CellSpacing = 0;
            tblView.Width = Unit.Percentage(100);
            TableRow tblRow = new TableRow();

            // The action menu's print and save items target the id given here, which is the chart
            // table or the diagram cell.
            ToolBarMenuButton leftActionsMenu = CreateLeftMenuActions(tblChartId);
            TableCell dvActionMenu;

            // A null menu means none of its items apply, and the cell is left out entirely.
            if (leftActionsMenu != null)
            {
                dvActionMenu = new TableCell();
                dvActionMenu.Width = Unit.Pixel(20);
                dvActionMenu.HorizontalAlign = HorizontalAlign.Left;
                dvActionMenu.Controls.Add(leftActionsMenu);
                tblRow.Cells.Add(dvActionMenu);
            }

            // The settings menu exists only for administrators.
            ToolBarMenuButton leftSettingsMenu = CreateLeftMenuSettings(tblChartId);
            TableCell dvSettingMenu;
            if (leftSettingsMenu != null)
            {
                dvSettingMenu = new TableCell();
                dvSettingMenu.Width = Unit.Pixel(20);
                dvSettingMenu.HorizontalAlign = HorizontalAlign.Left;
                dvSettingMenu.Controls.Add(leftSettingsMenu);
                tblRow.Cells.Add(dvSettingMenu);
            }
            // The non-breaking space keeps the filler cell from collapsing, so it pushes the right
            // menu to the far side.
            TableCell tblCellSpace = new TableCell();
            tblCellSpace.Text = "&nbsp;";
            tblRow.Cells.Add(tblCellSpace);

            // The right-hand menu is always present; CreateRightMenu decides which items it holds.
            TableCell tblRightMenuLabel = new TableCell();
            tblRightMenuLabel.Text = Utilities.GetLocalizedString("Orgchart_RightMenu_Title") + "&nbsp;";
            tblRightMenuLabel.HorizontalAlign = HorizontalAlign.Right;
            tblRightMenuLabel.CssClass = "ms-listheaderlabel cc-oc-ms-listheaderlabel";
            tblRow.Cells.Add(tblRightMenuLabel);

            TableCell rightMenubtn = new TableCell();
            rightMenubtn.HorizontalAlign = HorizontalAlign.Right;
            rightMenubtn.Controls.Add(CreateRightMenu());
            rightMenubtn.Width = Unit.Pixel(25);
            tblRow.Cells.Add(rightMenubtn);
            tblView.Rows.Add(tblRow);
            return tblView;
        }

        private void RenderNode(HtmlTextWriter textWriter, ProfileNode node, bool isFirstNode, bool isLastNode)
        {
            textWriter.AddTableAtributes("0", "0", "0");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            // Level-1 nodes that are the only subordinate get their first row hidden, which
            // removes the horizontal connector above a single child.
            if (node.Level == 1 && node.Parent != null && node.Parent.Subordinates != null &&
                node.Parent.Subordinates.Count == 1)
            {
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // Accesskey is the zero member of HtmlTextWriterAttribute, so it stands for "no extra
            // attribute" in the check below. Only the level-1 branch swaps in Colspan, giving the
            // card cell colspan 2 so it spans both connector cells above it.
            HtmlTextWriterAttribute tdAtrribute = HtmlTextWriterAttribute.Accesskey;

            // A root with a manager gets a navigate-up button above its card. RenderNavigateUpCell
            // closes the current row and opens a new one for the card.
            if (node.Level == 0 && !string.IsNullOrEmpty(node.Manager))
            {
                RenderNavigateUpCell(textWriter, node);
            }
            else if (node.Level == 1)
            {
                // The top connectors take up the first row and an extra row. The helper closes
                // both, so a new row is opened next for the card.
                RenderTopConnectorCells(textWriter, isFirstNode, isLastNode, node.Parent != null && node.Parent.Subordinates != null && node.Parent.Subordinates.Count == 1);

                // The card row begins after the connector rows are closed.
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                tdAtrribute = HtmlTextWriterAttribute.Colspan;
            }
            else if (node.Level > 1)
            {
                // Deeper nodes get an elbow connector cell to the left of the card, in the same
                // row.
                RenderLeftConnectorCell(textWriter, isLastNode);
            }

            // A colspan is added only when the level-1 branch changed the attribute from its zero
            // default.
            if (tdAtrribute != 0)
            {
                textWriter.AddAttribute(tdAtrribute, "2");
            }
            if (node.Level == 0)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            }

            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            RenderCard(textWriter, node);
            textWriter.RenderEndTag();

            textWriter.RenderEndTag();

            // Only roots get the expand row and bottom connector; other levels get their expand
            // rows from their builders.
            if (node.Level == 0)
            {
                // At DiagramDepth 1 the root shows a plus button that loads subordinates by
                // callback. The connector below stays hidden until the client shows it.
                if (_currentView.DiagramDepth == 1)
                {
                    RenderRootExpandRow(textWriter, node);
                    RenderBottomConnectorCells(textWriter, node.UniqueLevelId, false);
                }
                else if (node.Subordinates != null && node.Subordinates.Count > 0)
                {
                    // With rendered subordinates, the minus button and a visible connector lead
                    // down to the container.
                    RenderRootExpandRow(textWriter, node);
                    RenderBottomConnectorCells(textWriter, node.UniqueLevelId, true);
                }
            }

            textWriter.RenderEndTag();
        }

        private void RenderCard(HtmlTextWriter textWriter, ProfileNode node)
        {
            // Retrieve colors for different components

            Dictionary<HtmlTextWriterStyle, string> stylableColoredAttributes = _styleFinder.Find(node);

            // The configured width is converted to pixels; for example 5 centimetres becomes 190.
            int peopleCardWidth = ConvertUnitToPixel(_currentView.PeopleCardWidth, _currentView.PeopleCardWidthUnit);

            Alignment imageAlignment = _currentView.ImageAlignment;
            // The width left for text is the card width minus the image width, with a minimum of
            // 1. A 200 px card with 60 px images leaves 140 px; a 50 px card leaves 1 px. The
            // value is only written when IsPCWidthFixed holds, so the 10 below is never emitted.
            int peopleCardWidthWithoutImage;
            if (_currentView.IsPCWidthFixed)
            {
                if (_currentView.ShowMySiteImage)
                {
                    peopleCardWidthWithoutImage = peopleCardWidth - _currentView.ImageWidth;
                    if(peopleCardWidthWithoutImage<=0)
                    { peopleCardWidthWithoutImage = 1; }
                }
                else
                {
                    peopleCardWidthWithoutImage = peopleCardWidth;
                }
            }
            else
            {
                peopleCardWidthWithoutImage = 10;
            }

            
            #region Render Outer Table
            string cssClass;
            // The CSS class depends on the level: a root with a single child, a root, level 1, or
            // any deeper level. The shared " cc-oc-node" class is always appended.
            if (node.Level == 0)
            {
                if (node.Subordinates != null && node.Subordinates.Count == 1)
                {
                    cssClass = "cc-oc-node-root-singleChild";
                }
                else
                {
                    cssClass = "cc-oc-node-root";
                }
            }
            else if (node.Level == 1)
            {
                cssClass = "cc-oc-node-level-1";
            }
            else
            {
                cssClass = "cc-oc-node-level-n";
            }
            cssClass += " cc-oc-node";

            // Determine stylable color for background component
            if (_chartSettings.StylableComponent == PeopleCardComponent.PeopleCard)
            {
                // The whole card gets the style finder's background colour only when the stylable
                // component is the people card and a colour was found.
                if (stylableColoredAttributes!= null && stylableColoredAttributes.Count > 0 &&
                    stylableColoredAttributes.ContainsKey(HtmlTextWriterStyle.BackgroundColor))
                {
                    textWriter.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor,
                                                 stylableColoredAttributes[HtmlTextWriterStyle.BackgroundColor]);
                }
            }

            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");

            

            string mySiteLink;

            // A custom link puts the value of the field named by ApplicationLinkParameter into
            // ApplicationLinkBase followed by "{0}". Otherwise the node's Path field value is
            // used.
            if (_currentView.ApplicationLinkType == ApplicationLinkType.Custom)
            {
                // The provider gets one parameter, so exactly one placeholder is appended to the
                // base.
                IApplicationLinkProvider linkProvider = new DefaultLinkProvider();                
                linkProvider.BaseLink = _chartSettings.ApplicationLinkBase + "{0}";
                linkProvider.Parameters = new string[] { node.FieldValues[_chartSettings.ApplicationLinkParameter] };
                mySiteLink = linkProvider.GetLink();
            }
            else
            {
                mySiteLink = node.FieldValues[Constants.PropertyNamePath];
            }
            //Add fixed width only if set in customize people card settings

            
            if(_currentView.IsPCWidthFixed)
            {
               
                // A fixed card width is written as an inline pixel width; without it the card
                // sizes to its content.
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Width, peopleCardWidth + "px");
            }
           
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // The image goes left for any alignment other than Right. A right-aligned image is
            // written after the text cell instead.
            if (_currentView.ShowMySiteImage &&
                imageAlignment != Alignment.Right)
            {
                RenderProfileImageCell(textWriter, node, Alignment.Left, mySiteLink);
            }

            // The text cell holds a nested table with one row for the name and one for each
            // non-empty selected field.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            // display prefered name
            if (_isPreferredNameSelected || _currentView.ShowOnlinePrsnChart)
            {
                // The name row appears when the preferred name is selected or presence is shown.
                // The name text itself needs the preferred name to be selected.
                textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Title, node.FieldValues[Constants.PropertyNamePreferredName]);

                textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                if (_currentView.IsPCWidthFixed)
                {
                    textWriter.AddStyleAttribute(HtmlTextWriterStyle.Width,
                                             peopleCardWidthWithoutImage + "px");
                }
                // Determine whether to apply stylish color to Name component
                if (_chartSettings.StylableComponent == PeopleCardComponent.Name)
                {
                    if (stylableColoredAttributes!= null && stylableColoredAttributes.Count > 0 &&
                        stylableColoredAttributes.ContainsKey(HtmlTextWriterStyle.BackgroundColor))
                    {
                        textWriter.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor,
                                                     stylableColoredAttributes[HtmlTextWriterStyle.BackgroundColor]);
                    }
                }

                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-PCItem cc-oc-PCTitle");
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                textWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                // The presence icon comes before the name inside the span.
                if (_currentView.ShowOnlinePrsnChart)
                {
                    // The SIP address is preferred, with the work email as a fallback when it is
                    // empty.
                    string strSip = node.FieldValues[Constants.PropertyNameSipAddress];
                    if (String.IsNullOrEmpty(strSip)) strSip = node.FieldValues[Constants.PropertyNameWorkEmail];
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Border, "0");
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "12");
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "12");
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                            "/_layouts/images/imnhdr.gif");
                    // The address is script-escaped before it goes into the single-quoted IMNRC
                    // call.
                    textWriter.AddAttribute("onload",
                                            PREFIX_PRESENCE_IMNRC + EscapeScriptString(strSip) + SUFIX_PRESENCE_IMNRC);
                    textWriter.AddAttribute("ShowOfflinePawn", "1");
                    // The id combines the part ID and UniqueLevelId, so presence icons are unique
                    // across nodes and parts on one page.
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Id, "CSRP_" + ID + "_" + node.UniqueLevelId + ",type=smtp");
                    textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Online presence");
                    textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    textWriter.RenderEndTag();
                    textWriter.Write(" ");
                }
                textWriter.RenderEndTag();
                // Name text, its link and its colour span are written only when the preferred name
                // is selected.
                if (_isPreferredNameSelected)
                {

                     // With my-site links on, the name is wrapped in an anchor to the link chosen
                     // above.
                     if (_currentView.ShowMySiteLink)
                     {
                         textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-NameLink");
                         textWriter.AddAttribute(HtmlTextWriterAttribute.Href, mySiteLink);
                         textWriter.AddAttribute(HtmlTextWriterAttribute.Id, "CSR_" + ID + "_" + node.UniqueLevelId);

                         textWriter.AddAttribute(HtmlTextWriterAttribute.Style, "padding-right:5px;padding-left:0px;");

                         textWriter.RenderBeginTag(HtmlTextWriterTag.A);
                     }
                      // The colour span is opened exactly when the style finder returned a Color;
                      // the matching check at the end closes it. The colour style itself is only
                      // applied when the stylable component is not None.
                      if (stylableColoredAttributes!= null && stylableColoredAttributes.Count > 0 &&
                        stylableColoredAttributes.ContainsKey(HtmlTextWriterStyle.Color))
                    {
                        if (_chartSettings.StylableComponent != PeopleCardComponent.None)
                        {
                            textWriter.AddStyleAttribute(HtmlTextWriterStyle.Color,
                                                         stylableColoredAttributes[HtmlTextWriterStyle.Color]);
                        }
                        textWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    }

             
                // display name text
                    textWriter.Write(HttpUtility.HtmlEncode(node.FieldValues[Constants.PropertyNamePreferredName]));
                    // The same condition as when opening, so the span's end tag pairs with its
                    // start tag.
                    if (stylableColoredAttributes!= null && stylableColoredAttributes.Count > 0 &&
                        stylableColoredAttributes.ContainsKey(HtmlTextWriterStyle.Color))
                    {
                        textWriter.RenderEndTag();
                    }
                    if (_currentView.ShowMySiteLink)
                    {
                        textWriter.RenderEndTag();
                    }
                }

                // Closes the div, the cell and the row of the name block.
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
            }

            // Each selected field gets its own row, except empty values and the preferred name,
            // which the name row already covers.
            if (_currentView.SelectFields != null)
            {
                foreach (Field field in _currentView.SelectFields)
                {
                    string fieldValue = node.FieldValues[field.Name];
                    // The preferred-name field is matched by name ignoring case, so differences in
                    // capitals do not give the name a second row.
                    if (!string.IsNullOrEmpty(fieldValue) && !field.Name.Equals(
                                                                                Constants.
                                                                                    PropertyNamePreferredName,
                                                                                StringComparison
                                                                                    .InvariantCultureIgnoreCase))
                    {
                        textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                        textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-PCItemCell");
                        // The tooltip has the form "Display name: value", or just the value when
                        // the field has no display name.
                        textWriter.AddAttribute(HtmlTextWriterAttribute.Title, ((!string.IsNullOrEmpty(field.DisplayName)) ? (field.DisplayName + ": ") : "") + fieldValue);

                        textWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                        if (_currentView.IsPCWidthFixed)
                        {
                            textWriter.AddStyleAttribute(HtmlTextWriterStyle.Width,
                                                     peopleCardWidthWithoutImage +
                                                     "px");
                        }
                        textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-PCItem");
                        if (_chartSettings.StylableComponent == PeopleCardComponent.PeopleCard)
                        {
                            if (stylableColoredAttributes != null  && stylableColoredAttributes.Count > 0 &&
                                stylableColoredAttributes.ContainsKey(HtmlTextWriterStyle.Color))
                            {
                                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Color,

                                                             stylableColoredAttributes[HtmlTextWriterStyle.Color]);
                            }
                        }
                      

                        textWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        // The work email field becomes a mailto link. Every value is HTML-encoded
                        // before it is written.
                        if (field.Name.Equals(Constants.PropertyNameWorkEmail, StringComparison.InvariantCultureIgnoreCase))
                        {
                            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, "mailto:" + fieldValue);
                            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
                            textWriter.Write(HttpUtility.HtmlEncode(fieldValue));
                            textWriter.RenderEndTag();
                        }
                        else
                        {
                            textWriter.Write(HttpUtility.HtmlEncode(fieldValue));
                        }
                        textWriter.RenderEndTag();
                        textWriter.RenderEndTag();
                        textWriter.RenderEndTag();
                    }
                } 
            }

            // Closes the inner field table and the text cell.
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // A right-aligned image comes after the text cell.
            if (_currentView.ShowMySiteImage &&
                imageAlignment == Alignment.Right)
            {
                RenderProfileImageCell(textWriter, node, Alignment.Right, mySiteLink);
            }

            // Closes the card's row and outer table.
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            #endregion
        }

        private void RenderProfileImageCell(HtmlTextWriter textWriter, ProfileNode node, Alignment imageAlignment, string mySiteLink)
        {
            // The cell width matches ImageWidth, and the cell's alignment follows the side the
            // image is on.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, _currentView.ImageWidth + "px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align,
                                    imageAlignment == Alignment.Right ? "right" : "left");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            // if show my site link is checked, show the link in my site image
            if (_currentView.ShowMySiteLink)
            {
                // The image becomes a my-site link under the same setting that links the name.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ProfileImageLink");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Href, mySiteLink);
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            }
            string pictureURL;
            bool isdefaultPicture = false;
            // An empty PictureUrl falls back to a packaged placeholder picture, and that is
            // remembered for the sizing choice below.
            if (!String.IsNullOrEmpty(node.FieldValues[Constants.PropertyNamePictureUrl]))
            {
                pictureURL = node.FieldValues[Constants.PropertyNamePictureUrl];
            }
            else
            {
                isdefaultPicture = true;
                pictureURL = "/_layouts/images/CysaVik/no_pic.gif";
            }
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.Margin, "2");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                    pictureURL);
            // Only real pictures are resized on load to fit an ImageWidth square while keeping
            // their aspect ratio; the placeholder always gets a fixed square size.
            if (_chartSettings.RetainImageAspectRatio && ! isdefaultPicture)
            {
               // The resize script looks up the image by the id written below, so both must be
               // built from the same prefix and UniqueLevelId.
               textWriter.AddAttribute("onload","javascript:resizeProfileImageCore('" + Utilities.GenerateControlId(ID,node.UniqueLevelId, PREFIX_PROFILE_IMAGE) + "', " + _currentView.ImageWidth + ", " + _currentView.ImageWidth + ");");
            }
            else
            {
                // Fixed sizing sets width and height both to ImageWidth, so non-square pictures
                // are stretched into a square.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width,
                                        _currentView.ImageWidth.ToString());
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height,
                                        _currentView.ImageWidth.ToString());
            }
            // The id is built from the part ID, the node's UniqueLevelId and the profile image
            // prefix.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                    Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                PREFIX_PROFILE_IMAGE));
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ProfileImage");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Title,
                                    node.FieldValues[Constants.PropertyNamePreferredName]);
            // The alt text is the node's account name, and the tooltip is the preferred name.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt,
                                    node.AccountName);

            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            if (_currentView.ShowMySiteLink)
            {
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
        }

        private void RenderBottomConnectorCells(HtmlTextWriter textWriter, string uniqueLevelId, bool isVisible)
        {
            // A hidden connector is still rendered with its id, so the client can show it once
            // subordinates are loaded.
            if (!isVisible)
            {
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }

            // The root-connector id is the third id that GenerateOnClickScript and the root's
            // expand row pass to the client for level-0 nodes.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Id, Utilities.GenerateControlId(ID, uniqueLevelId, PREFIX_ROOT_CONNECTOR));

            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void RenderRootExpandRow(HtmlTextWriter textWriter, ProfileNode node)
        {
            // The button starts as minus (loaded, click collapses). It switches to plus for nodes
            // at the depth limit, whose subordinates must be fetched.
            string src = "/_layouts/Images/minus.gif";

            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            string onClick;
            // For DiagramDepth 3, a root (level 0 < 2) gets a client-only toggle of its container,
            // button and connector. A node at level 2 falls to the else branch and fetches its
            // subordinates by callback.
            if (node.Level < _currentView.DiagramDepth - 1)
            {
                onClick = string.Format("javascript:expandCollapseSubordinates('{0}', '{1}', '{2}');",
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_SUBORDINATE_CONTAINER),
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_EXPAND_COLLAPSE),
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_ROOT_CONNECTOR));
            }
            else
            {
                src = "/_layouts/Images/plus.gif";
                onClick = GenerateOnClickScript(node);
            }

            // A button is drawn when subordinates may exist but are not loaded yet (depth limit
            // reached) or are loaded. Loaded nodes without subordinates get none.
            if (node.Level >= _currentView.DiagramDepth - 1 ||
                (node.Subordinates != null && node.Subordinates.Count != 0))
            {
                // The onclick does the actual work; the href only makes the anchor clickable.
                textWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:expandCollapseSubordinates();");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);

                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Expand");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, src);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ExpandCollapseButton");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_EXPAND_COLLAPSE));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void RenderSecondLevelExpandRow(HtmlTextWriter textWriter, ProfileNode node)
        {
            // The same minus/plus logic as the root row, but aligned left, spanning the card and
            // line cells, and with no connector id.
            string src = "/_layouts/Images/minus.gif";

            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:expandCollapseSubordinates();");
            string onClick;
            // The third client argument is empty because below the root there is no separate
            // connector row to toggle.
            if (node.Level < _currentView.DiagramDepth - 1)
            {
                onClick = string.Format("javascript:expandCollapseSubordinates('{0}', '{1}', '{2}');",
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_SUBORDINATE_CONTAINER),
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_EXPAND_COLLAPSE),
                                        "");
            }
            else
            {
                src = "/_layouts/Images/plus.gif";
                onClick = GenerateOnClickScript(node);
            }

            // The same rule as for roots: a button at the depth limit or when subordinates are
            // loaded.
            if (node.Level >= _currentView.DiagramDepth - 1 ||
                (node.Subordinates != null && node.Subordinates.Count != 0))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);

                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Expand");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, src);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ExpandCollapseButton");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_EXPAND_COLLAPSE));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void RenderThirdAndAboveLevelExpandRow(HtmlTextWriter textWriter, bool isLastNode, ProfileNode node)
        {
            string src = "/_layouts/Images/minus.gif";

            // The row has a vertical line cell, a 20 px spacer and the button cell. The line is
            // blank for a last node, so no line runs past the bottom of the column.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddTableAtributes("0", "0", "0");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            // The narrow right-aligned cell carries the vertical line that continues the column to
            // the next sibling.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "right");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                    isLastNode
                                        ? "/_layouts/Images/CysaVik/Blank.gif"
                                        : "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // The blank 20 px spacer places the button level with the card content beside the
            // elbow connector.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Blank.gif");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:expandCollapseSubordinates();");
            string onClick;
            // Loaded subordinates toggle on the client; at the depth limit a callback fetches
            // them. The callback carries isLastNode so ExpandNode draws the matching line.
            if (node.Level < _currentView.DiagramDepth - 1)
            {
                onClick = string.Format("javascript:expandCollapseSubordinates('{0}', '{1}', '{2}');",
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_SUBORDINATE_CONTAINER),
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_EXPAND_COLLAPSE),
                                        "");
            }
            else
            {
                // The plus icon and server callback are used for nodes whose subordinates were not
                // rendered.
                onClick = GenerateOnClickScript(node, isLastNode);
                src = "/_layouts/Images/plus.gif";
            }
            // The same condition as the other expand rows decides whether a button appears.
            if (node.Level >= _currentView.DiagramDepth - 1 ||
                (node.Subordinates != null && node.Subordinates.Count != 0))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Expand");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, src);
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ExpandCollapseButton");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                                        Utilities.GenerateControlId(ID, node.UniqueLevelId,
                                                                    PREFIX_EXPAND_COLLAPSE));
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void RenderNavigateUpCell(HtmlTextWriter textWriter, ProfileNode node)
        {
            // Lays out the navigate-up row above the root card, holding a plus image linking to
            // this page re-rendered for the root's manager.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            // The manager's account name is turned into an email address through the view's user
            // info list, because person links carry the email in the query string.
            string email = _currentView.GetEmailFromAccountName(node.Manager, _currentView.UserInfoListUrl);

            // The link keeps the current page and its other query parameters, and swaps in the
            // manager's Source, email and viewid values.
            string relativeRedirectLink = GetDirectPersonLink(email);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, relativeRedirectLink);
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);

            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Expand");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/plus.gif");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-ExpandCollapseButton");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            // The row opened by RenderNode is closed above, and a new one is opened here, so the
            // card that follows goes into its own row under the button.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
        }

        private void RenderLeftConnectorCell(HtmlTextWriter textWriter, bool isLastNode)
        {
            // The cell holds a two-row table. The top half draws a vertical line plus a horizontal
            // stub to the card; the bottom half continues the vertical line, or leaves it blank
            // for the last node.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddTableAtributes("0", "0", "0");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Table);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "right");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // The horizontal stub is aligned to the bottom of the top half, so it meets the middle
            // of the card.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "bottom");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            // The second row of the elbow: the vertical line continues only when more siblings
            // follow.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "right");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            // A last node gets a blank image, ending the vertical line at the elbow.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                    isLastNode
                                        ? "/_layouts/Images/CysaVik/Blank.gif"
                                        : "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // The cell only: the row it sits in is the caller's to close.
            textWriter.RenderEndTag();
        }

        private void RenderLeftLinkCells(HtmlTextWriter textWriter, bool isLastNode)
        {
            // Two cells: the parent's vertical line, blank if the parent is last, and a blank 20
            // px spacer that indents the children. The caller's row stays open.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "right");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "4px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src,
                                    isLastNode
                                        ? "/_layouts/Images/CysaVik/Blank.gif"
                                        : "/_layouts/Images/CysaVik/Line.png");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();

            // The spacer width matches the elbow stub width in RenderLeftConnectorCell, so
            // children line up under their parent's connector.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "50%");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Blank.gif");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private void RenderTopConnectorCells(HtmlTextWriter textWriter, bool isFirstNode, bool isLastNode, bool isSingleChild)
        {
            // The first row draws the horizontal line between siblings as two half cells. The
            // first sibling leaves out the left half and the last leaves out the right half, so
            // the line spans only from the first to the last sibling.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            if (!isFirstNode)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();

            // For a single child both halves are left out, because it counts as both first and
            // last.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            if (!isLastNode)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "2px");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
            // Closes the caller's row before the second connector row opens. RenderNode then opens
            // the card row itself.
            textWriter.RenderEndTag();
            // A single child also gets its vertical drop row hidden.
            if (isSingleChild)
            {
                textWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "right");
            // The vertical drop is drawn once per node at the centre. Non-first nodes draw it at
            // the right edge of the left cell; the first node draws it at the left edge of the
            // right cell. With three siblings, each node gets exactly one vertical line.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            if (!isFirstNode)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();

            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "50%");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "20px");
            textWriter.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            // Only the first node uses the right cell, because its left cell has no horizontal
            // line to join.
            textWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            if (isFirstNode)
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Alt, "Line");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/Images/CysaVik/Line.png");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Width, "2px");
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "cc-oc-line");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                textWriter.RenderEndTag();
            }
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        private string GenerateOnClickScript(ProfileNode node)
        {
            // Root and second-level buttons pass false; only the third-level-and-deeper rows pass
            // a real last flag.
            return GenerateOnClickScript(node, false);
        }

        private string GenerateOnClickScript(ProfileNode node, bool isLastNode)
        {


            OperationParser parser = new OperationParser(CallbackOperation.ExpandNodeFromServer, node.UniqueLevelId, node.AccountName.ToString().Replace("\\", "\\\\"), node.Level, isLastNode);

            // The context string is "level|containerId|buttonId|connectorId", with the connector
            // part empty below the root. A level 2 node gives "2|container|button|". The client
            // expandNode handler receives it with the fragment ExpandNode returns.
            string parameter = node.Level + "|" +
                               Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_SUBORDINATE_CONTAINER) + "|" +
                               Utilities.GenerateControlId(ID, node.UniqueLevelId, PREFIX_EXPAND_COLLAPSE) + "|" +
                               ((node.Level == 0) ? Utilities.GenerateControlId(ID,
                                                                                node.UniqueLevelId,
                                                                                PREFIX_ROOT_CONNECTOR)
                                                 : "");
            // The final true makes the callback asynchronous, so several expands can be in flight
            // at once.
            string scriptResult = Page.ClientScript.GetCallbackEventReference(this, "'" + parser.ToString() + "'",
                                                                              "expandNode", "'" + parameter + "'", true);
            return scriptResult;
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Check whether MOSS(user profile service) is installed
        /// </summary>
        public bool IsMossInstalled
        {
            get
            {
                // Utilities.IsMossInstalled is read once per part instance, on first access, and
                // cached for later reads.
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }

                return _isMossInstalled;
            }
            set { _isMossInstalled = value; }
        }

        /// <summary>
        /// Based on IsMossInstalled property, return default data source value
        /// </summary>
        private UserDataSource DefaultDataSource
        {
            // Shares the same lazy cache as IsMossInstalled, so whichever is read first does the
            // check.
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                // Person links default to the user profile source when MOSS is installed and to
                // the SharePoint list otherwise.
                return _isMossInstalled
                           ? UserDataSource.UserProfile
                           : UserDataSource.SharePointList;
            }
        }

        private ChartView GetView()
        {
            // Any exception is logged and null is returned, so callers treat a failed lookup as
            // "no view".
            ChartView view = null;
            int viewId = ViewId;
            string webPartId = ID;
            try
            {
                // email represent specific person chart mode
                // query string "email" passed as a single value available only in specific person link mode
                if (Page.Request.QueryString["email"] != null)
                {
                    // A person link uses the default data source unless a "Source" parameter gives
                    // one. The number is cast straight to UserDataSource.
                    UserDataSource dataSource = DefaultDataSource;
                    if(Page.Request.QueryString["Source"]!=null)
                    {
                        int dataSourceAsInt = Utilities.ConvertStringToInt(Page.Request.QueryString["Source"]);
                        dataSource = (UserDataSource)dataSourceAsInt;
                    }
                    viewId = (dataSource == UserDataSource.SharePointList ? 0 : 1);
                    // A person view is built on the fly from the data source. The "email" value is
                    // turned into the account the chart starts from, through the user info list.
                    view = new ChartView(dataSource, ViewType.Person,
                                         Utilities.Get1OrgChartViewListName(ID),
                                         _chartSettings.QueryLengthLimit);
                    view.DataSource = dataSource;
                    view.ChartType = ChartType.Person;
                    view.OrgChartTypeValue =
                        view.GetAccountNameFromEmail(Page.Request.QueryString["email"],
                                                     view.UserInfoListUrl);
                }
                else if (viewId < 0)
                {
                    // A negative view id means none was given, so the part's default view is
                    // loaded.
                    view = ChartView.GetDefaultView(ID, _chartSettings.QueryLengthLimit);
                }
                else
                {
                    // An explicit id loads that view from the part's view list. Whether it exists
                    // is reported by IsViewExists.
                    view = new ChartView(viewId,
                                         Utilities.Get1OrgChartViewListName(webPartId),
                                         _chartSettings.QueryLengthLimit);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof(CysaVik));
            }
            return view;
        }

        private ToolBarMenuButton CreateLeftMenuActions(string tblChartId)
        {
            // The actions menu exists only when printing or saving as an image is enabled. When it
            // exists, the CSV export item is always added.
            if (_chartSettings.EnablePrintOption || _chartSettings.SaveAsImage)
            {
                string returnUrl =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();
                string returnUrl2 =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();

                // The query string is cut off at the first "?", leaving the bare page URL.
                returnUrl2 = returnUrl2.Contains("?")
                                 ? returnUrl2.Substring(0, returnUrl2.IndexOf("?", StringComparison.Ordinal))
                                 : returnUrl2;
                int intMenuItemID = 0;
                MenuTemplate menuActions = new MenuTemplate();
                menuActions.AlignToParent = true;
                menuActions.ID = "ViewMenuLeftActions";
                menuActions.MenuControl.ID = "ActionsMenuLeft";
                menuActions.MenuControl.Text = Utilities.GetLocalizedString("Orgchart_ActionsMenu_Title");
                menuActions.ApplyStyleSheetSkin(Page);
                menuActions.MenuAlignment = MenuAlignment.Bottom;
                menuActions.MenuControl.TextCssClass = "ms-listheaderlabel cc-oc-ms-listheaderlabel";
                menuActions.MenuControl.ToolTip = Utilities.GetLocalizedString("Orgchart_LeftMenu_Tooltip");
                menuActions.AlignToParent = true;
                menuActions.EnableViewState = false;

                // Printing passes the target element id to the client PrintToPrinter function.
                if (_chartSettings.EnablePrintOption)
                {
                    menuActions.AddMenuItem("LeftMenuPrintPrinter_" + intMenuItemID++,
                                            Utilities.
                                                GetLocalizedString(
                                                    "OrgChart_PrintToPrinter_Title"), "/_layouts/Images/CysaVik/PrintToPrinter.png", "", "javascript:PrintToPrinter('" + tblChartId + "','PrintImages');", "");
                }
                if (_chartSettings.SaveAsImage)
                {

                    // Save-as-image is offered only when RegistryOperations.IsRequiredIEVersion
                    // agrees. Otherwise the option is switched off in the in-memory settings.
                    if (RegistryOperations.IsRequiredIEVersion())
                    {
                        // Backslashes in the CSS file path are doubled before URL encoding. A path
                        // like C:\x becomes C:\\x, which survives inside the single-quoted
                        // OpenPopUp argument.
                        string cssPath = Utilities.UrlKeyValueEncode(GetCssPath().Replace("\\", "\\\\"));
                        string windowPath = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                            "_layouts/CysaVik/Pages/CcSaveAsImage.aspx?controlId=" + tblChartId +
                                            "&cssurl=" + cssPath;
                        menuActions.AddMenuItem("LeftMenuPrintImage_" + intMenuItemID++,
                                                Utilities.
                                                    GetLocalizedString(
                                                        "SaveImagePage_ButtonText"), "/_layouts/Images/CysaVik/PrintImage.png", "", "javascript:OpenPopUp('" + windowPath + "','PrintImage');", "");
                    }
                    else
                    {
                        _chartSettings.SaveAsImage = false;    
                    }
                }

                string returnUrloc =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();
                

                // The export link uses the loaded view's id when the view exists, and the
                // query-string id otherwise, and passes the current page as SourceUrl.
                string createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") + "_layouts/CysaVik/Pages/CcExportCsv.aspx?wpid=" + ID + "&viewid=" + (_currentView != null && _currentView.IsViewExists ? _currentView.ViewId : ViewId) + "&SourceUrl=" + Utilities.UrlKeyValueEncode(returnUrloc);
                menuActions.AddMenuItem("LeftMenuExportCsv_" + intMenuItemID++,
                                            Utilities.
                                                GetLocalizedString(
                                                    "OrgChart_ExportCsv_Title"), "/_layouts/Images/CysaVik/menuspreadsheet.gif", "", createViewLink, "");
               
                return menuActions;
            }
            return null;
        }

        private ToolBarMenuButton CreateLeftMenuSettings(string tblChartId)
        {
            // Only administrators get the settings menu; for everyone else it is null and left out
            // of the toolbar.
            if (UserPermissionVerifier.IsAdministrator)
            {
                string returnUrl =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();
                string returnUrl2 =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();
                returnUrl2 = returnUrl2.Contains("?")
                                 ? returnUrl2.Substring(0, returnUrl2.IndexOf("?", StringComparison.Ordinal))
                                 : returnUrl2;

                int intMenuItemID = 0;
                MenuTemplate menuSettings = new MenuTemplate();
                menuSettings.AlignToParent = true;
                menuSettings.ID = "ViewMenuLeftSettings";
                menuSettings.MenuControl.ID = "SettingsMenuLeft";
                menuSettings.MenuControl.Text = Utilities.GetLocalizedString("Orgchart_SettingsMenu_Title");
                menuSettings.ApplyStyleSheetSkin(Page);
                menuSettings.MenuAlignment = MenuAlignment.Bottom;
                menuSettings.MenuControl.TextCssClass = "ms-listheaderlabel cc-oc-ms-listheaderlabel";
                menuSettings.MenuControl.ToolTip = Utilities.GetLocalizedString("Orgchart_LeftMenu_Tooltip");
                menuSettings.AlignToParent = true;

                #region Manage People

                // Each page link is built from the alternate-access site URL and carries the
                // current page as its return source and the part ID as wpid.
                string createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                        "_layouts/CysaVik/Pages/CCManagePeople.aspx?source=" +
                                        Utilities.UrlKeyValueEncode(returnUrl2) + "&wpid=" + ID;
                menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("OrgChart_LeftMenu_ManagePeople_Title"),
                                         "", "", createViewLink, "");

                menuSettings.AddMenuItemSeparator();
                #endregion

                #region Export and Import
                string returnUrl3 =                    SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();

                // The export and import view pages get the full current URL, query string
                // included, as Source.
                createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                        "_layouts/CysaVik/Pages/CCExportViews.aspx?Source=" + Utilities.UrlKeyValueEncode(returnUrl3) + "&wpid=" + ID;
                menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("OrgChart_LeftMenu_ExportViews_Title"),
                                         "/_layouts/Images/CysaVik/EXPTITEM.GIF", "", createViewLink, "");

                createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                        "_layouts/CysaVik/Pages/CCImportViews.aspx?Source=" + Utilities.UrlKeyValueEncode(returnUrl3) + "&wpid=" + ID;
                menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("OrgChart_LeftMenu_ImportViews_Title"),
                                         "/_layouts/Images/CysaVik/IMPITEM.GIF", "", createViewLink, "");

                menuSettings.AddMenuItemSeparator();
                #endregion

                #region Create View
                // The create-view page gets variants: viewid=1 for the profile person view
                // (offered only with MOSS) and viewid=2 for the list person view.
                // GetDirectPersonLink uses the same ids.
                createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                        "_layouts/CysaVik/Pages/CCCreateView.aspx?source=" +
                                        Utilities.UrlKeyValueEncode(returnUrl2) + "&wpid=" + ID;
                // The viewid values mirror the ones GetDirectPersonLink writes: 2 for the
                // SharePoint list and 1 otherwise.
                string createViewLinkWithUserProfile = createViewLink + "&viewid=1";
                string createViewLinkWithUserList = createViewLink + "&viewid=2";
                menuSettings.AddMenuItemSeparator();
                // The profile-based person view is offered only when MOSS is installed.
                if (IsMossInstalled)
                {
                    menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++,
                                             Utilities.GetLocalizedString("OrgChart_LeftMenu_ModifyDirectPersonProfile_Title"),
                                             "", "", createViewLinkWithUserProfile, "");
                }
                menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++,
                                         Utilities.GetLocalizedString("OrgChart_LeftMenu_ModifyDirectPersonList_Title"),
                                         "", "", createViewLinkWithUserList, "");
                menuSettings.AddMenuItemSeparator();
                menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("Orgchart_LeftMenu_Item1"),
                                         "/_layouts/Images/CysaVik/Create View.png", "", createViewLink, "");
                // if default view or view is defined in list
                if (ViewId > -1 || (_currentView != null && _currentView.IsViewExists))
                {
                    // The modify link takes the loaded view's id when the view exists, and the
                    // query-string id otherwise.
                    createViewLink += "&viewid=" + (_currentView != null && _currentView.IsViewExists ? _currentView.ViewId : ViewId);
                    menuSettings.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("Orgchart_LeftMenu_Item2"),
                                             "/_layouts/Images/CysaVik/Modify this View.png", "", createViewLink, "");
                }
                #endregion

                return menuSettings;
            }
            return null;
        }

        private ToolBarMenuButton CreateRightMenu()
        {
            // The right menu lists every normal view of this part, then create and modify items
            // according to the user's permissions.
            string returnUrl =                SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();
            string returnUrl2 =                SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();

            returnUrl2 = returnUrl2.Contains("?")
                             ? returnUrl2.Substring(0, returnUrl2.IndexOf("?", StringComparison.Ordinal))
                             : returnUrl2;

            int intMenuItemID = 0;
            MenuTemplate menu = new MenuTemplate();
            menu.AlignToParent = true;
            menu.ID = "ViewMenuRight";
            menu.MenuControl.ID = "MenuRight";
            // The menu caption starts as the loaded view's name, or empty without a view. A
            // matching entry in the loop below can replace it.
            menu.MenuControl.Text = _currentView != null && _currentView.IsViewExists ? _currentView.ViewName : "";

            menu.ApplyStyleSheetSkin(Page);
            menu.MenuAlignment = MenuAlignment.Bottom;
            menu.MenuControl.TextCssClass = "ms-listheaderlabel cc-oc-ms-listheaderlabel";
            menu.MenuControl.ToolTip = Utilities.GetLocalizedString("Orgchart_LeftMenu_Tooltip");
            menu.AlignToParent = true;

            string createViewLink = returnUrl + (returnUrl.EndsWith("/") ? "" : "/") +
                                    "_layouts/CysaVik/Pages/CCCreateView.aspx?source=" +
                                    Utilities.UrlKeyValueEncode(returnUrl2) + "&wpid=" + ID;
            
            #region views

            // Views are keyed by id with their names as values. A null result just means no view
            // items.
            Dictionary<string, string> views = ChartView.GetAllViews(ID, ViewType.Normal);
            if (views != null)
            {
                // The current id comes from the query string, so the caption is updated only when
                // the page was opened with a matching viewid.
                string currentViewId = ViewId.ToString();
                foreach (string viewId in views.Keys)
                {
                    // Each view link is the bare page URL with only its viewid, so other query
                    // parameters are dropped.
                    string createViewLinkWithViewId = FormQueryStringWithDifferentViewId(viewId);
                    menu.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, views[viewId], "", "", createViewLinkWithViewId, "");

                    // The keys are compared as strings, so "5" matches only the viewid text "5".
                    if (viewId == currentViewId)
                    {
                        menu.MenuControl.Text = views[viewId];
                    }

                }
            }
            #endregion
            #region Create and ,modify views

            menu.AddMenuItemSeparator();
            // Creating a view needs add-item permission.
            if (UserPermissionVerifier.CheckAddListItemPermission())
            {
                menu.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("Orgchart_LeftMenu_Item1"),
                                 "/_layouts/Images/CysaVik/Create View.png", "", createViewLink, "");
            }
            // if default view or view is defined in list
            if (ViewId > -1 || (_currentView != null && _currentView.IsViewExists))
            {
                // Modifying needs a view id and modify permission; the link then points to that
                // view.
                if (UserPermissionVerifier.CheckModifyItemPermission())
                {
                    createViewLink += "&viewid=" + (_currentView != null && _currentView.IsViewExists ? _currentView.ViewId : ViewId);
                    menu.AddMenuItem("LeftMenuItemCreate_" + intMenuItemID++, Utilities.GetLocalizedString("Orgchart_LeftMenu_Item2"),
                                     "/_layouts/Images/CysaVik/Modify this View.png", "", createViewLink, "");
                }
            }
            #endregion


            return menu;
        }

        private string FormQueryStringWithDifferentViewId(string viewId)
        {
            // Builds a view-switching URL: the query string is stripped and only viewid is
            // appended. For example, page.aspx?mode=html with viewid 5 becomes page.aspx?viewid=5.
            string queryString =                SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();

            queryString = queryString.Contains("?")
                              ? queryString.Substring(0, queryString.IndexOf("?", StringComparison.Ordinal))
                              : queryString;
            // Any earlier parameters such as mode or email are lost, so switching views leaves
            // person-link mode.
            queryString = queryString + "?viewid=" + viewId;
            return queryString;
        }

        private Table GetMessageTable(string strMessage, bool bTableBorder)
        {
            // Builds three rows: an empty separator, the message and another separator. The flag
            // picks the bordered error class or the borderless one.
            Table tblMessage = new Table();
            TableRow tblRow;
            TableCell dvMessage = new TableCell();

            tblRow = new TableRow();
            dvMessage.CssClass = "cc-oc-seperatorRow";
            tblRow.Cells.Add(dvMessage);
            tblMessage.Rows.Add(tblRow);

            dvMessage = new TableCell();
            tblRow = new TableRow();
            dvMessage.Text = strMessage;
            dvMessage.CssClass = "cc-oc-ms-errorinl";
            tblRow.Cells.Add(dvMessage);
            tblMessage.Rows.Add(tblRow);

            dvMessage = new TableCell();
            tblRow = new TableRow();
            dvMessage.CssClass = "cc-oc-seperatorRow";
            tblRow.Cells.Add(dvMessage);
            tblMessage.Rows.Add(tblRow);
            // Callers pass true for unexpected errors and false for informational messages inside
            // the chart.
            if (bTableBorder)
            {
                tblMessage.CssClass = "cc-oc-errorTable";
            }
            else
            {
                tblMessage.CssClass = "cc-oc-noBorder";
            }

            return tblMessage;
        }

        /// <summary>
        /// Convert PeopleCardWidthUnit to pixel unit. it won't support 2 styles: "Em" and "Percent"
        /// </summary>
        private int ConvertUnitToPixel(int peopleCardWidth, WidthUnits widthUnit)
        {
            // Converts with integer factors close to 96 pixels per inch. Units not listed, such as
            // ems and percentages, are returned unchanged.
            WidthUnits unitType = widthUnit;

            switch (unitType)
            {
                case WidthUnits.Centimeters:
                    // 5 centimetres gives 5 * 38 = 190 pixels.
                    peopleCardWidth = peopleCardWidth * 38;
                    break;
                case WidthUnits.Inches:
                    peopleCardWidth = peopleCardWidth * 96;
                    break;
                case WidthUnits.Millimeters:
                    // Each millimetre counts as 4 pixels, so 50 mm gives 200.
                    peopleCardWidth = peopleCardWidth * 4;
                    break;
                case WidthUnits.Picas:
                    peopleCardWidth = peopleCardWidth * 16;
                    break;
                case WidthUnits.Pixels:
                    break;
                case WidthUnits.Points:
                    // Multiplying before dividing keeps precision in integer arithmetic: 10 points
                    // gives 40 / 3 = 13 pixels.
                    peopleCardWidth = peopleCardWidth * 4 / 3;
                    break;
            }
            return peopleCardWidth;
        }

        private static bool CheckFeatureActivation()
        {
            // The context web's URL is used to open a new SPSite, whose Features are checked for
            // the fixed feature id.
            SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
            string webUrl = web.Url;
            try
            {
                // The using block disposes the SPSite this method opened.
                using (SPSite site = new SPSite(webUrl))
                {
                    // A feature that is not activated is not in the collection, so the indexer
                    // gives null and the method returns false.
                    if (site.Features[new Guid("AFF580B3-F304-4293-BB73-5BE7EF3149D1")] != null)
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure while opening the site or reading features counts as "not
                // activated".
                Utilities.LogException(ex, typeof(CysaVik));
            }
            return false;
        }

        /// <summary>
        /// get seperator row
        /// </summary>
        private static TableRow GetSeparatorRow()
        {
            // Builds a one-cell row with the separator class used between message blocks.
            TableRow row = new TableRow();
            TableCell cellSeparator = new TableCell();
            cellSeparator.CssClass = "cc-oc-separatorCell";
            row.Cells.Add(cellSeparator);
            return row;
        }

        private string GetDirectPersonLink(string accountName)
        {
            // The current page URL without its query string becomes the base of the person link.
            StringBuilder relativeUrl =                new StringBuilder(Utilities.GetUrlWithoutQS(SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString()));
            // Source, email and viewid come first. email is URL-encoded, and viewid is 2 for a
            // list source and 1 otherwise.
            relativeUrl.Append("?")
                .Append("Source").Append("=").Append((int)_currentView.DataSource)
                .Append("&").Append("email").Append("=").Append(HttpUtility.UrlEncode(accountName))
                .Append("&").Append("viewid").Append("=")
                .Append(_currentView.DataSource == UserDataSource.SharePointList ? 2 : 1);
            // Every other query parameter is copied with key and value URL-encoded. Source, email
            // and viewid are skipped, ignoring case, so they appear only once.
            foreach (string queryStringKey in Page.Request.QueryString.Keys)
            {
                if (!(queryStringKey.Equals("Source", StringComparison.InvariantCultureIgnoreCase) ||
                    queryStringKey.Equals("email", StringComparison.InvariantCultureIgnoreCase) ||
                    queryStringKey.Equals("viewid", StringComparison.InvariantCultureIgnoreCase)))
                {
                    relativeUrl.Append("&");
                    relativeUrl.Append(HttpUtility.UrlEncode(queryStringKey)).Append("=").Append(HttpUtility.UrlEncode(Page.Request.QueryString[queryStringKey]));
                }
            }
            return relativeUrl.ToString();
        }

        private static string EscapeScriptString(string value)
        {
            // Null and empty values are returned as they are.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslashes are escaped first so the later escapes are not doubled. Quotes and line
            // breaks become escapes, and "<" becomes \x3C so the text cannot close a script block.
            // O'Neil becomes O\'Neil.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                        .Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3C");
        }

        private void ShowUnknowMessage()
        {
            // In both branches the localized unknown-error text, or the constant fallback when it
            // is empty, is appended to the part's Controls in a bordered table.
            if (_litTrialMessage != null)
            {
                string strMesssage = Utilities.GetLocalizedString("Orgchart_UnknownError");
                if (string.IsNullOrEmpty(strMesssage))
                {
                    strMesssage = Constants.UnknownErrorMessage;
                }
                Controls.Add(GetMessageTable(strMesssage, true));
            }
            else
            {
                string strMesssage = Utilities.GetLocalizedString("Orgchart_UnknownError");
                if (string.IsNullOrEmpty(strMesssage))
                {
                    strMesssage = Constants.UnknownErrorMessage;
                }
                Table tblMessage = GetMessageTable(strMesssage, true);

                Controls.Add(tblMessage);
            }
        }

        private void ShowUnknowMessage(string keyString)
        {
            // The same as the overload above, but the message comes from the given resource key,
            // with the unknown-error constant as the fallback.
            if (_litTrialMessage != null)
            {
                string strMesssage = Utilities.GetLocalizedString(keyString);
                if (string.IsNullOrEmpty(strMesssage))
                {
                    strMesssage = Constants.UnknownErrorMessage;
                }
                Controls.Add(GetMessageTable(strMesssage, true));
            }
            else
            {
                string strMesssage = Utilities.GetLocalizedString(keyString);
                if (string.IsNullOrEmpty(strMesssage))
                {
                    strMesssage = Constants.UnknownErrorMessage;
                }
                Table tblMessage = GetMessageTable(strMesssage, true);

                Controls.Add(tblMessage);
            }
        }

        private void AddGridColumns()
        {
            // Columns are rebuilt from the view on every call, and then the search runs and its
            // table becomes the grid's data source.
            if (_currentView != null && _currentView.IsViewExists)
            {
                // Clearing first keeps the columns from being added twice when the method runs
                // again.
                _gvSearchResults.Columns.Clear();
                // The templates receive 0 for a user profile source and 1 for a list source.
                int personListSource = (_currentView.DataSource == UserDataSource.UserProfile ? 0 : 1);
                // The picture column always comes first when images are on; RowDataBound relies on
                // that position.
                if (_currentView.ShowMySiteImage)
                {
                    TemplateField errorTemplateChart = new TemplateField();
                    errorTemplateChart.ItemTemplate = new CustomGridViewTemplate("Image", SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url),
                                                                                 personListSource);
                    _gvSearchResults.Columns.Add(errorTemplateChart);
                   
                }
                if(_currentView.SelectFields !=null)
                {
                    // Set only when SelectFields exists; otherwise the earlier value is kept.
                    _isNameFieldSelected = _currentView.SelectFields.Contains(Constants.PropertyNamePreferredName);
                }
                // A name column is added when the preferred name is selected, or when there is no
                // picture column to link to the person.
                if(_isNameFieldSelected || !_currentView.ShowMySiteImage)
                { 
                  // With presence in the list, the name column combines the presence icon and
                  // name. RowDataBound then overwrites its label.
                  if (_currentView.ShowOnlinePrsnList)
                {
                    TemplateField nameTemplate = new TemplateField();
                    
                    nameTemplate.ItemTemplate = new CustomGridViewTemplate(
                        "OPandName", SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url),personListSource);                  
                    if (_isNameFieldSelected)
                    {
                        nameTemplate.HeaderText = Constants.PropertyNamePreferredNameTitle;
                    }
                    _gvSearchResults.Columns.Add(nameTemplate);
                  
                }
                else
                {
                    TemplateField nameTemplate = new TemplateField();

                    nameTemplate.ItemTemplate = 
                        new CustomGridViewTemplate("HyperLink", SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url), personListSource);
                    nameTemplate.HeaderText = Constants.PropertyNamePreferredNameTitle;
                    _gvSearchResults.Columns.Add(nameTemplate);
                }
                }
                // When presence is shown in the chart but no name column exists, a presence-only
                // column is added.
                if (_currentView.ShowOnlinePrsnChart && !_isNameFieldSelected)
                {
                   TemplateField opTemplateChart = new TemplateField();
                        opTemplateChart.ItemTemplate = new CustomGridViewTemplate("OPOnly", SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url),personListSource); 
                        _gvSearchResults.Columns.Add(opTemplateChart);
                }
                               
                if (_currentView.SelectFields != null)
                {
                    
                    foreach (Field field in _currentView.SelectFields)
                    { 
                        // The preferred name is compared without regard to case and skipped,
                        // because the name column already covers it.
                        if (string.Compare(field.Name,Constants.PropertyNamePreferredName, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                        {
                            SPBoundField grdvcolToAdd = new SPBoundField();
                            // The data field is upper-cased, so it must match the column names of
                            // the search result table.
                            grdvcolToAdd.DataField = field.Name.ToUpper();
                            grdvcolToAdd.HeaderText = field.DisplayName;
                            _gvSearchResults.Columns.Add(grdvcolToAdd);
                        }
                    }
                }
                // The search uses the submitted text from the search box together with the current
                // view and qualifier. The returned table is bound in OnPreRender.
                SearchProcessorFactory factory = new SearchProcessorFactory();
                SearchProcessor processor = factory.GenerateListView(_currentView, _txtSearch.Text, _qualifier);
                _dtSearchResults = processor.GetSearchData();
                _gvSearchResults.DataSource = _dtSearchResults;
            }
        }

        private Table GetSearchTable()
        {
            
            // Builds three rows: a top padding row, the input row with the textbox and the go
            // button, and a bottom padding row. The padding cells span both columns.
            tblSearchBox = new Table();
            tblSearchBox.CellPadding = 0;
            tblSearchBox.CellSpacing = 0;
            tblSearchBox.CssClass = "cc-oc-searchTable";
            TableRow tblrowSearch = new TableRow();
            TableCell tblpadrowSearch = new TableCell();
            tblpadrowSearch.CssClass = "cc-oc-seperatorRow";
            tblpadrowSearch.ColumnSpan = 2;
            tblrowSearch.Cells.Add(tblpadrowSearch);

            TableRow tblrowSearchInput = new TableRow();
            TableCell tblcellSearchInput = new TableCell();
            tblcellSearchInput.CssClass = "ms-sbcell cc-oc-ms-sbcell";
            tblcellSearchInput.HorizontalAlign = HorizontalAlign.Right;

            // The textbox is moved here from the part's Controls, where CreateChildControls first
            // put it.
            tblcellSearchInput.Controls.Add(_txtSearch);

            TableCell tblcellSearchInputImage = new TableCell();
            tblcellSearchInputImage.CssClass = "ms-sbgo ms-sbcell cc-oc-ms-sbgo cc-oc-ms-sbcell";
            tblcellSearchInputImage.Controls.Add(_imgSearch);

            tblrowSearchInput.Cells.Add(tblcellSearchInput);
            // The button cell is added through Controls rather than Cells; it ends up as the row's
            // second cell either way.
            tblrowSearchInput.Controls.Add(tblcellSearchInputImage);

            TableRow tblrowSearchPadding = new TableRow();
            TableCell tblrowSearchPaddingBottom = new TableCell();
            tblrowSearchPaddingBottom.CssClass = "cc-oc-seperatorRow";
            tblrowSearchPaddingBottom.ColumnSpan = 2;
            tblrowSearchPadding.Cells.Add(tblrowSearchPaddingBottom);

            tblSearchBox.Rows.Add(tblrowSearch);
            tblSearchBox.Rows.Add(tblrowSearchInput);
            tblSearchBox.Rows.Add(tblrowSearchPadding);
            return tblSearchBox;
        }

        private string GetSelectedFieldDisplayNames(string delimiter)
        {
            // Stays null when there is no view or no fields, so the method returns null rather
            // than an empty string.
            StringBuilder strBuilder = null;
            if (_currentView != null && _currentView.SelectFields !=null)
            {
               bool first = true;
                foreach (Field field in _currentView.SelectFields)
                {
                    // The first display name starts the text, and each later one is preceded by
                    // the delimiter. "Title" and "Dept" with ", " give "Title, Dept".
                    if(first)
                    {
                        strBuilder = new StringBuilder();
                        strBuilder.Append(field.DisplayName);
                        first = false;
                    }
                  else
                    strBuilder.Append(delimiter)
                        .Append(field.DisplayName);
                }
            }

            // Returns the joined names, or null when no field was read.
            if (strBuilder != null)
                return strBuilder.ToString();
            else
                return null;
        }

        #endregion

        #endregion
    }
}
