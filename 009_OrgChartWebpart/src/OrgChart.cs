/*
 * Renders an organization chart as nested ASP.NET tables inside an UpdatePanel on a SharePoint web
 * part. CreateChildControls checks session support, makes sure the part's three lists exist, and
 * builds hidden fields and connector text boxes. hdnViewId's load handler then runs
 * BuildContainerTable. That method picks a view, reuses or rebuilds the Chart kept serialized in
 * session under a per-part name, and turns each root EmployeeNode into tables through
 * GetNodeTable, BuildCompleteTree and BuildOtherLevelTree. Those builders gather connector element
 * IDs into text boxes that RenderWebPart hands to the client function AdjustChildrenLines.
 * ibPlus_Click later adds or removes the child rows of one node and saves the chart back to
 * session.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Security.Principal;
using System.ComponentModel;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using OrgChart_BOL;
using OrgChart_DAL;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Security.Permissions;
using System.Security;
using System.Globalization;
using View = OrgChart_BOL.View;
using Logger = OrgChart_BOL.Logger;
using PrintOperations = OrgChart_BOL.PrintOperations;
using Enumeration = OrgChart_DAL.Enumeration;
using Constants = OrgChart_DAL.Constants;
using Image = System.Web.UI.WebControls.Image;

[assembly: AllowPartiallyTrustedCallers]

namespace OrgChart_Webpart
{
    /// <summary>
    /// OrgChart_Webpart web part.
    /// </summary>
    [XmlRoot(Namespace = "OrgChart_Webpart")]

    [ToolboxData("<{0}:OrgChart runat=server></{0}:OrgChart>"),
    DefaultProperty("Text")]

    public class OrgChart : AjaxBasePart
    {
        #region IDs of JS and Image URLs

        private const string OwsFileName = "/_layouts/1033/ows.js";
        private const string OwsIncludeScriptKey = "OwsIncludeScript";
        private const string OwsbrowsFileName = "/_layouts/1033/owsbrows.js";
        private const string OwsbrowsIncludeScriptKey = "OwsbrowsIncludeScript";
        private const string IncludeScriptFormat = "<script language=\"{0}\" src=\"{1}{2}\"></script>";

        /// <summary>
        /// FindNodeTableRecurr uses these positions to walk from the rendered tables back to one
        /// node. The main table holds a single row, and each cell of that row has one root node
        /// table as its first control.
        /// </summary>
        private readonly int ROW_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE = 0;
        private readonly int CONTROL_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE = 0;
        
        /// <summary>
        /// Every node table starts with two header rows, the people card and the expand button row,
        /// and ClearChildTables keeps exactly these two. Expanding a root adds four more rows: the
        /// vertical-line row and the horizontal-line row from AddConnectorsToRoodNode, then
        /// BuildCompleteTree's connector row, and at index 5 the row whose cells hold the level-2
        /// tables. An expanded root table therefore has six rows.
        /// </summary>
        private readonly int NUMBER_OF_HEADER_ROWS = 2;
        private readonly int ROW_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE = 5;
        private readonly int CONTROL_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE = 0;

        /// <summary>
        /// Below level 2, BuildOtherLevelTree adds one row per child, starting at index 2. The
        /// first of these rows begins with the shared vertical-line cell, so its child table sits
        /// in cell 1; later rows hold the child in cell 0. In every node table the hidden ID text
        /// box is the first control of row 0, cell 0.
        /// </summary>
        private readonly int ROW_INDEX_OF_LEVEL_N_TABLE_IN_LEVEL_2_TABLE = 2;
        private readonly int CELL_INDEX_OF_LEVEL_N_TABLE_IN_OTHER_ROWS_OF_LEVEL_2_TABLE = 0;
        private readonly int CELL_INDEX_OF_LEVEL_N_TABLE_IN_FIRST_ROW_OF_LEVEL_2_TABLE = 1;
        private readonly int CONTROL_INDEX_OF_LEVEL_N_TABLE_IN_LEVEL_2_TABLE = 0;

        private readonly int CONTROL_INDEX_OF_ID_TEXTBOX = 0;
        /// <summary>
        /// BuildCompleteTree and BuildOtherLevelTree pass this column span to GetNodeTable for
        /// every non-root node table. It applies to both the card cell and the button cell.
        /// </summary>
        private readonly int COLSPAN_OF_CHILD_TABLE_HEADER_NODE = 3;
       
        /// <summary>
        /// strLineColor is the CSS border color of the connector cells under a root that has a
        /// single child. strLinePath is the image source of every connector IMG the tree builders
        /// write.
        /// </summary>
        private string strLineColor = "#5183A9";
        private string strLinePath = "/_layouts/images/1OrgChart/Line.gif";
        /// <summary>
        /// These image paths are relative to the layouts root. On https sites, hiddenImageID_Load
        /// replaces each absolute URL built from them with a path under the local layouts directory
        /// before it saves the captured chart HTML.
        /// </summary>
        private string strPathLine = "/images/1OrgChart/Line.gif";
        private string strPathMinus = "/images/Minus.gif";
        private string strPathPlus = "/images/Plus.gif";
        private string strPathPerson = "/images/person.gif";
        private string strPathImnrc = "/images/imnoff.png";
        private string strPathImnrcOn = "/images/imnon.png";
        private string strPathImnrchdr = "/images/imnhdr.gif";
        private string strPathImnrcidle = "/images/imnidle.png";
        private string strPathImnrcoff = "/images/imnoff.png";
        private string strPathImnrcOnOff = "/images/imnonoff.png";
        private string strPathImnrcidlebusy = "/images/imnidlebusy.png";
        private string _strWebPartId = string.Empty;
        /// <summary>
        /// Number of columns per root in _IdTables: columns 0 to 2 hold the card wrapper tables, 3
        /// and 4 the plus-button wrappers, and 5 and 6 the vertical-line wrappers.
        /// </summary>
        private int _iIdTablesColCount = 7;
        /// <summary>
        /// CreateChildControls sets this to false when reading Page.Session throws, that is, when
        /// the page has no session state.
        /// </summary>
        private bool _bIsSessionEnabled = true;

        /// <summary>
        /// Current Web Url
        /// </summary>
        private string _strCurrentWebUrl = SPContext.Current.Web.Url;

        /// <summary>
        /// Backing fields for EnablePrintwebpart and EnableSearchWebpart. Both default to true, so
        /// the image-print menu item and the search box are offered unless switched off.
        /// </summary>
        private bool _enablePrintWebpart = true;
        private bool _enableSearchWebpart = true;
        /// <summary>
        /// Holds the raw text that LimitUserCount last accepted.
        /// </summary>
        private string _strUserCount = "";

        /// <summary>
        /// UpdatePanel that holds the chart tables, the connector text boxes and the hidden state
        /// fields, so that all of them refresh together as one partial-page region.
        /// </summary>
        private UpdatePanel Up;
        private Table _tblWebPart;
        private Table _tblContainer;
        private Table _tblMain;
        private Table _tblMenu;
        private Table _TblSearch;
        private Table TblNavigationOuter;
        private Table TblNavigationButtons;
        private TableRow trMessage;
        private TableCell tcChart;
        /// <summary>
        /// CreateChildControls makes these text boxes 1px wide, white and read-only, and uses them
        /// to carry comma-separated ID lists to the browser. _txtRootConnectors gets one
        /// 'HLine1:HLine2:ParentVLine:firstChildVLine[:lastChildVLine]' entry per expanded root.
        /// _txtChildConnectors gets 'vertical:horizontal' pairs for the deeper levels. The two PC
        /// boxes pair a connector line ID with its people card ID.
        /// </summary>
        private TextBox _txtChildConnectors;
        private TextBox _txtRootConnectors;
        private TextBox _txtPCChildConnectors;
        private TextBox _txtPCRootConnectors;
        /// <summary>
        /// PreRender fills this box with the alignment entries from
        /// GetRootNodeTableAllignmentParams.
        /// </summary>
        private TextBox _txtRootNodeTables;
        private TextBox _txtGetImageId;
        /// <summary>
        /// Bookkeeping for each root, one row per entry of _Chart.RootNodes, in the same order.
        /// _IdTables keeps the seven wrapper tables whose client IDs are sent for alignment.
        /// _strRootNodeIdsArr keeps [UserGuid, 'firstChildVLine:lastChildVLine'] for each root.
        /// _iCntIdTables selects the row the wrap helpers write into.
        /// </summary>
        private Table[,] _IdTables;
        private string[,] _strRootNodeIdsArr;
        private int _iCntIdTables;
        /// <summary>
        /// hiddenImageID receives the chart HTML posted back for saving as an image, and
        /// hiddenPrintImage is the field handed to PrintToPrinter. hdnViewId carries the chosen
        /// view ID, and hdnMenuAction holds 'true' when the post came from the view menu.
        /// hdnScrollPos holds 'x,y', used to restore the scroll position after an expand or
        /// collapse.
        /// </summary>
        private HtmlInputHidden hiddenImageID;
        private HtmlInputHidden hiddenPrintImage;
        private HtmlInputHidden hdnViewId;
        private HtmlInputHidden hdnMenuAction;
        private HtmlInputHidden hdnScrollPos;
        private HtmlInputHidden hdnRemoveDefaultSearchText;
        /// <summary>
        /// These fields hold the client-side search state. BuildContainerTable resets them on every
        /// build and passes their client IDs to SearchText.
        /// </summary>
        private HtmlInputHidden hdnSearchOriginalHTMLTable;
        private HtmlInputHidden hdnSearchIndex;
        private HtmlInputHidden hdnOriginalTableHTMLFlag;
        private HtmlInputHidden hdnActualCount;
        private HtmlInputHidden hdnTotalCount;
        private HtmlInputHidden hdnNextFlag;
        private HtmlInputHidden hdnPreviousFlag;
        private HtmlInputHidden hdnTxtBoxPreviousValue;
        /// <summary>
        /// The chart currently shown. BuildContainerTable, ibPlus_Click and SetDefaultChart load it
        /// from session or store it there.
        /// </summary>
        private Chart _Chart;
        /// <summary>
        /// Both menu builders reassign this field and return their own instance. Because
        /// BuildMenuItems builds the left menu first, the field ends up holding the right-hand
        /// menu.
        /// </summary>
        private ToolBarMenuButton MyToolBarMenuButton;
        private AspMenu LeftMenu;
        private AspMenu RightMenu;
        private Microsoft.SharePoint.WebControls.ScriptLink sl1;
        private Microsoft.SharePoint.WebControls.ScriptLink sl2;
        private Microsoft.SharePoint.WebControls.ScriptLink sl3;
        private Microsoft.SharePoint.WebControls.ScriptLink sl4;
        private Microsoft.SharePoint.WebControls.ScriptLink sl5;
        private Microsoft.SharePoint.WebControls.CssLink cl;
        private Microsoft.SharePoint.WebControls.CssLink cl1;
        private Microsoft.SharePoint.WebControls.CssLink c2;
        /// <summary>
        /// hdnMenuAction's load handler sets this flag, and BuildContainerTable reads it to decide
        /// whether the view should change.
        /// </summary>
        private bool _bIsMenuAction;
        private TableCell TdTotalCount;
        private LinkButton PreviousLinkButton;
        private LinkButton NextLinkButton;
        private TextBox SearchTextBox;
        private Image GoImage;
        /// <summary>
        /// Starts true and becomes false only in CreateChildControls, once all three lists exist.
        /// BuildContainerTable skips chart building while it is true. hiddenImageID_Load sets it
        /// back to true when saving an image fails.
        /// </summary>
        private bool bIsError = true;
        protected string returnValue;

        /// <summary>
        /// Gets or Sets the View Property Update Status
        /// </summary>
        public ePropertyUpdateStatus PropertyUpdateStatus;

        #endregion

        #region Web Part Properties

        /// <summary>
        /// Read-only; returns the control ID. The session key, list names, menu URLs and several
        /// element IDs are built from it, so each copy of the part on a page keeps its own state.
        /// </summary>
        [Bindable(true), Category("Manage People"), DefaultValue(""), Localizable(true), DisplayName("Web Part ID"), FriendlyNameAttribute("Web Part ID")]
        public string WebPartId
        {
            get { return this.ID; }
        }


        CacheConfiguration _objCacheConfig = new CacheConfiguration();
        /// <summary>
        ///  Caching Configuration Object
        /// </summary>
        public CacheConfiguration objCacheConfiguration
        {
            // Builds a new CacheConfiguration from the three caching properties on every read, so
            // callers always see the current settings. Every GetChart call and every menu URL
            // reads it again.
            get
            {
                return new CacheConfiguration(bIsCahingRequired, bCacheDefaultView, CacheTimeUnit);
            }
        }

        /// <summary>
        /// Backing field for CacheTimeUnit. Its value goes into every CacheConfiguration and is
        /// added to the menu URLs as CTU.
        /// </summary>
        Enumeration.CacheTimeUnit _enumCacheTime;

        /// <summary>
        /// This is to specify how often the cached data is refreshed.
        /// </summary>
        [FriendlyName("How Often Caching Required"), Bindable(true), Category("Caching"), Browsable(false), Localizable(true), DisplayName("How Often Caching Required")]
        public Enumeration.CacheTimeUnit CacheTimeUnit
        {
            get { return _enumCacheTime; }
            set { _enumCacheTime = value; }
        }
        

        bool _bIsCachingRequired = false;

        /// <summary>
        /// This is to specify whether Caching is required or not.
        /// If set to false, browser will not take the data from cache. From this it can be get wether users will get actual data or cached data.
        /// And If set to true then browser will take data from cache.
        /// </summary>
        [FriendlyName("Is Caching Required?"), Bindable(true), Category("Caching"), DefaultValue(false), Browsable(false), Localizable(true), DisplayName("Is Caching Required?")]
        public bool bIsCahingRequired
        {
            get { return _bIsCachingRequired; }
            set { _bIsCachingRequired = value; }
        }

        bool _bCacheDefaultView = false;
        /// <summary>
        /// Stored as a plain personalization property. BuildContainerTable sees it only through
        /// objCacheConfiguration.
        /// </summary>
        [FriendlyName("Cache Default View?"), Bindable(true), Category("Caching"), DefaultValue(false), Browsable(false), Localizable(true), DisplayName("Cache Default View?")]
        public bool bCacheDefaultView
        {
            get { return _bCacheDefaultView; }
            set { _bCacheDefaultView = value; }
        }
        /// <summary>
        /// This property is used to set/get whether to show Print button in OrgChart or not.
        /// </summary>
        [Resources("Orgchart_FriendlyName_EnablePrint_Heading", "Orgchart_FriendlyName_EnablePrint_Title", "Orgchart_FriendlyName_EnablePrint_Heading"), Bindable(true), DefaultValue(true), Browsable(true), Localizable(true)]
        public bool EnablePrintwebpart
        {
            get { return _enablePrintWebpart; }
            // Stores the new value first. Only when the value is true does it check the IE version
            // through RegistryOperations. If that check fails, it sets ErrorOccurred and throws
            // WebPartPageUserException, with the field already updated. Setting false never
            // throws, and CreateMyCustomLeftMenu depends on that when it turns printing off.
            set
            {
                _enablePrintWebpart = value;
                if (value == true)
                {
                    if (OrgChart_DAL.RegistryOperations.IsRequiredIEVersion() == false)
                    {
                        PropertyUpdateStatus = ePropertyUpdateStatus.ErrorOccurred;
                        throw new WebPartPageUserException(OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_EnablePrint_ErrorMessage));
                    }
                }
            }
        }

        /// <summary>
        /// This property is used to set/get whether to show Search box in OrgChart or not.
        /// </summary>
        [Resources("Orgchart_FriendlyName_EnableSearch_Heading", "Orgchart_FriendlyName_EnableSearch_Title", "Orgchart_FriendlyName_EnableSearch_Heading"), Bindable(true), DefaultValue(true), Browsable(true), Localizable(true)]
        public bool EnableSearchWebpart
        {
            get { return _enableSearchWebpart; }
            set
            {
                _enableSearchWebpart = value;
            }
        }
        /// <summary>
        /// Takes effect only outside browse mode. There, the tree builders stop creating people
        /// cards once limitusercount reaches _userCount.
        /// </summary>
        bool _IsLimitUserEnabled = false;

        /// <summary>
        /// This property is used to get and set whether Limit Users checkbox is checked or not
        /// </summary>
        [FriendlyName("Limit the number of users?"), Bindable(true), Category("Limit Users"), DefaultValue(false), Browsable(false), Localizable(true), DisplayName("Limit the number of users?")]
        public bool IsLimitUserEnabled
        {
            get { return _IsLimitUserEnabled; }
            set { _IsLimitUserEnabled = value; }
        }

        /// <summary>
        /// _userCount is the configured cap. limitusercount counts the people cards built in this
        /// request across all roots and levels. Its current value is also part of many element IDs,
        /// so the same person drawn twice still gets distinct IDs.
        /// </summary>
        int _userCount = 0;
        int limitusercount;

        /// <summary>
        /// This property is used to get and set Usercount of users
        /// </summary>
        [FriendlyName("User Count"), Bindable(true), Category("Limit Users"), Browsable(false), Localizable(true), DisplayName("User Count")]
        
        public string LimitUserCount
        {
            // Returns the stored cap as text. It is "0" until a value has been set.
            get
            {
                return _userCount.ToString();
            }
            set
            {
                // TryParse overwrites UserCount whether or not parsing succeeds.
                var UserCount = _userCount;
                if (!int.TryParse(value, out UserCount))
                {
                    PropertyUpdateStatus = ePropertyUpdateStatus.ErrorOccurred;
                    throw new WebPartPageUserException(OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_LimitUse_ErrorMessage));
                }
                // The accepted range is 0 to 1000 inclusive. '250' is stored, while '1001', '-1'
                // or 'ten' set ErrorOccurred and throw with the same localized message. A cap of 0
                // means that, with the limit on and outside browse mode, no people card is built
                // at all, because the first check compares 0 with 0.
                if (UserCount > 1000 || UserCount < 0)
                {
                    PropertyUpdateStatus = ePropertyUpdateStatus.ErrorOccurred;
                    throw new WebPartPageUserException(OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_LimitUse_ErrorMessage));
                }
                // The text has already passed TryParse, so this second parse cannot fail.
                _userCount = int.Parse(value);
                _strUserCount = value;
            }
        }

        /// Control toolbar settings in OrgChart
        [Bindable(true),
        DefaultValue(eToolbarType.FullToolbar),
            Resources("Orgchart_FriendlyName_ToolBarType_Heading", "Orgchart_FriendlyName_ToolBarType_Title", "Orgchart_FriendlyName_ToolBarType_Heading"),
        Localizable(true), Browsable(true)]
        public eToolbarType ToolbarType
        {
            // FullToolbar places _tblMenu in the menu row of the container. NoToolbar collapses
            // that row to zero height and zero font size.
            get { return _ToolbarType; }
            set { _ToolbarType = value; }
        }

        private eToolbarType _ToolbarType;

        string _strManagePeople;

        /// <summary>
        /// This property is used to get and set the Manage People Group Name
        /// </summary>
        [DefaultValue(""), Bindable(true), Resources("Orgchart_FriendlyName_ManagePeople_Heading", "Orgchart_FriendlyName_ManagePeople_Title", "Orgchart_FriendlyName_ManagePeople_Heading"), Browsable(true), Localizable(true)]
        public string GroupName
        {
            // Name of the SharePoint group whose members get the Manage People menu item.
            // CreateMyCustomLeftMenu passes it to EmployeeNode.IsCurrentUserInGroup.
            get { return _strManagePeople; }
            set { _strManagePeople = value; }
        }


        #region Hidden Fields

        string _statusInformationEncrypted = null;

        /// <summary>
        /// Stores the ProductStatus information in an encrypted form 
        /// </summary>
        [Bindable(true), Browsable(false)]
        public string StatusInformationEncrypted
        {
            // Persisted cipher text behind StatusInformation. The StatusInformation getter
            // decrypts it lazily, and its setter writes it.
            get { return _statusInformationEncrypted; }
            set { _statusInformationEncrypted = value; }
        }

        ProductStatusInfo _statusInformation = null;
        /// <summary>
        /// Holds the ProductStatus information 
        /// </summary>
        /// <remarks>Used _statusInformationEncrypted to store ProductStatus information in an encrypted form, 
        /// since ShaerePoint can store string properties only 
        /// </remarks>
        public ProductStatusInfo StatusInformation
        {
            get
            {
                // The first read decrypts the stored text into a ProductStatusInfo and caches it.
                // Later reads return the cached object.
                if (_statusInformation == null && !string.IsNullOrEmpty(_statusInformationEncrypted))
                {
                    _statusInformation = new ProductStatusInfo(Cryptography.Decrypt(_statusInformationEncrypted));
                }
                // With nothing stored, it creates a default status: no error, an empty message,
                // and both timestamps set two days before now. It encrypts the default at once so
                // it is persisted with the part.
                if (_statusInformation == null && string.IsNullOrEmpty(_statusInformationEncrypted))
                {
                    _statusInformation = new ProductStatusInfo();
                    _statusInformation.Error = false;
                    _statusInformation.ErrorMessage = "";
                    _statusInformation.LicenseLastVerifiedTime = DateTime.Now.AddDays(-2);
                    _statusInformation.VerifiedTime = DateTime.Now.AddDays(-2);
                    _statusInformationEncrypted = Cryptography.Encrypt(_statusInformation.ToString());
                }

                return _statusInformation;
            }
            set
            {
                // Encrypts value.ToString() and keeps both the object and its cipher text. A null
                // value throws at the ToString call.
                string decrypted = value.ToString();
                _statusInformationEncrypted = Cryptography.Encrypt(decrypted);
                _statusInformation = value;
            }
        }

        // Session Name of the WebPart
        public string ChartSessionName
        {
            // Per-instance names derived from WebPartId through Utils. CreateChildControls makes
            // sure the three lists exist, and ChartSessionName is the session key for the
            // serialized chart.
            get { return Utils.Get1OrgChartSessionName(WebPartId); }
        }
        // AllView List Name of the WebPart
        public string ViewListName
        {
            get { return Utils.Get1OrgChartViewListName(WebPartId); }
        }
        // Hidden User List Name For SharePoint Group of the WebPart
        public string HiddenUserListName
        {
            get { return Utils.Get1OrgChartHiddenUserListName(WebPartId); }
        }
        // Hidden User List Name For SharePoint List of the WebPart
        public string HiddenUserListNameForSpList
        {
            get { return Utils.Get1OrgChartHiddenUserListNameForSPList(WebPartId); }
        }
        #endregion
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Initializes a new instance of the OrgChart_Webpart class.
        /// </summary>
        public OrgChart()
        {

            /* Initialize all hidden fields. Their values will be used to 
            determine which pr of action user has selected */
            try
            {
                // The hidden fields are created in the constructor, so they already exist with
                // their Load handlers wired when CreateChildControls adds them to the page. Any
                // failure here is only logged.
                Localization.FillResources();
                this.PreRender += new EventHandler(OrgChart_PreRender);
                hdnMenuAction = new HtmlInputHidden();
                hdnMenuAction.EnableViewState = true;
                hdnMenuAction.Load += new EventHandler(hdnMenuAction_Load);
                hdnMenuAction.Value = "";

                hdnScrollPos = new HtmlInputHidden();
                hdnScrollPos.EnableViewState = true;
                hdnScrollPos.Load += new EventHandler(hdnScrollPos_Load);
                hdnScrollPos.Value = "";

                hdnViewId = new HtmlInputHidden();
                hdnViewId.EnableViewState = true;
                hdnViewId.Load += new EventHandler(hdn_Load);
                hdnViewId.Value = "";
                // onpropertychange is an Internet Explorer event. hdnViewId, hiddenImageID and
                // hiddenPrintImage all call the same client function, hdnViewId_onpropertychange,
                // when their value changes.
                hdnViewId.Attributes.Add("onpropertychange", "return hdnViewId_onpropertychange()");
                hiddenImageID = new HtmlInputHidden();
                hiddenImageID.EnableViewState = true;
                hiddenImageID.Load += new EventHandler(hiddenImageID_Load);
                hiddenImageID.Value = "";
                hiddenImageID.Attributes.Add("onpropertychange", "return hdnViewId_onpropertychange()");

                hiddenPrintImage = new HtmlInputHidden();
                hiddenPrintImage.EnableViewState = true;
                hiddenPrintImage.Value = "";
                hiddenPrintImage.Attributes.Add("onpropertychange", "return hdnViewId_onpropertychange()");

            }
            catch (Exception ex)
            {
                // Logs both the HTTP user name and the Windows identity of the thread, then the
                // exception with its stack trace and inner exception.
                Logger.Instance.LogComment("Impersonated User: "+HttpContext.Current.User.Identity.Name + "     Time: " + DateTime.Now.ToString()+"\r\nLogged in User: + "+WindowsIdentity.GetCurrent().Name);
                Logger.Instance.LogComment(ex.ToString() + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
            }


        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// This handles Edit page Cancel button click event
        /// </summary>
        protected void CancelEvent(object sender, EventArgs e)
        {
            // Registers a startup script that calls RedirectToUrl with the current request URL,
            // which reloads the page. The URL is encoded as an ECMAScript string literal, so
            // quotes in it cannot end the string early.
            Page.ClientScript.RegisterStartupScript(this.GetType(),
            "RefreshPage" + this.ClientID, @"
			<script language=""JavaScript"">
			 RedirectToUrl('" + SPHttpUtility.EcmaScriptStringLiteralEncode(this.Page.Request.Url.ToString()) + @"'); 
			</script>");
        }

        /// <summary>
        /// Empty override: closing the part runs no code of its own and does not call the base
        /// method.
        /// </summary>
        protected override void OnClosing(EventArgs e)
        {
        }

        /// <summary>
        /// Empty override: deleting the part runs no code of its own and does not call the base
        /// method.
        /// </summary>
        protected override void OnDeleting(EventArgs e)
        {
        }


        /// <summary>
        /// Runs after postback events, so it sees the final state of the tree for this request. It
        /// adds the search and alignment script links, then writes the root alignment data.
        /// </summary>
        protected void OrgChart_PreRender(Object sender, EventArgs e)
        {
            //Belwo every script and css links are required for search functionality.
            sl1 = new Microsoft.SharePoint.WebControls.ScriptLink();
            sl1.Language = "javascript";
            // Paths use the LCID of the current UI culture, so en-US (1033) gives
            // '/_layouts/1033/owsbrows.js'. sl4 is the exception and always points at 1033.
            sl1.AppRelativeTemplateSourceDirectory = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl1.Name = "owsbrows.js";

            sl2 = new Microsoft.SharePoint.WebControls.ScriptLink();
            sl2.AppRelativeTemplateSourceDirectory = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl2.Language = "javascript";
            sl2.Name = "ows.js";

            sl3 = new Microsoft.SharePoint.WebControls.ScriptLink();
            sl3.Language = "javascript";
            sl3.AppRelativeTemplateSourceDirectory = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl3.Name = "OrgChart_Search.js";

            sl4 = new Microsoft.SharePoint.WebControls.ScriptLink();
            sl4.Language = "javascript";
            sl4.AppRelativeTemplateSourceDirectory = "/_layouts/1033/";
            sl4.Name = "CORE.Js";

            sl5 = new Microsoft.SharePoint.WebControls.ScriptLink();
            sl5.Language = "javascript";
            sl5.AppRelativeTemplateSourceDirectory = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl5.Name = "OrgChart_Alignment.js";

            cl = new Microsoft.SharePoint.WebControls.CssLink();
            cl.DefaultUrl = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/styles/ows.css";

            cl1 = new Microsoft.SharePoint.WebControls.CssLink();
            cl1.DefaultUrl = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/styles/Core.css";

            c2 = new Microsoft.SharePoint.WebControls.CssLink();
            c2.DefaultUrl = SPControl.GetContextWeb(Context).ThemeCssUrl;
           

            // Only the search and alignment script links are added to the control tree here.
            this.Controls.Add(sl3);
            this.Controls.Add(sl5);
            try
            {
                // This runs after any plus/minus click handler, so the alignment entries match
                // each root's final expansion state. _txtRootNodeTables is null when
                // CreateChildControls stopped early.
                if (_txtRootNodeTables != null)
                {
                    _txtRootNodeTables.Text = GetRootNodeTableAllignmentParams();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString() + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
            }
        }

        /// <summary>
        /// This event is fired whenever ViewSelection changes from MenuLeft & MenuRight. ViewId is set to these menu selection
        /// </summary>
        private void hdn_Load(object sender, EventArgs e)
        {
            // Runs when hdnViewId loads, on the first request and on every postback. It rebuilds
            // the whole chart, the search box and the menus through BuildContainerTable.
            try
            {
                BuildContainerTable();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString() + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
                // Appends the error with a line break, so several errors can collect.
                // RenderWebPart prints the text in red after the chart.
                _strMessage = _strMessage + "<br>" + ex.Message;
            }


        }

        private string _strMessage = "";

        /// <summary>
        /// This event is fired when ScrollPosition hidden field's value is set. It stores ScrollPosition whether user clicked from 
        /// + or - sign. It is used to scroll page to the expanded level
        /// </summary>
        private void hdnScrollPos_Load(object sender, EventArgs e)
        {
            ///Do nothing. This is just empty event
        }

        /// <summary>
        /// This event is fired to get what Menu action was performed.
        /// </summary>
        private void hdnMenuAction_Load(object sender, EventArgs e)
        {
            // Only the exact lowercase string 'true' counts as a menu action. Empty or any other
            // value clears the flag.
            if (string.Equals(hdnMenuAction.Value, "true"))
                _bIsMenuAction = true;
            else
                _bIsMenuAction = false;
        }

        /// <summary>
        /// To get Image Ids for saving the image
        /// </summary>
        protected void hiddenImageID_Load(object sender, EventArgs e)
        {
            try
            {
                // Handles the save-as-image round trip. The browser puts the chart HTML into
                // hiddenImageID; this handler rewrites its URLs, saves it as an .htm file under
                // the layouts folder, and opens OrgChart_SaveImg.aspx in a new window with the
                // file name and an image name. An empty field ends the handler at once.
                if (hiddenImageID == null || hiddenImageID.Value == "")
                    return;
                string App_VirTail = _strCurrentWebUrl + "/_layouts";
                string Wfe_VirTail = GetServerUrl() + "/_layouts";
                string _strLayouts = PrintOperations.GetLayoutsPath(SPControl.GetContextWeb(Context).Site.WebApplication.Name);

                // One GUID names both files, so the capture is 'Capture_<guid>.htm' and the image
                // name is 'OrgChart_<guid>.jpg'.
                String MyGuid = System.Guid.NewGuid().ToString();
                String Capture_FileName = "Capture_" + MyGuid + ".htm";

                String Capture_FilePath = Path.Combine(_strLayouts, "OrgChart Web Pages", "OrgChartTempHTML", Capture_FileName);
                String ImgName = "OrgChart_" + MyGuid + ".jpg";

                if (hiddenImageID != null)
                {
                    if (hiddenImageID.Value != "")
                    {
                        string strTableHTML = hiddenImageID.Value;
                        string redirectPageUrl = String.Empty;
                        // The field is cleared before the HTML is processed, and RenderWebPart
                        // clears it again.
                        hiddenImageID.Value = "";

                        if (strTableHTML.Contains(Wfe_VirTail))
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail, "/_layouts");

                        if (strTableHTML.Contains(App_VirTail))
                            strTableHTML = strTableHTML.Replace(App_VirTail, "/_layouts");

                        strTableHTML = strTableHTML.Replace("/_layouts", Wfe_VirTail);

                        // For https sites, each known chart image URL is pointed at the layouts
                        // directory path with 'layouts' removed. Any other server-root layouts URL
                        // is pointed at the layouts directory itself, so the saved HTML refers to
                        // local paths.
                        if (Wfe_VirTail.Contains("https://"))
                        {
                            // Replace removes every occurrence of 'layouts' in the path, not only
                            // the last folder name.
                            string strTempPath = _strLayouts.Replace("layouts", "");

                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathMinus, strTempPath + strPathMinus);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathPlus, strTempPath + strPathPlus);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathLine, strTempPath + strPathLine);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrc, strTempPath + strPathImnrc);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrchdr, strTempPath + strPathImnrchdr);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrcidle, strTempPath + strPathImnrcidle);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrcidlebusy, strTempPath + strPathImnrcidlebusy);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrcoff, strTempPath + strPathImnrcoff);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrcOn, strTempPath + strPathImnrcOn);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathImnrcOnOff, strTempPath + strPathImnrcOnOff);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail + strPathPerson, strTempPath + strPathPerson);
                            strTableHTML = strTableHTML.Replace(Wfe_VirTail, _strLayouts);
                        }
                        // Swaps the core stylesheet placeholder for the stylesheet's path under
                        // the layouts directory.
                        strTableHTML = strTableHTML.Replace(OrgChart_DAL.Constants.GeneralConstants.strCorecssReplace, _strLayouts + OrgChart_DAL.Constants.GeneralConstants.strCoreCssFilePath);

                        // Saves with the encoding name of the request body. When there is no
                        // request, an empty encoding name is passed.
                        if (Page.Request != null)
                            PrintOperations.SaveHTMLFile(Capture_FilePath, strTableHTML, Page.Request.ContentEncoding.BodyName);
                        else
                            PrintOperations.SaveHTMLFile(Capture_FilePath, strTableHTML, "");

                        // The capture page gets both the saved HTML file name and the target image
                        // name. OpenNewWindow opens it in a window named SaveImageWindow.
                        redirectPageUrl = SPContext.Current.Web.Url + "/_layouts/OrgChart Web Pages/OrgChart_SaveImg.aspx?FileName=" + Capture_FileName + "&ImgName=" + ImgName;
                        this.Page.ClientScript.RegisterStartupScript(GetType(), "onload", "<script language=javascript>OpenNewWindow('" + redirectPageUrl + "','SaveImageWindow');</script>");

                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the message is appended to _tblMain as an extra row, and bIsError is
                // set to true.
                if ((ex != null) && (!string.IsNullOrEmpty(ex.Message)))
                {
                    // Cretae Table Cell 
                    bIsError = true;
                    TableCell tc = new TableCell();
                    TableRow tr = new TableRow();
                    tc.Controls.Add(GetMessageForViewStatus(ex.Message, false));
                    tr.Cells.Add(tc);
                    if (_tblMain != null)
                        _tblMain.Rows.Add(tr);
                }
            }
        }

        private string GetServerUrl()
        {
            string exactUrl = _strCurrentWebUrl;
            string subText = exactUrl.Contains("https://") ? "https://":"http://";
            string serverPath = string.Empty;
            string domainExtention = exactUrl.Substring(0, exactUrl.ToUpper().IndexOf(subText.ToUpper()) + subText.Length);
            exactUrl = exactUrl.Substring(exactUrl.ToUpper().IndexOf(subText.ToUpper()) + subText.Length);
            if (exactUrl.IndexOf("/") > -1)
            {
                serverPath = domainExtention + exactUrl.Substring(0, exactUrl.IndexOf("/"));
            }
            else
            {
                serverPath = domainExtention + exactUrl;
            }

            return serverPath;
        }

        #endregion

        #region Overridden Events

        /// <summary>
        /// If WPSTATE == 2 based on that CreateControl is called automatically
        /// </summary>
        protected override void CreateChildControls()
        {
            // Builds the control tree once per request. Session support and the three per-part
            // lists are checked first. Any failure adds a red message table and no chart controls,
            // and leaves bIsError true, so no chart is built. The UpdateProgress is added only on
            // the success path.
            UpdateProgress updateProgress1 = new UpdateProgress();
            updateProgress1.ProgressTemplate = new ProgressTemplate();

            try
            {
                _bIsSessionEnabled = true;
                // Reading Page.Session throws when the page has no session state. The chart keeps
                // its serialized state there, so without it only a message is shown.
                try { Page.Session.ToString(); }
                catch (Exception ex)
                {
                    _bIsSessionEnabled = false;
                    this.Controls.Add(GetMessageTable(Localization.GetValue(LocalizationKeys.CreateViewPage_SessionNotConfigured), true));
                    return;
                }
                this.Controls.Add(hiddenImageID);
                this.Controls.Add(hiddenPrintImage);

                ProductStatusInfo RetrievedProductStatus;
                // Chart.GetProductStatus receives the two stored timestamps. A non-null result
                // replaces StatusInformation, and SetPersonalizationDirty marks the changed
                // personalization to be saved.
                RetrievedProductStatus = Chart.GetProductStatus(StatusInformation.VerifiedTime, StatusInformation.LicenseLastVerifiedTime);
                if (RetrievedProductStatus != null)
                {
                    StatusInformation = RetrievedProductStatus;
                    SetPersonalizationDirty();
                }

                trMessage = new TableRow();

                // A status message goes into trMessage. When the status reports no error,
                // BuildContainerTable places that row in the container table; when it reports an
                // error, the row is the only control added.
                if (!string.IsNullOrEmpty(StatusInformation.ErrorMessage))
                {
                    TableCell tcMessage = new TableCell();
                    tcMessage.HorizontalAlign = HorizontalAlign.Center;
                    tcMessage.ColumnSpan = 2;
                    tcMessage.VerticalAlign = VerticalAlign.Middle;
                    tcMessage.Controls.Add(GetMessageTable(StatusInformation.ErrorMessage, true));
                    trMessage.Controls.Add(tcMessage);
                }

                if (!StatusInformation.Error)
                {
                    // To enforce that ChartViewList must be created            
                    if (!(OrgChart_DAL.View.CreateList(ViewListName, ViewListName, OrgChart_DAL.Constants.GeneralConstants.ChartViewListTemplateName).Equals(string.Empty)))
                    {
                        // To enforce that ChartHiddenUserList For SPGroup must be created
                        if (!(OrgChart_DAL.View.CreateList(HiddenUserListName, OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListDescription, OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListTemplateName).Equals(string.Empty)))
                        {
                            // To enforce that ChartHiddenUserList For SPList must be created
                            if (!(OrgChart_DAL.View.CreateList(HiddenUserListNameForSpList, OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListDescriptionForSpList, OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListTemplateName).Equals(string.Empty)))
                            {
                                // Reached only when all three CreateList calls returned a
                                // non-empty result. This is the one place bIsError is cleared,
                                // which lets BuildContainerTable draw the chart.
                                bIsError = false;
                                // The connector text boxes keep view state. Each list is rebuilt
                                // on every request, and ibPlus_Click checks what a list already
                                // holds before it appends.
                                _txtChildConnectors = new TextBox();
                                _txtChildConnectors.ID = "_txtChildConnectors";
                                _txtChildConnectors.BorderStyle = BorderStyle.None;
                                _txtChildConnectors.BorderWidth = Unit.Pixel(0);
                                _txtChildConnectors.ForeColor = Color.White;
                                _txtChildConnectors.Font.Size = FontUnit.Point(1);
                                _txtChildConnectors.Width = Unit.Pixel(1);
                                _txtChildConnectors.ReadOnly = true;
                                _txtChildConnectors.EnableViewState = true;

                                _txtRootNodeTables = new TextBox();
                                _txtRootNodeTables.ID = "_txtRootNodeTables";
                                _txtRootNodeTables.BorderStyle = BorderStyle.None;
                                _txtRootNodeTables.BorderWidth = Unit.Pixel(0);
                                _txtRootNodeTables.ForeColor = Color.White;
                                _txtRootNodeTables.Font.Size = FontUnit.Point(1);
                                _txtRootNodeTables.Width = Unit.Pixel(1);
                                _txtRootNodeTables.ReadOnly = true;
                                // No view state: PreRender refills this box from
                                // GetRootNodeTableAllignmentParams on every request.
                                _txtRootNodeTables.EnableViewState = false;
                                _txtRootNodeTables.Text = "";

                                _txtRootConnectors = new TextBox();
                                _txtRootConnectors.ID = "_txtRootConnectors";
                                _txtRootConnectors.BorderStyle = BorderStyle.None;
                                _txtRootConnectors.BorderWidth = Unit.Pixel(0);
                                _txtRootConnectors.ForeColor = Color.White;
                                _txtRootConnectors.Font.Size = FontUnit.Point(1);
                                _txtRootConnectors.Width = Unit.Pixel(1);
                                _txtRootConnectors.ReadOnly = true;
                                _txtRootConnectors.EnableViewState = true;

                                _txtPCChildConnectors = new TextBox();
                                _txtPCChildConnectors.ID = "_txtPCConnectors";
                                _txtPCChildConnectors.BorderStyle = BorderStyle.None;
                                _txtPCChildConnectors.BorderWidth = Unit.Pixel(0);
                                _txtPCChildConnectors.ForeColor = Color.White;
                                _txtPCChildConnectors.Font.Size = FontUnit.Point(1);
                                _txtPCChildConnectors.Width = Unit.Pixel(1);
                                _txtPCChildConnectors.ReadOnly = true;
                                _txtPCChildConnectors.EnableViewState = true;
                                _txtPCChildConnectors.Text = "";

                                _txtPCRootConnectors = new TextBox();
                                _txtPCRootConnectors.ID = "_txtPCRootConnectors";
                                _txtPCRootConnectors.BorderStyle = BorderStyle.None;
                                _txtPCRootConnectors.BorderWidth = Unit.Pixel(0);
                                _txtPCRootConnectors.ForeColor = Color.White;
                                _txtPCRootConnectors.Font.Size = FontUnit.Point(1);
                                _txtPCRootConnectors.Width = Unit.Pixel(1);
                                _txtPCRootConnectors.ReadOnly = true;
                                _txtPCRootConnectors.EnableViewState = true;
                                _txtPCRootConnectors.Text = "";

                                _txtGetImageId = new TextBox();
                                _txtGetImageId.ID = "_txtGetImageId";
                                _txtGetImageId.Visible = false;


                                _tblWebPart = new Table();
                                _tblContainer = new Table();
                                _tblMain = new Table();
                                tcChart = new TableCell();
                                tcChart.ID = "tcChart";
                                _tblMenu = new Table();
                                _TblSearch = new Table();
                                TblNavigationOuter = new Table();
                                TblNavigationButtons = new Table();
                                TdTotalCount = new TableCell();
                                PreviousLinkButton = new LinkButton();
                                NextLinkButton = new LinkButton();
                                SearchTextBox = new TextBox();
                                LeftMenu = new AspMenu();
                                RightMenu = new AspMenu();
                                GoImage = new Image();

                                // View state is off for the layout tables because
                                // BuildContainerTable rebuilds them from the session chart on
                                // every request.
                                _tblWebPart.EnableViewState = false;
                                _tblContainer.EnableViewState = false;
                                _tblMain.EnableViewState = false;
                                tcChart.EnableViewState = false;
                                _tblMenu.EnableViewState = false;
                                _TblSearch.EnableViewState = false;

                                // Controls added to ContentTemplateContainer become the panel's
                                // content, so they are sent back together on a partial postback.
                                Up = new System.Web.UI.UpdatePanel();
                                this.Controls.Add(Up);

                                // The search state fields sit inside the panel, so a partial
                                // refresh resends them. BuildContainerTable gives them fresh
                                // defaults on every build.
                                hdnSearchIndex = new HtmlInputHidden();
                                hdnSearchIndex.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnSearchIndex);

                                hdnOriginalTableHTMLFlag = new HtmlInputHidden();
                                hdnOriginalTableHTMLFlag.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnOriginalTableHTMLFlag);

                                hdnActualCount = new HtmlInputHidden();
                                hdnActualCount.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnActualCount);

                                hdnTotalCount = new HtmlInputHidden();
                                hdnTotalCount.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnTotalCount);

                                hdnNextFlag = new HtmlInputHidden();
                                hdnNextFlag.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnNextFlag);

                                hdnPreviousFlag = new HtmlInputHidden();
                                hdnPreviousFlag.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnPreviousFlag);

                                hdnTxtBoxPreviousValue = new HtmlInputHidden();
                                hdnTxtBoxPreviousValue.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnTxtBoxPreviousValue);

                                hdnRemoveDefaultSearchText = new HtmlInputHidden();
                                hdnRemoveDefaultSearchText.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnRemoveDefaultSearchText);

                                hdnSearchOriginalHTMLTable = new HtmlInputHidden();
                                hdnSearchOriginalHTMLTable.EnableViewState = false;
                                Up.ContentTemplateContainer.Controls.Add(hdnSearchOriginalHTMLTable);

                                //[START UP] UpdatePanel
                                Up.ContentTemplateContainer.Controls.Add(_txtChildConnectors);
                                // Order matters here. BuildContainerTable runs from hdnViewId's
                                // load handler and reads the flag that hdnMenuAction's load
                                // handler sets, so hdnMenuAction stays ahead of hdnViewId in this
                                // list.
                                Up.ContentTemplateContainer.Controls.Add(_txtRootNodeTables);
                                Up.ContentTemplateContainer.Controls.Add(_txtRootConnectors);
                                Up.ContentTemplateContainer.Controls.Add(_txtPCChildConnectors);
                                Up.ContentTemplateContainer.Controls.Add(_txtPCRootConnectors);
                                Up.ContentTemplateContainer.Controls.Add(_txtGetImageId);
                                Up.ContentTemplateContainer.Controls.Add(_tblWebPart);
                                Up.ContentTemplateContainer.Controls.Add(hdnMenuAction);
                                Up.ContentTemplateContainer.Controls.Add(hdnScrollPos);
                                Up.ContentTemplateContainer.Controls.Add(hdnViewId);
                                //[END UP]

                                this.Controls.Add(updateProgress1);
                            }
                            else
                            {
                                // A failure to create either hidden-user list shows ErrorMessage1.
                                // A failure to create the view list shows ErrorMessage2 instead.
                                string errMsgString = Localization.GetValue(LocalizationKeys.Orgchart_ErrorMessage1);
                                this.Controls.Add(GetMessageTable(errMsgString, true));
                            }
                        }
                        else
                        {
                            string errMsgString = Localization.GetValue(LocalizationKeys.Orgchart_ErrorMessage1);
                            this.Controls.Add(GetMessageTable(errMsgString, true));
                        }

                    }
                    else
                    {
                        string errMsgString = Localization.GetValue(LocalizationKeys.Orgchart_ErrorMessage2);
                        this.Controls.Add(GetMessageTable(errMsgString, true));
                    }
                }
                else
                {
                    // When the status reports an error, the status row is the only control added,
                    // and no chart controls are built.
                    this.Controls.Add(trMessage);
                }
            }
            catch (Exception ex)
            {
                // Any other failure here is logged and shown as the localized unknown-error
                // message.
                this.Controls.Add(GetMessageTable(Localization.GetValue(LocalizationKeys.Orgchart_UnknownError), true));
                Logger.Instance.LogComment(ex.ToString() + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));

            }
        }

        /// <summary>
        /// Called after CreateControl if WPSTATE == 3 which is HTML rendering state
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // When a property was just changed or cancelled in the tool pane, the chart is hidden,
            // an 'applying settings' box is written, and a startup script reloads the current URL,
            // so the next request builds with the new settings. The status is reset first, so the
            // reloaded page renders normally.
            try
            {
                if (PropertyUpdateStatus == ePropertyUpdateStatus.PropertyChanged || PropertyUpdateStatus == ePropertyUpdateStatus.PropertyCancelled)
                {
                    //Changing the status so now Property is not changed
                    PropertyUpdateStatus = ePropertyUpdateStatus.PropertyNotChanged;
                    //Hding the WebPart Table
                    if (_tblWebPart != null)
                    {
                        _tblWebPart.Visible = false;
                    }
                    //Writing HTML Header and Footer around "Please wait,applying settings..." Message
                    output.WriteLine(@"<table cellpadding=""6"" cellspacing=""0"" width=""100%"" style=""border-right: LightBlue 1px solid; border-top: LightBlue 1px solid; border-left: LightBlue 1px solid; border-bottom: LightBlue 1px solid;"">
                    <tr><td style=""height: 10px""></td></tr>
                    <tr><td align=""center"" valign=""middle"" style=""font-weight:bold;"">" + Localization.GetValue(LocalizationKeys.Orgchart_ApplyingSettings) + @"</td></tr>
                    <tr><td style=""height: 10px""></td></tr></table>");
                    //Redirecting the page to redisplay it so that page data is loaded and refreshed
                    Page.ClientScript.RegisterStartupScript(this.GetType(),
                    "RefreshPage" + this.ClientID, @"
			<script language=""JavaScript"">
			 RedirectToUrl('" + SPHttpUtility.EcmaScriptStringLiteralEncode(this.Page.Request.Url.ToString()) + @"'); 
			</script>");

                    return;
                }
                // Renders the child controls. The message box below, when there is one, is written
                // after them.
                this.RenderChildren(output);
                SPSecurity.CatchAccessDeniedException = false;

                if (_txtChildConnectors != null && _txtRootConnectors != null && _txtPCChildConnectors != null && _txtPCRootConnectors != null && _txtRootNodeTables != null)
                {
                    // Registered through ScriptManager against the UpdatePanel, so the call also
                    // runs after partial postbacks. It passes the client IDs of the five connector
                    // text boxes. The key includes ClientID, so several parts on one page do not
                    // overwrite each other's script.
                    ScriptManager.RegisterStartupScript(Up, this.GetType(), "Key1" + this.ClientID
                    , @"
			<script language=""JavaScript"">
			 AdjustChildrenLines('" + _txtChildConnectors.ClientID + @"','" + _txtRootConnectors.ClientID + @"','" + _txtPCChildConnectors.ClientID + @"','" + _txtPCRootConnectors.ClientID + @"','" + _txtRootNodeTables.ClientID + @"'); 
			</script>", false);
                }
                // Shows errors collected in _strMessage, for example by hdn_Load, in a red
                // bordered box after the chart.
                if (_strMessage != "")
                {
                    output.WriteLine(@"<table cellpadding=""6"" cellspacing=""0"" width=""100%"" style=""border-right: LightBlue 1px solid; border-top: LightBlue 1px solid; border-left: LightBlue 1px solid; border-bottom: LightBlue 1px solid;"">
                    <tr><td style=""height: 10px""></td></tr>
                    <tr><td align=""center"" valign=""middle"" style=""font-weight:bold; color:Red"">" + _strMessage + @"</td></tr>
                    <tr><td style=""height: 10px""></td></tr></table>");
                }
                
                // Empties the server-side values of the three transient hidden fields once
                // rendering is done.
                hdnViewId.Value = "";
                hiddenImageID.Value = "";
                hiddenPrintImage.Value = "";
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString() + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));

            }
        }

        /// <summary>
        /// To Display Webpart EditPane (ToolPart)
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            // Returns four tool parts in this order: the custom property part, the standard web
            // part part, the limit-users part and the caching part. The limit and caching
            // properties are Browsable(false), so the generic custom property pane does not list
            // them.
            ToolPart[] toolparts = new ToolPart[4];
            WebPartToolPart wptp = new WebPartToolPart();
            CustomPropertyToolPart custom = new CustomPropertyToolPart();
            toolparts[0] = custom;
            toolparts[1] = wptp;
            LimitUsersToolPart limitUsersToolpart = new LimitUsersToolPart();
            toolparts[2] = limitUsersToolpart;
            CachingToolPart cachingToolPart = new CachingToolPart();
            toolparts[3] = cachingToolPart;
            return toolparts;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #endregion

        #region User Defined Methods

        /// <summary>
        /// Fills _tblMain with the chart, or with a message, then wraps it in _tblContainer and
        /// _tblWebPart together with the menu row and the search box. It also wires the client
        /// search handlers and builds both menus. It runs on every request, so the whole layout is
        /// rebuilt from the session chart each time.
        /// </summary>
        public void BuildContainerTable()
        {
            TableRow tr0 = new TableRow();
            TableCell tcHeaderCell = new TableCell();
            TableRow tr1 = new TableRow();
            TableCell tcMenuRow = new TableCell();
            TableRow tr2 = new TableRow();
            TableCell tcLeftSpacer = new TableCell();
            TableRow tr3 = new TableRow();
            TableCell tcRightSpacer = new TableCell();
            TableRow tr4 = new TableRow();
            TableCell tcFooterCell = new TableCell();
            TableRow trSearch = new TableRow();
            trSearch.VerticalAlign = VerticalAlign.Top;

            String strMessage = string.Empty;
            Boolean bIsElseNeccesity = false;
            Boolean bIsViewError = false;

            // Table IDs start with the part ID, so two parts on one page get distinct IDs.
            _tblMain.ID = this.ID + "_tblMain";
            _tblMain.CellPadding = 0;
            _tblMain.CellSpacing = 0;
            _tblMain.BorderStyle = BorderStyle.None;
            _tblMain.BorderWidth = Unit.Pixel(0);

            _tblContainer.ID = this.ID + "_tblContainer";
            _tblContainer.CellPadding = 0;
            _tblContainer.CellSpacing = 0;
            _tblContainer.BorderStyle = BorderStyle.Solid;
            _tblContainer.BorderColor = Color.LightBlue;
            _tblContainer.BorderWidth = Unit.Pixel(1);
            _tblContainer.Width = Unit.Percentage(100);
            _tblContainer.HorizontalAlign = HorizontalAlign.Center;

            tcLeftSpacer.Width = Unit.Pixel(5);
            tcLeftSpacer.Wrap = false;
            tcLeftSpacer.Text = "<div style=\"width:5px\"></div>";
            tcRightSpacer.Height = Unit.Pixel(3);
            tcRightSpacer.Wrap = false;

            tcHeaderCell.ColumnSpan = 2;
            tcMenuRow.ColumnSpan = 2;
            tcFooterCell.ColumnSpan = 2;
            tcRightSpacer.ColumnSpan = 2;

            // With this false, an access-denied error is thrown to this code instead of being
            // turned into a redirect to the access-denied page.
            SPSecurity.CatchAccessDeniedException = false;

            if (!bIsError)
            {
                int iViewId = -1;
                // With no view ID posted, the value stays -1, which means the default view. A
                // non-numeric value such as 'abc' also becomes -1, and the field is reset to '-1'.
                if (!string.IsNullOrEmpty(hdnViewId.Value))
                {
                    if (!(int.TryParse(hdnViewId.Value, out iViewId)))
                    {
                        iViewId = -1;
                        hdnViewId.Value = "-1";
                    }
                }
                View ChartView = null;
                string strContextSiteUrl = SPContext.Current.Web.Url;

                try
                {
                    // Three cases. With no requested view and an empty view list, the create-view
                    // prompt with its link is shown. With no chart in session, one is built for
                    // the requested or the default view. Otherwise the session chart is reused and
                    // rebuilt only when the view menu was used.
                    if ((iViewId == -1) && (View.GetViewListItemCount(ViewListName) == 0))
                    {
                        bIsViewError = true;
                        bIsElseNeccesity = true;

                        strMessage = Localization.GetValue(LocalizationKeys.Orgchart_CreateViewMessage);
                    }
                    else if (Page.Session[ChartSessionName] == null)
                    {
                        // A view ID arrived without a chart in session, for example on the first
                        // load after a view was created or edited.
                        if (iViewId != -1)
                        {
                            // Get the view which had been newly added or modified
                            ChartView = new View(iViewId, ViewListName);
                            // Whether the view is available
                            if (ChartView.ViewId != -1)
                            {
                                // GetChart receives the view, the hidden-user list name for that
                                // view's data source, the part ID, the caching settings and the
                                // site URL. The result is serialized into session, so later
                                // postbacks, including expand and collapse clicks, reuse it.
                                _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
                                // Store the New Created Chart in Session
                                Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);
                            }
                            else
                            {
                                // The 'Deafult' or any other view is deleted. Take the Default View and load the chart. If default also not available then prompt the message that
                                // please create or set default view 
                                ChartView = View.GetDefaultView(ViewListName);
                                // The requested view no longer exists, so the default view is
                                // used. If that is missing too, the set-default-view message is
                                // shown.
                                if (ChartView.ViewId != -1)
                                {
                                    _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
                                    Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);
                                }
                                else
                                {
                                    bIsViewError = true;
                                    strMessage = Localization.GetValue(LocalizationKeys.Orgchart_SetDefaultViewMessage);
                                }
                            }
                        }
                        else
                        {
                            // Get default view and create chart
                            ChartView = View.GetDefaultView(ViewListName);

                            // Whether the default view is available
                            if (ChartView.ViewId != -1)
                            {
                                // Same build-and-store step as above, here for the default view.
                                _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
                                Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);

                            }
                            else
                            {
                                bIsViewError = true;
                                strMessage = Localization.GetValue(LocalizationKeys.Orgchart_SetDefaultViewMessage);
                            }

                        }
                    }
                    else
                    {
                        // The session chart keeps each node's Expanded flag, so a postback redraws
                        // the tree as the user left it.
                        _Chart = (Chart)Serialization.DeSerialize((byte[])Page.Session[ChartSessionName]);
                        // Without a menu action the deserialized chart is used as it is, and
                        // ChartView stays null.
                        if (_bIsMenuAction)
                        {
                            // Get the view which had been newly added or modified
                            ChartView = new View(iViewId, ViewListName);

                            // if the Current Chart's new View Id is available, now View Id of Chart changed at runtime
                            if (ChartView.ViewId != -1)
                            {

                                // If View is modified the sessions again need to recreate hence the following check and setting of session set
                                if (!(_Chart.ChartView.DataSource).Equals(ChartView.DataSource) || (objCacheConfiguration.IsCachingRequired && objCacheConfiguration.IsCacheOnlyDefaultView || (_Chart.ChartView.ViewName != ChartView.ViewName)))
                                {
                                    // The condition reads A || ((B && C) || D), because && binds
                                    // tighter than ||. The chart is rebuilt when the data source
                                    // differs, when caching is on with only the default view
                                    // cached, or when the view name differs. Otherwise the cached
                                    // nodes are kept and only the view settings are swapped in, so
                                    // expansion state survives.
                                    _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
                                }
                                else
                                {
                                    _Chart.ChartView = ChartView;
                                }
                            }
                            else
                            {
                                // The chosen view is deleted: take the default view
                                ChartView = View.GetDefaultView(ViewListName);
                                // The chosen view is gone, so a fresh chart is built from the
                                // default view.
                                _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
                            }

                            // Stores the rebuilt or updated chart so the next postback sees the
                            // switched view.
                            Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);
                        }

                    }
                    // hdnViewId is updated only when a view was loaded in this request. On a plain
                    // postback that reuses the session chart, the field keeps the posted value.
                    if (ChartView != null)
                        hdnViewId.Value = ChartView.ViewId.ToString();

                }
                catch (RecursiveManagerReferenceException rmrex)
                {
                    // Each failure stores its message and sets the view error flag, so the message
                    // is shown in place of the chart.
                    strMessage = rmrex.Message;
                    bIsViewError = true;
                    Logger.Instance.LogComment(rmrex.ToString());
                }
                catch (ProfilesIOException piex)
                {
                    strMessage = piex.Message;
                    bIsViewError = true;
                    Logger.Instance.LogComment(piex.ToString());
                }
                catch (Exception oex)
                {
                    strMessage = oex.Message;
                    bIsViewError = true;
                    Logger.Instance.LogComment(oex.ToString());
                }

                // Draws the tree only when a chart was obtained without error. A chart with no
                // root nodes gets the 'no data' message instead.
                if (!bIsViewError && _Chart != null)
                {
                    if ((_Chart.RootNodes != null) && (_Chart.RootNodes.Length > 0))
                    {
                        try
                        {
                            // Both arrays get one row per root, even when the user limit stops the
                            // loop early. Rows that stay unfilled keep null entries, and
                            // GetRootNodeTableAllignmentParams skips them.
                            _IdTables = new Table[_Chart.RootNodes.Length, _iIdTablesColCount];
                            _strRootNodeIdsArr = new String[_Chart.RootNodes.Length, 2];
                            int iRootNodeCounter = 0;

                            foreach (EmployeeNode RootNode in _Chart.RootNodes)
                            {
                                // Outside browse mode, with the limit on, the loop stops once the
                                // count of built cards reaches the cap. With a cap of 3, the first
                                // root is card 1, and after three cards across all levels no
                                // further root is drawn.
                                if (IsLimitUserEnabled)
                                {
                                    if (!(WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode) && limitusercount == _userCount)
                                    {
                                        break;
                                    }
                                }
                                // Counted before the root's table is built, so the root's element
                                // IDs carry the new value.
                                limitusercount++;

                                TableCell tc = new TableCell();
                                // With exactly one child, the root is laid out left-aligned
                                // instead of centered, and its connectors use cell borders instead
                                // of images.
                                Boolean bSingleChildNode = (RootNode.Children != null && RootNode.Children.Length == 1) ? true : false;
                                ePeopleCardStyle Style = ePeopleCardStyle.Normal;


                                // Roots use the ten-argument GetNodeTable, which wraps level-1
                                // cards in the tracked tables and passes the child count as the
                                // column span (1 when there are no children).
                                Table tblRootNodeTable = GetNodeTable(RootNode, (RootNode.Children == null ? 1 : RootNode.Children.Length), NodeType.RootNode, RootNode.Expanded, (bool)bSingleChildNode, Style, _Chart.ChartView.IsPCWidthFixed, _Chart.ChartView.PeopleCardWidth, _Chart.ChartView.PeopleCardWidthUnit, _Chart.ChartView.PCImageWidth);
                                tblRootNodeTable.CellPadding = 0;
                                tblRootNodeTable.CellSpacing = 0;
                                tblRootNodeTable.BorderStyle = BorderStyle.None;
                                tblRootNodeTable.BorderWidth = Unit.Pixel(0);


                                String strRootNodeAllignPrams = "";
                                // Fills the root table's lower rows and returns
                                // 'rootConnectors?childConnectors'. strRootNodeAllignPrams comes
                                // back as 'firstChildVLine:lastChildVLine', or empty when the root
                                // has no children or is collapsed.
                                String strConnectorIds = BuildCompleteTree(RootNode, tblRootNodeTable, out strRootNodeAllignPrams, _Chart.ChartView.IsPCWidthFixed, _Chart.ChartView.PeopleCardWidth, _Chart.ChartView.PeopleCardWidthUnit);
                                // Moves to the next row only after the root's tree is built,
                                // because GetNodeTable and AddConnectorsToRoodNode both write this
                                // root's wrapper tables into the current row.
                                _iCntIdTables += 1;
                                _strRootNodeIdsArr[iRootNodeCounter, 0] = RootNode.UserGuid;
                                _strRootNodeIdsArr[iRootNodeCounter++, 1] = strRootNodeAllignPrams;

                                if (strConnectorIds != "")
                                {
                                    // A result such as 'H1:H2:V:C1:C3?L2:X,L3:Y' adds
                                    // 'H1:H2:V:C1:C3' to the root list and 'L2:X,L3:Y' to the
                                    // child list. Each is comma-joined with whatever earlier roots
                                    // added.
                                    string[] strConnectorIdsAraay = strConnectorIds.Split("?".ToCharArray());
                                    if (strConnectorIdsAraay.Length >= 1 && strConnectorIdsAraay[0] != "")
                                    {
                                        if (_txtRootConnectors.Text.Equals(""))
                                            _txtRootConnectors.Text = strConnectorIdsAraay[0];
                                        else
                                            _txtRootConnectors.Text = _txtRootConnectors.Text + "," + strConnectorIdsAraay[0];
                                    }
                                    if (strConnectorIdsAraay.Length >= 2 && strConnectorIdsAraay[1] != "")
                                    {
                                        if (_txtChildConnectors.Text.Equals(""))
                                            _txtChildConnectors.Text = strConnectorIdsAraay[1];
                                        else
                                        {
                                            _txtChildConnectors.Text = _txtChildConnectors.Text + "," + strConnectorIdsAraay[1];
                                        }
                                    }
                                }
                                tc.Controls.Add(tblRootNodeTable);
                                trSearch.Cells.Add(tc);
                            }
                            // All roots share one row of _tblMain, one cell per root, which is the
                            // single-row shape FindNodeTableRecurr expects at level 1.
                            _tblMain.Rows.Add(trSearch);
                        }
                        catch (RecursiveManagerReferenceException rmrex)
                        {
                            // Build failures become a message cell in the same row. The cells of
                            // roots drawn before the failure stay in place.
                            TableCell tc = new TableCell();
                            tc.Controls.Add(GetMessageForViewStatus(rmrex.Message, false));
                            trSearch.Cells.Add(tc);
                            _tblMain.Rows.Add(trSearch);
                        }
                        catch (ProfilesIOException piex)
                        {
                            TableCell tc = new TableCell();
                            tc.Controls.Add(GetMessageForViewStatus(piex.Message, false));
                            trSearch.Cells.Add(tc);
                            _tblMain.Rows.Add(trSearch);
                        }
                        catch (Exception oex)
                        {
                            TableCell tc = new TableCell();
                            tc.Controls.Add(GetMessageForViewStatus(Localization.GetValue(LocalizationKeys.Orgchart_UnknownError), false));
                            Logger.Instance.LogComment(oex.ToString());
                            trSearch.Cells.Add(tc);
                            _tblMain.Rows.Add(trSearch);
                        }
                    }
                    else
                    {
                        // The chart has no root nodes.
                        TableCell tc = new TableCell();
                        tc.Controls.Add(GetMessageForViewStatus(Localization.GetValue(LocalizationKeys.Orgchart_GetMessageTable_Message), false));
                        trSearch.Cells.Add(tc);
                        _tblMain.Rows.Add(trSearch);
                    }
                }
                else
                {
                    TableCell tc = new TableCell();

                    // When no specific error text was collected, the set-default-view prompt is
                    // shown. bIsElseNeccesity adds the create-view link.
                    if (string.IsNullOrEmpty(strMessage))
                    {
                        strMessage = Localization.GetValue(LocalizationKeys.Orgchart_SetDefaultViewMessage);
                    }
                    tc.Controls.Add(GetMessageForViewStatus(strMessage, bIsElseNeccesity));
                    trSearch.Cells.Add(tc);
                    _tblMain.Rows.Add(trSearch);
                }
            }

            // Without the full toolbar, the menu row is squeezed to zero height, but the menus are
            // still built below.
            if (_ToolbarType == eToolbarType.FullToolbar)
            {
                tcMenuRow.Controls.Add(_tblMenu);
            }
            else
            {
                tcMenuRow.Height = Unit.Pixel(0);
                tcMenuRow.Font.Size = FontUnit.Point(0);
            }
            tcChart.Controls.Add(_tblMain);
            tcChart.HorizontalAlign = HorizontalAlign.Center;

            // The container rows are added in this order: header, menu, footer, message, the chart
            // row (5px spacer plus chart cell), and a bottom spacer.
            tr0.Cells.Add(tcHeaderCell);
            tr1.Cells.Add(tcMenuRow);
            tr4.Cells.Add(tcFooterCell);
            tr2.Cells.Add(tcLeftSpacer);
            tr2.Cells.Add(tcChart);
            tr3.Cells.Add(tcRightSpacer);
            // this is the output tableed created from the whole HTML. We have added one
            // column and three row to add menus to it

            _tblContainer.Rows.Add(tr0);
            _tblContainer.Rows.Add(tr1);
            _tblContainer.Rows.Add(tr4);
            _tblContainer.Rows.Add(trMessage);

            // This is the chart generated from the code. Its my responsibility to insert the 
            // newly generated table inside the column.
            _tblContainer.Rows.Add(tr2);
            _tblContainer.Rows.Add(tr3);

            TableRow tr = new TableRow();
            {

                TableCell tc7 = new TableCell();
                tc7.Height = Unit.Pixel(2);
                tc7.Wrap = false;
                tr.Cells.Add(tc7);

                TableRow tr3i = new TableRow();
                {
                    TableCell tc5j = new TableCell();
                    tc5j.HorizontalAlign = HorizontalAlign.Right;
                    tr3i.Cells.Add(tc5j);
                    // _tblWebPart's first row holds the right-aligned search cell, then an empty
                    // row, then a row holding the container table.
                    _tblWebPart.Rows.Add(tr3i);

                    tr = new TableRow();

                    tc7 = new TableCell();
                    tr.Cells.Add(tc7);
                    _tblWebPart.Rows.Add(tr);

                    tr = new TableRow();

                    tc7 = new TableCell();
                    tc7.Height = Unit.Pixel(2);
                    tc7.Wrap = false;
                    tc7.Controls.Add(_tblContainer);
                    tr.Cells.Add(tc7);
                    _tblWebPart.Rows.Add(tr);

                    _tblWebPart.Width = Unit.Percentage(100);
                    _tblWebPart.HorizontalAlign = HorizontalAlign.Center;
                    _tblWebPart.CellPadding = 0;
                    _tblWebPart.CellSpacing = 0;
                    _tblWebPart.BorderStyle = BorderStyle.None;
                    _tblWebPart.BorderWidth = Unit.Pixel(0);

                    // With search off, the search cell collapses to zero height.
                    if (_enableSearchWebpart)
                    {
                        tc5j.Controls.Add(CreateSearchTable());
                    }
                    else
                    {
                        tc5j.Height = Unit.Pixel(0);
                        tc5j.Font.Size = FontUnit.Point(0);
                    }
                    {
                        {
                            {
                                {
                                    // Clicking the box calls RemoveSearchBoxText with the box and
                                    // the hdnRemoveDefaultSearchText field. Enter in the box is
                                    // routed through checkenter to the Go image.
                                    SearchTextBox.Attributes.Add("onclick", "return RemoveSearchBoxText('" + SearchTextBox.ClientID + "','" + hdnRemoveDefaultSearchText.ClientID + "');");
                                    SearchTextBox.Attributes.Add("onkeypress", "return checkenter(event, '" + GoImage.ClientID + "')");
                                    // Search functionality
                                    GoImage.Attributes.Add("onclick", "return SearchText('" + SearchTextBox.ClientID + "','" + tcChart.ClientID + "','" + TdTotalCount.ClientID + "','" + NextLinkButton.ClientID + "','" + PreviousLinkButton.ClientID + "','" + TblNavigationOuter.ClientID + "','new','" + hdnSearchOriginalHTMLTable.ClientID + "','" + hdnSearchIndex.ClientID + "','" + hdnOriginalTableHTMLFlag.ClientID + "','" + hdnActualCount.ClientID + "','" + hdnTotalCount.ClientID + "','" + hdnNextFlag.ClientID + "','" + hdnPreviousFlag.ClientID + "','" + hdnTxtBoxPreviousValue.ClientID + "', '" + WebPartId + "_SearchSpan');");
                                    // Previous and Next call the same SearchText with mode
                                    // 'previous' or 'next' instead of 'new'. All three share the
                                    // same hidden state fields and the '<part ID>_SearchSpan'
                                    // name.
                                    PreviousLinkButton.Attributes.Add("onclick", "return SearchText('" + SearchTextBox.ClientID + "','" + tcChart.ClientID + "','" + TdTotalCount.ClientID + "','" + NextLinkButton.ClientID + "','" + PreviousLinkButton.ClientID + "','" + TblNavigationOuter.ClientID + "','previous','" + hdnSearchOriginalHTMLTable.ClientID + "','" + hdnSearchIndex.ClientID + "','" + hdnOriginalTableHTMLFlag.ClientID + "','" + hdnActualCount.ClientID + "','" + hdnTotalCount.ClientID + "','" + hdnNextFlag.ClientID + "','" + hdnPreviousFlag.ClientID + "','" + hdnTxtBoxPreviousValue.ClientID + "', '" + WebPartId + "_SearchSpan');");
                                    NextLinkButton.Attributes.Add("onclick", "return SearchText('" + SearchTextBox.ClientID + "','" + tcChart.ClientID + "','" + TdTotalCount.ClientID + "','" + NextLinkButton.ClientID + "','" + PreviousLinkButton.ClientID + "','" + TblNavigationOuter.ClientID + "','next','" + hdnSearchOriginalHTMLTable.ClientID + "','" + hdnSearchIndex.ClientID + "','" + hdnOriginalTableHTMLFlag.ClientID + "','" + hdnActualCount.ClientID + "','" + hdnTotalCount.ClientID + "','" + hdnNextFlag.ClientID + "','" + hdnPreviousFlag.ClientID + "','" + hdnTxtBoxPreviousValue.ClientID + "', '" + WebPartId + "_SearchSpan');");
                                    // Assigning some default values
                                    hdnMenuAction.Value = "";
                                    // Search state is reset to its defaults on every build, and
                                    // hdnMenuAction is cleared, so a later postback is not taken
                                    // as a menu action unless the client sets it again.
                                    hdnSearchIndex.Value = "0";
                                    hdnOriginalTableHTMLFlag.Value = "false";
                                    hdnActualCount.Value = "0";
                                    hdnTotalCount.Value = "0";
                                    hdnNextFlag.Value = "false";
                                    hdnPreviousFlag.Value = "false";
                                    hdnTxtBoxPreviousValue.Value = "";
                                    hdnRemoveDefaultSearchText.Value = "false";
                                    hdnSearchOriginalHTMLTable.Value = "";
                                    //***************************************************************************************
                                    // To ensure that when the page loads again when enter key is pressed, default button has the firing eventhandler.
                                    this.Page.Form.Attributes.Add("onkeypress", "javascript:return FireDefaultButton(event)");
                                    //***************************************************************************************
                                }
                                // Builds both menus even with NoToolbar. Only the menu row decides
                                // whether _tblMenu is shown.
                                BuildMenuItems();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This event builds the chart control in the case of the various online modes
        /// - Page load / Refresh
        /// - Create New View
        /// - Modify Existing View
        /// 
        /// The chart is created based on all the Program Arguments.
        /// </summary>
        public String BuildCompleteTree(EmployeeNode RootNode, Table tblRoot, out string strRootNodeAllignPrams, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            // Returns an empty string whenever nothing is drawn below the root: the limit is
            // reached, the root has no children, or it is collapsed.
            strRootNodeAllignPrams = string.Empty;

            if (IsLimitUserEnabled)
            {
                if (!(WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode) && limitusercount == _userCount)
                {
                    return "";
                }
            }
            string strConnectorIds = "";

            // A root with no children gets no expand button: setting the text of row 1, cell 0 to
            // empty clears the plus button.
            if (RootNode.Children == null)
            {
                TableRow tr = tblRoot.Rows[1];
                TableCell tc = tr.Cells[0];
                tc.Text = "";
                return "";
            }

            if (RootNode.Expanded == false)
            {
                return "";
            }

            Boolean bSingleChildNode = (RootNode.Children.Length == 1 ? true : false);
            // Adds the vertical-line row and the horizontal-line row to the root table. The result
            // has three comma-separated IDs.
            String strParentIds = AddConnectorsToRoodNode(RootNode.UserGuid, RootNode.Children.Length, tblRoot, bSingleChildNode, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);
            String[] aryParentIds = strParentIds.Split(",".ToCharArray());

            // Anything other than three IDs means nothing is connected, so the tree stops here.
            if (aryParentIds.Length != 3)
            {
                return "";
            }
            // Despite the names, the three parts come in the order AddConnectorsToRoodNode returns
            // them: first horizontal line, second horizontal line, then the root's vertical line.
            string strRootVId = aryParentIds[0];
            string strRootHId1 = aryParentIds[1];
            string strRootHId2 = aryParentIds[2];

            string strFirstChildId = "";
            string strLastChildId = "";
            Boolean bFirstChild = true;

            TableRow trChildConnectors = new TableRow();
            TableRow trParent = new TableRow();

            // Each child adds one connector cell and one table cell. Both rows are attached to the
            // root table after the loop.
            foreach (EmployeeNode Node in RootNode.Children)
            {
                if (IsLimitUserEnabled)
                {
                    if (!(WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode) && limitusercount == _userCount)
                    {
                        break;
                    }
                }
                TableCell tc1 = new TableCell();
                TableCell tc2 = new TableCell();

                limitusercount++;
                // The ID uses the count after this child is counted, so it is unique within the
                // request.
                string courentVLineId = ClientID + "_divLevel1ChildVline_" + Node.UserGuid + "_" + limitusercount;

                // With a single child, the connector cell is collapsed, and the root's
                // border-drawn connector reaches the child directly.
                if (RootNode.Children.Length == 1)
                {
                    tc1.Font.Size = FontUnit.Point(0);
                    tc1.Height = Unit.Pixel(0);
                }
                else
                {
                    // With several children, each gets a 16px-high vertical line image, centered
                    // in a table as wide as a people card.
                    tc1.Text = "<TABLE style=\"WIDTH: " + iPCWidth + PeopleCard.GetShortWidthUnit(ePCWidthUnit) + @"; HEIGHT: 16px"" cellSpacing=""0"" cellPadding=""0"" border=""0"">
                    <TR><TD style=""HEIGHT: 16px"" align=""center"" ><IMG id=""" + courentVLineId + "\" src=\"" + strLinePath + "\" style=\"DISPLAY: inline; WIDTH:2px; HEIGHT: 100%\" ms_positioning=\"FlowLayout\"></IMG> </TD></TR>" +
                    "</TABLE>";
                }

                tc1.HorizontalAlign = HorizontalAlign.Left;
                trChildConnectors.Cells.Add(tc1);
                // Only the first and the last child line IDs are kept. The root's horizontal lines
                // must span between them.
                if (bFirstChild)
                {
                    strFirstChildId = courentVLineId;
                    bFirstChild = false;
                }
                strLastChildId = courentVLineId;

                String m_strPCId;
                int m_PCApproximateHt;
                string strLevel1ChildChilinId;

                ePeopleCardStyle Style = ePeopleCardStyle.Normal;
                // bShowHorizontalLine is false, so level-2 cards are drawn without a horizontal
                // line. The ten-argument overload's parameter order differs, and here
                // bIsPCWidthFixed comes before the card style.
                Table tblChild = GetNodeTable(Node, COLSPAN_OF_CHILD_TABLE_HEADER_NODE, NodeType.ChildNode, Node.Expanded, false, _Chart.ChartView.IsPCWidthFixed, Style, _Chart.ChartView.PeopleCardWidth, _Chart.ChartView.PeopleCardWidthUnit, _Chart.ChartView.PCImageWidth, false, out m_strPCId, out m_PCApproximateHt, out strLevel1ChildChilinId);

                // The recursion fills this child's table with its own descendants and returns
                // their connector pairs.
                String strChildConnectors = BuildOtherLevelTree(Node, tblChild);
                if (strChildConnectors != "")
                {
                    if (strConnectorIds == "")
                        strConnectorIds = strChildConnectors;
                    else
                        strConnectorIds = strConnectorIds + "," + strChildConnectors;
                }

                // Pairs this child's vertical line with its people card ID, as 'line:card',
                // comma-joined across children.
                if (_txtPCRootConnectors.Text == "")
                {
                    _txtPCRootConnectors.Text = courentVLineId + ":" + m_strPCId;
                }
                else
                {
                    _txtPCRootConnectors.Text = _txtPCRootConnectors.Text + "," + courentVLineId + ":" + m_strPCId;
                }
                tc2.VerticalAlign = VerticalAlign.Top;
                tc2.Controls.Add(tblChild);
                trParent.Cells.Add(tc2);

            }

            // These become rows 4 and 5 of the root table, the positions FindNodeTableRecurr
            // expects.
            tblRoot.Rows.Add(trChildConnectors);
            tblRoot.Rows.Add(trParent);

            String strLHConnectorIds = "";
            // When only one child is drawn, its line is both first and last, giving the four-part
            // 'H1:H2:V:C'; otherwise the result has five parts, 'H1:H2:V:first:last'. These are
            // the two shapes the AdjustLines script in GetAdjustChildrenLines handles.
            if (strFirstChildId == strLastChildId)
            {
                strLHConnectorIds = strRootVId + ":" + strRootHId1 + ":" + strRootHId2 + ":" + strFirstChildId;
            }
            else
            {
                strLHConnectorIds = strRootVId + ":" + strRootHId1 + ":" + strRootHId2 + ":" + strFirstChildId + ":" + strLastChildId;
            }

            strRootNodeAllignPrams = strFirstChildId + ":" + strLastChildId;
            // The root part and the deeper pairs are joined with '?', and BuildContainerTable and
            // ibPlus_Click split them on that character.
            return strLHConnectorIds + "?" + strConnectorIds;
        }

        /// <summary>
        /// Recursively appends one row per child to a non-root node table and returns its connector
        /// pairs. Empty means a leaf, a collapsed node, or a limit reached before any child.
        /// </summary>
        public String BuildOtherLevelTree(EmployeeNode ParentNode, Table tblParent)
        {
            // A leaf's expand button cell is emptied, as for roots.
            if (ParentNode.Children == null)
            {
                TableRow tr = tblParent.Rows[1];
                TableCell tc = tr.Cells[0];
                tc.Text = "";
                return "";
            }
            if (ParentNode.Expanded == false)
            {
                return "";
            }

            Boolean bFirstChild = true;
            int iMergeChilds = 0;
            string strFirstChildId = "";
            string strLastChildId = "";
            string strConnectorIds = "";
            string strChildConnectors = "";
            TableCell tc1 = new TableCell();
            // The line cell is 20 pixels wide under nodes below level 2 and 5 pixels wide under
            // level-2 nodes.
            int expTableWidth = ParentNode.Level > 2 ? 20 : 5;
            // The image ID uses limitusercount before any child is counted. iFirstChildCounter
            // takes the same value at the first child, so the ID returned at the end matches this
            // image.
            tc1.Text = @"<DIV style=""WIDTH: " + expTableWidth + "px;\"> <IMG id=\"" + this.ClientID + "_divChildVline_" + ParentNode.UserGuid + "_" + limitusercount + "\" src=\"" + strLinePath + "\" style=\"DISPLAY: inline; FONT-SIZE: 2pt; WIDTH: 2px; HEIGHT: 100%\" ms_positioning=\"FlowLayout\"></IMG></DIV>";
            tc1.VerticalAlign = VerticalAlign.Top;
            tc1.HorizontalAlign = HorizontalAlign.Right;
            tc1.Width = Unit.Pixel(5);

            int iFirstChildCounter = 0;
            foreach (EmployeeNode Node in ParentNode.Children)
            {
                if (IsLimitUserEnabled)
                {
                    if (!(WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode) && limitusercount == _userCount)
                    {
                        break;
                    }
                }
                if (iFirstChildCounter == 0)
                    iFirstChildCounter = limitusercount;

                limitusercount++;

                String m_strPCId;
                int m_PCApproximateHt;
                string strLevel1ChildChilinId;

                ePeopleCardStyle Style = ePeopleCardStyle.Normal;
                // bShowHorizontalLine is true here, so each deeper card gets a horizontal line,
                // and its ID comes back in strLevel1ChildChilinId.
                Table tblChild = GetNodeTable(Node, COLSPAN_OF_CHILD_TABLE_HEADER_NODE, NodeType.ChildNode, Node.Expanded, false, _Chart.ChartView.IsPCWidthFixed, Style, _Chart.ChartView.PeopleCardWidth, _Chart.ChartView.PeopleCardWidthUnit, _Chart.ChartView.PCImageWidth, true, out m_strPCId, out m_PCApproximateHt, out strLevel1ChildChilinId);

                TableRow tr1 = new TableRow();
                TableCell tc2 = new TableCell();

                // Only the first child row gets the shared line cell, which is why
                // FindNodeTableRecurr looks in cell 1 of that row.
                if (bFirstChild)
                {
                    bFirstChild = false;
                    tr1.Cells.Add(tc1);
                }

                // Overwritten for each child, so after the loop it holds the last child's
                // horizontal line ID. The parent's vertical line is paired with that line, the
                // point it has to reach down to.
                strChildConnectors = strLevel1ChildChilinId;
                String childConnectors = BuildOtherLevelTree(Node, tblChild);
                if (childConnectors != "")
                {
                    if (strConnectorIds == "")
                        strConnectorIds = childConnectors;
                    else
                        strConnectorIds = strConnectorIds + "," + childConnectors;
                }

                // Pairs each child's horizontal line with its people card as 'hline:card'.
                if (_txtPCChildConnectors.Text == "")
                {
                    _txtPCChildConnectors.Text = strLevel1ChildChilinId + ":" + m_strPCId;
                }
                else
                {
                    _txtPCChildConnectors.Text = _txtPCChildConnectors.Text + "," + strLevel1ChildChilinId + ":" + m_strPCId;
                }

                iMergeChilds++;
                tr1.VerticalAlign = VerticalAlign.Top;
                tc2.Width = Unit.Percentage(100);
                tc2.Controls.Add(tblChild);
                tr1.Cells.Add(tc2);

                tblParent.Rows.Add(tr1);
            }

            // Spanning all child rows lets one vertical line run beside every child.
            tc1.RowSpan = iMergeChilds;

            // Returns 'ClientID_divChildVline_<guid>_<n>:<lastChildHLine>', followed by a comma
            // and any deeper pairs, e.g. 'P_divChildVline_g_7:h9,P_divChildVline_k_8:h12'.
            string strLhsConnector = ClientID + "_divChildVline_" + ParentNode.UserGuid + "_" + iFirstChildCounter + ":" + strChildConnectors + (strConnectorIds != "" ? "," + strConnectorIds : "");
            return strLhsConnector;

        }

        /// <summary>
        /// Builds a non-root node table: row 0 holds the hidden ID box and the people card HTML,
        /// row 1 holds the expand button. The out values return the card ID, its approximate height
        /// and the ID of its horizontal line.
        /// </summary>
        public Table GetNodeTable(EmployeeNode Node, int iColSpan, NodeType eNodeType, Boolean bExpanded, Boolean bSingleChildNode, Boolean bIsPCWidthFixed, ePeopleCardStyle PeopleCardStyle, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit, int PCImageWidth, Boolean bShowHorizontalLine, out string strPeopleCardId, out int iApproximatePCHeight, out string strDivHLineId)
        {
            Table tblOutputNodeTable = new Table();
            TableRow trOutput = new TableRow();
            TableCell tcOutput = new TableCell();
            TextBox txtNodeIdOutput = new TextBox();

            View objView = _Chart.ChartView;

            // The card is built with the running count, so its IDs match the table and text box
            // IDs that use the same count.
            PeopleCard objPeopleCard = new PeopleCard(Node, limitusercount, objView, this.ID);

            strPeopleCardId = objPeopleCard.PeopleCardId;

            objPeopleCard.IsWidthFixed = bIsPCWidthFixed;
            objPeopleCard.Width = iPCWidth;
            objPeopleCard.PictureWidth = PCImageWidth;
            // LeaveTopMargin is off only for level-2 cards.
            objPeopleCard.LeaveTopMargin = (Node.Level == 2 ? false : true);

            Enumeration.WidthUnits eWidthUnits = ePCWidthUnit;

            Literal litPeopleCard;

            objPeopleCard.WidthUnit = eWidthUnits;
            // IDs combine the user GUID with the running count, so the same person drawn twice
            // still gets distinct IDs.
            tblOutputNodeTable.ID = "tblNodeTable_" + Node.UserGuid + "_" + limitusercount;
            tblOutputNodeTable.HorizontalAlign = HorizontalAlign.Left;
            tblOutputNodeTable.BorderStyle = BorderStyle.None;
            tblOutputNodeTable.BorderWidth = Unit.Pixel(0);
            tblOutputNodeTable.CellPadding = 0;
            tblOutputNodeTable.CellSpacing = 0;

            // The invisible text box keeps 'Level,AncestorTree' on the server. FindNodeTableRecurr
            // reads it as the first control of row 0, cell 0, so it must stay the first control
            // added to that cell.
            txtNodeIdOutput.ID = "txtNodeId_" + Node.UserGuid + "_" + limitusercount;
            txtNodeIdOutput.Visible = false;
            txtNodeIdOutput.Text = Node.Level.ToString() + "," + Node.AncestorTree;

            litPeopleCard = new Literal();
            litPeopleCard.Text = objPeopleCard.GetPeopleCardHtml(bShowHorizontalLine);

            iApproximatePCHeight = objPeopleCard.ApproximatePeopleCardHeight;
            strDivHLineId = objPeopleCard.ChildHlineId;

            // Only a root with several children is centered; every other card is left-aligned.
            tcOutput.HorizontalAlign = ((eNodeType == NodeType.RootNode) && !bSingleChildNode) ? HorizontalAlign.Center : HorizontalAlign.Left;
            tcOutput.VerticalAlign = VerticalAlign.Top;
            if (iColSpan != 1) tcOutput.ColumnSpan = iColSpan;
            tcOutput.Controls.Add(txtNodeIdOutput);
            tcOutput.Controls.Add(litPeopleCard);

            trOutput.Cells.Add(tcOutput);
            tblOutputNodeTable.Rows.Add(trOutput);

            TableRow tr = new TableRow();
            TableCell tc = new TableCell();
            TableCell tc3 = new TableCell();
            // The expand button is left out for the card whose count equals the cap, while the
            // limit applies outside browse mode. With a cap of 3, the third card has no button.
            if (!IsLimitUserEnabled || WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode || limitusercount != _userCount)
            {
                ImageButton ibPlus = new ImageButton();
                ibPlus.ID = "ibPlus_" + Node.UserGuid;
                ibPlus.ImageUrl = "/_layouts/images/" + (bExpanded ? "Minus.gif" : "Plus.gif");
                ibPlus.CommandArgument = Node.Level.ToString() + "," + Node.AncestorTree;
                // Before the postback, the client function SetScrollPosition receives
                // hdnScrollPos's ID, and ibPlus_Click later reads the 'x,y' value it holds.
                ibPlus.Attributes.Add("onclick", "SetScrollPosition('" + hdnScrollPos.ClientID + "')");
                ibPlus.Click += new ImageClickEventHandler(this.ibPlus_Click);
                tc3.Controls.Add(ibPlus);
            }

            Table tbl3 = new Table();
            TableRow tr3 = new TableRow();
            // Nodes below level 2 get a 15px spacer before the button.
            if (Node.Level > 2)
            {
                TableCell tc4 = new TableCell();
                tc4.Width = Unit.Pixel(15);
                tc4.Text = "<div style='width:15px; font-size:1pt'>&nbsp;</div>";
                tr3.Cells.Add(tc4);
            }
            tr3.Cells.Add(tc3);
            tbl3.Rows.Add(tr3);
            // With fixed-width cards, the button table gets the card width, so the button lines up
            // under the card.
            if (objPeopleCard.IsWidthFixed)
            {
                tbl3.Width = PeopleCard.MakeWidthUnit(iPCWidth, (PeopleCard.GetShortWidthUnit(ePCWidthUnit)));
            }
            tbl3.CellPadding = 0;
            tbl3.CellSpacing = 0;
            tbl3.BorderStyle = BorderStyle.None;
            tbl3.BorderWidth = Unit.Pixel(0);
            tc3.Width = Unit.Percentage(100);
            tc3.HorizontalAlign = ((eNodeType == NodeType.RootNode) ? HorizontalAlign.Center : HorizontalAlign.Left);

            tc.Controls.Add(tbl3);
            tc.HorizontalAlign = ((eNodeType != NodeType.RootNode) ? HorizontalAlign.Left : (((eNodeType == NodeType.RootNode) && bSingleChildNode) ? HorizontalAlign.Left : HorizontalAlign.Center));
            if (iColSpan != 1) tc.ColumnSpan = iColSpan;

            tr.Cells.Add(tc);
            tblOutputNodeTable.Rows.Add(tr);
            return tblOutputNodeTable;
        }

        /// <summary>
        /// Builds a root node table. Level-1 roots use the wrapping helpers, which register their
        /// tables in _IdTables for client-side alignment. Roots at other levels use plain tables.
        /// </summary>
        public Table GetNodeTable(EmployeeNode Node, int iColSpan, NodeType eNodeType, Boolean bExpanded, Boolean bSingleChildNode, ePeopleCardStyle PeopleCardStyle, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit, int PCImageWidth)
        {

            Table tblOutputNodeTable = new Table();
            TableRow trOutput = new TableRow();
            TableCell tcOutput = new TableCell();
            TextBox txtNodeIdOutput = new TextBox();

            View objView = _Chart.ChartView;

            PeopleCard objPeopleCard = new PeopleCard(Node, limitusercount, objView, this.ID);

            objPeopleCard.IsWidthFixed = bIsPCWidthFixed;
            objPeopleCard.Width = iPCWidth;
            objPeopleCard.PictureWidth = PCImageWidth;
            objPeopleCard.LeaveTopMargin = (Node.Level == 2 ? false : true);

            Enumeration.WidthUnits eWidthUnits = ePCWidthUnit;

            objPeopleCard.WidthUnit = eWidthUnits;
            tblOutputNodeTable.ID = "tblNodeTable_" + Node.UserGuid + "_" + limitusercount;
            tblOutputNodeTable.BorderStyle = BorderStyle.None;
            tblOutputNodeTable.BorderWidth = Unit.Pixel(0);
            tblOutputNodeTable.CellPadding = 0;
            tblOutputNodeTable.CellSpacing = 0;

            txtNodeIdOutput.ID = "txtNodeId_" + Node.UserGuid + "_" + limitusercount;
            txtNodeIdOutput.Visible = false;
            txtNodeIdOutput.Text = Node.Level.ToString() + "," + Node.AncestorTree;

            Table tbl1 = null;
            // Level-1 cards are left-aligned in their cell; the nested wrapper tables do the
            // centering.
            if (Node.Level == 1)
            {
                tcOutput.HorizontalAlign = HorizontalAlign.Left;
                tbl1 = GetPeopleCardRootTableAndWrap(ref objPeopleCard);
            }
            else
            {
                tcOutput.HorizontalAlign = ((eNodeType == NodeType.RootNode) && !bSingleChildNode) ? HorizontalAlign.Center : HorizontalAlign.Left;
                tbl1 = GetPeopleCardRootTable(ref objPeopleCard);
            }
            tcOutput.VerticalAlign = VerticalAlign.Bottom;
            if (iColSpan != 1) tcOutput.ColumnSpan = iColSpan;
            tcOutput.Controls.Add(txtNodeIdOutput);
            tcOutput.Controls.Add(tbl1);

            trOutput.Cells.Add(tcOutput);
            tblOutputNodeTable.Rows.Add(trOutput);
            // The button row exists only when the limit allows a button. BuildCompleteTree assumes
            // it is there when it clears a leaf root's button.
            if (!IsLimitUserEnabled || WebPartManager.DisplayMode == WebPartManager.BrowseDisplayMode || limitusercount != _userCount)
            {
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                Table tbl2;
                if (Node.Level == 1)
                {
                    tbl2 = GetPlusButtonRootTableAndWrap(ref Node, bExpanded, eNodeType, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);
                    tc.HorizontalAlign = bSingleChildNode && !bIsPCWidthFixed ? HorizontalAlign.Center : HorizontalAlign.Left;

                }
                else
                {
                    tbl2 = GetPlusButtonRootTable(ref Node, bExpanded, eNodeType, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);
                    tc.HorizontalAlign = ((eNodeType != NodeType.RootNode) ? HorizontalAlign.Left : (((eNodeType == NodeType.RootNode) && bSingleChildNode) ? HorizontalAlign.Left : HorizontalAlign.Center));
                }
                tc.Controls.Add(tbl2);
                if (iColSpan != 1) tc.ColumnSpan = iColSpan;
                tr.Cells.Add(tc);
                tblOutputNodeTable.Rows.Add(tr);
            }
            return tblOutputNodeTable;
        }
        /// <summary>
        /// Wraps the card HTML in three tables: an outer one aligned right, a middle one centered,
        /// and an inner holder. The outer and middle tables are 0px wide, and all three are stored
        /// in the current _IdTables row.
        /// </summary>
        private Table GetPeopleCardRootTableAndWrap(ref PeopleCard Card)
        {
            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();
            Table tbl2 = new Table();
            TableRow tr2 = new TableRow();
            TableCell tc2 = new TableCell();
            Table tbl3 = new Table();
            TableRow tr3 = new TableRow();
            TableCell tc3 = new TableCell();

            tc3.Text = Card.GetPeopleCardHtml(false);
            tr3.Cells.Add(tc3);
            tbl3.Rows.Add(tr3);

            tc2.Controls.Add(tbl3);
            tr2.Cells.Add(tc2);
            tbl2.Rows.Add(tr2);

            tc1.Controls.Add(tbl2);
            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            tbl3.CellPadding = 0;
            tbl3.CellSpacing = 0;
            tbl3.BorderStyle = BorderStyle.None;
            tbl3.BorderWidth = Unit.Pixel(0);
            tbl3.ID = "tblPCHolder_" + _iCntIdTables;

            tbl2.CellPadding = 0;
            tbl2.CellSpacing = 0;
            tbl2.Width = Unit.Pixel(0);
            tbl2.BorderStyle = BorderStyle.None;
            tbl2.BorderWidth = Unit.Pixel(0);
            tc2.HorizontalAlign = HorizontalAlign.Center;
            tbl2.ID = "tblRightAlligned_" + _iCntIdTables;

            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.Width = Unit.Pixel(0);
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);
            tc1.HorizontalAlign = HorizontalAlign.Right;
            tbl1.ID = "tblLeftAlligned_" + _iCntIdTables;

            // Columns 0 to 2 of the current root's row. GetRootNodeTableAllignmentParams sends
            // their client IDs to the browser.
            _IdTables[_iCntIdTables, 0] = tbl1;
            _IdTables[_iCntIdTables, 1] = tbl2;
            _IdTables[_iCntIdTables, 2] = tbl3;

            return tbl1;
        }

        /// <summary>
        /// Plain single-cell table for cards of roots not at level 1.
        /// </summary>
        private Table GetPeopleCardRootTable(ref PeopleCard card)
        {
            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();

            tc1.Text = card.GetPeopleCardHtml(false);
            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);

            return tbl1;
        }

        /// <summary>
        /// Same three-layer wrap as the card, around the button table. The outer and middle tables
        /// go to columns 3 and 4.
        /// </summary>
        private Table GetPlusButtonRootTableAndWrap(ref EmployeeNode Node, Boolean bExpanded, NodeType eNodeType, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();
            Table tbl2 = new Table();
            TableRow tr2 = new TableRow();
            TableCell tc2 = new TableCell();

            Table tb3 = GetPlusButtonRootTable(ref Node, bExpanded, eNodeType, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);

            tc2.Controls.Add(tb3);
            tr2.Cells.Add(tc2);
            tbl2.Rows.Add(tr2);

            tc1.Controls.Add(tbl2);
            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            tb3.CellPadding = 0;
            tb3.CellSpacing = 0;
            tb3.BorderStyle = BorderStyle.None;
            tb3.BorderWidth = Unit.Pixel(0);
            tb3.ID = "tblHolderPlus_" + _iCntIdTables;

            tbl2.CellPadding = 0;
            tbl2.CellSpacing = 0;
            tbl2.Width = Unit.Pixel(0);
            tbl2.BorderStyle = BorderStyle.None;
            tbl2.BorderWidth = Unit.Pixel(0);
            tc2.HorizontalAlign = HorizontalAlign.Center;
            tbl2.ID = "tblRightAllignedPlus_" + _iCntIdTables;

            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.Width = Unit.Pixel(0);
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);
            tc1.HorizontalAlign = HorizontalAlign.Right;
            tbl1.ID = "tblLeftAllignedPlus_" + _iCntIdTables;

            _IdTables[_iCntIdTables, 3] = tbl1;
            _IdTables[_iCntIdTables, 4] = tbl2;
            return tbl1;
        }

        /// <summary>
        /// The button ID uses only the user GUID, and CommandArgument carries 'Level,AncestorTree'
        /// for ibPlus_Click. The button is recreated with the same ID on every request, so the
        /// posted click finds it.
        /// </summary>
        private Table GetPlusButtonRootTable(ref EmployeeNode Node, Boolean bExpanded, NodeType eNodeType, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            ImageButton ibPlus = new ImageButton();
            ibPlus.ID = "ibPlus_" + Node.UserGuid;
            ibPlus.ImageUrl = "/_layouts/images/" + (bExpanded ? "Minus.gif" : "Plus.gif");
            ibPlus.CommandArgument = Node.Level.ToString() + "," + Node.AncestorTree;
            ibPlus.EnableViewState = false;
            ibPlus.Click += new ImageClickEventHandler(ibPlus_Click);

            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();

            tc1.Controls.Add(ibPlus);
            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            if (bIsPCWidthFixed)
            {
                tbl1.Width = PeopleCard.MakeWidthUnit(iPCWidth, (PeopleCard.GetShortWidthUnit(ePCWidthUnit)));
            }
            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);
            tc1.Width = Unit.Percentage(100);
            tc1.HorizontalAlign = ((eNodeType == NodeType.RootNode) ? HorizontalAlign.Center : HorizontalAlign.Left);
            return tbl1;
        }

        /// <summary>
        /// Wraps the root's vertical line in the same three tables. The outer and middle tables go
        /// to columns 5 and 6 of the current row.
        /// </summary>
        private Table GetVLineRootTableAndWrap(string strNodeGuid, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();
            Table tbl2 = new Table();
            TableRow tr2 = new TableRow();
            TableCell tc2 = new TableCell();

            Table tbl3 = GetVLineButtonRootTable(strNodeGuid, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);

            tc2.Controls.Add(tbl3);

            tr2.Cells.Add(tc2);
            tbl2.Rows.Add(tr2);

            tc1.Controls.Add(tbl2);

            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            tbl3.CellPadding = 0;
            tbl3.CellSpacing = 0;
            tbl3.BorderStyle = BorderStyle.None;
            tbl3.BorderWidth = Unit.Pixel(0);
            tbl3.ID = "tblHolderVLine_" + _iCntIdTables;

            tbl2.CellPadding = 0;
            tbl2.CellSpacing = 0;
            tbl2.Width = Unit.Pixel(0);
            tbl2.BorderStyle = BorderStyle.None;
            tbl2.BorderWidth = Unit.Pixel(0);
            tc2.HorizontalAlign = HorizontalAlign.Center;
            tbl2.ID = "tblRightAllignedVLine_" + _iCntIdTables;

            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.Width = Unit.Pixel(0);
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);
            tc1.HorizontalAlign = HorizontalAlign.Right;
            tbl1.ID = "tblLeftAllignedVLine_" + _iCntIdTables;

            _IdTables[_iCntIdTables, 5] = tbl1;
            _IdTables[_iCntIdTables, 6] = tbl2;
            return tbl1;
        }

        private Table GetVLineButtonRootTable(string strNodeGuid, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            Table tbl1 = new Table();
            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();

            tc1.Height = Unit.Pixel(16);
            // This image ID is the third ID that AddConnectorsToRoodNode returns. Both use the
            // same unchanged count.
            tc1.Text = "<IMG id=\"" + this.ClientID + "_divParentVLine_" + strNodeGuid + "_" + limitusercount + "\" src=\"" + strLinePath + "\" style=\" DISPLAY: inline; FONT-SIZE: 0pt; WIDTH: 2px; HEIGHT: 100%\" ms_positioning=\"FlowLayout\"></IMG>";

            tr1.Cells.Add(tc1);
            tbl1.Rows.Add(tr1);

            if (bIsPCWidthFixed)
            {
                tbl1.Width = PeopleCard.MakeWidthUnit(iPCWidth, (PeopleCard.GetShortWidthUnit(ePCWidthUnit)));
            }
            tbl1.CellPadding = 0;
            tbl1.CellSpacing = 0;
            tbl1.BorderStyle = BorderStyle.None;
            tbl1.BorderWidth = Unit.Pixel(0);
            tc1.Width = Unit.Percentage(100);
            tc1.HorizontalAlign = HorizontalAlign.Center;

            return tbl1;
        }

        /// <summary>
        /// Adds the root's vertical-line row and horizontal-line row, both spanning every child
        /// column. Returns 'HLine1,HLine2,ParentVLine' as three client IDs.
        /// </summary>
        private String AddConnectorsToRoodNode(String strNodeGuid, int iColSpan, Table tblRoot, Boolean bSingleChildNode, Boolean bIsPCWidthFixed, int iPCWidth, Enumeration.WidthUnits ePCWidthUnit)
        {
            TableRow tr = new TableRow();
            TableRow tr1 = new TableRow();
            TableCell tc = new TableCell();
            TableCell tc1 = new TableCell();

            Table tbl = GetVLineRootTableAndWrap(strNodeGuid, bIsPCWidthFixed, iPCWidth, ePCWidthUnit);

            tc.Controls.Add(tbl);
            tc.ColumnSpan = iColSpan;
            tc.HorizontalAlign = ((bSingleChildNode && !bIsPCWidthFixed) ? HorizontalAlign.Center : HorizontalAlign.Right);

            // With a single child, the line is drawn by the borders of two adjoining cells instead
            // of images. Those cells' IDs end in 'TD'.
            if (bSingleChildNode)
            {
                tc1.Text = "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"width:100%; border-style:none\"><tr><td id=\"" + this.ClientID + "_divParentHLine1_" + strNodeGuid + "_" + limitusercount + "TD\" style=\"width:50%; text-align:right; border-right: " + strLineColor + " 1px solid;\"></td><td id=\"" + this.ClientID + "_divParentHLine2_" + strNodeGuid + "_" + limitusercount + "TD\" style=\" text-align:left; border-left: " + strLineColor + " 1px solid;\"></td></tr></table>";
                tc1.Font.Size = FontUnit.Point(0);
                tc1.ColumnSpan = iColSpan;
                tc1.Height = Unit.Pixel(0);
            }
            else
            {
                // With several children, two 2px-high line images start at zero width, and
                // AdjustLines widens them toward the first and last child lines.
                tc1.Text = "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"width:100%; border-style:none\"><tr><td id=\"" + this.ClientID + "_divParentHLine1_" + strNodeGuid + "_" + limitusercount + "TD\" style=\"width:50%; text-align:right\"><IMG id=\"" + this.ClientID + "_divParentHLine1_" + strNodeGuid + "_" + limitusercount + "\" src=\"" + strLinePath + "\" style=\" FONT-SIZE: 0pt; height:2px; WIDTH: 0pt;\" ms_positioning=\"FlowLayout\"></IMG></td><td id=\"" + this.ClientID + "_divParentHLine2_" + strNodeGuid + "_" + limitusercount + "TD\" style=\" text-align:left\"><IMG id=\"" + this.ClientID + "_divParentHLine2_" + strNodeGuid + "_" + limitusercount + "\" src=\"" + strLinePath + "\" style=\" FONT-SIZE: 0pt; height:2px; WIDTH: 0pt;\" ms_positioning=\"FlowLayout\"></IMG></td></tr></table>";
                tc1.ColumnSpan = iColSpan;
                tc1.HorizontalAlign = HorizontalAlign.Center;
            }

            tr1.HorizontalAlign = HorizontalAlign.Center;

            tr.Cells.Add(tc);
            tr1.Cells.Add(tc1);

            tblRoot.Rows.Add(tr);
            tblRoot.Rows.Add(tr1);

            // All three IDs use the same count, so they match the elements written above.
            return this.ClientID + "_divParentHLine1_" + strNodeGuid + "_" + limitusercount + "," + this.ClientID + "_divParentHLine2_" + strNodeGuid + "_" + limitusercount + "," + this.ClientID + "_divParentVLine_" + strNodeGuid + "_" + limitusercount;
        }

        /// <summary>
        /// Get Folder Path for Image saving
        /// </summary>
        private static string CreateTemporaryPictureFile(byte[] content,string strFileName)
        {
            // Writes the bytes to %TEMP%\OrgChart\<name>, creating the folder when needed. An
            // existing file is never overwritten. The path is returned even when writing failed
            // and only a log entry was made.
            string strTempPath = System.Environment.GetEnvironmentVariable("TEMP") + "\\OrgChart";
            string strFilePath = strTempPath + "\\" + strFileName;
            try
            {
                if (!System.IO.Directory.Exists(strTempPath))
                {
                    System.IO.Directory.CreateDirectory(strTempPath);
                }
                if (!System.IO.File.Exists(strFilePath))
                {
                    using (FileStream fs = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(content, 0, content.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString()); 
            }
            return strFilePath;
        }

        /// <summary>
        /// To Get 12/14 Folder Path for Image saving
        /// </summary>
        private static string GetFolderPath()
        {
            // Reads the 'Location' value of the Web Server Extensions 12.0 key under
            // HKEY_LOCAL_MACHINE and returns it as text.
            string strSharepoint12Path = "";
            using (Microsoft.Win32.RegistryKey regkey =
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0"))
            {
                object keyvalue = regkey.GetValue("Location");
                regkey.Close();
                strSharepoint12Path = keyvalue.ToString();
            }
            return strSharepoint12Path;
        }

        /// <summary>
        /// To Get the Message Table when Workbook is not Found
        /// </summary>
        public Table GetMessageTable(string strMessage, Boolean bTableBorder)
        {
            // Three rows: 5px spacer, centered red message, 5px spacer. bTableBorder adds a 1px
            // red border.
            Table tbl = new Table();
            TableCell tc = new TableCell();
            TableRow tr;

            tr = new TableRow();
            tc.Height = Unit.Pixel(5);
            tc.HorizontalAlign = HorizontalAlign.Center;
            tr.HorizontalAlign = HorizontalAlign.Center;
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tc = new TableCell();
            tr = new TableRow();
            tc.Text = strMessage;
            tc.HorizontalAlign = HorizontalAlign.Center;
            tr.HorizontalAlign = HorizontalAlign.Center;
            tc.ForeColor = Color.Red;
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tc = new TableCell();
            tr = new TableRow();
            tc.Height = Unit.Pixel(5);
            tc.HorizontalAlign = HorizontalAlign.Center;
            tr.HorizontalAlign = HorizontalAlign.Center;
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.HorizontalAlign = HorizontalAlign.Center;
            tbl.Width = Unit.Percentage(100);

            if (bTableBorder)
            {
                tbl.BorderStyle = BorderStyle.Solid;
                tbl.BorderColor = Color.Red;
                tbl.BorderWidth = Unit.Pixel(1);
            }
            else
                tbl.BorderWidth = Unit.Pixel(0);

            return tbl;
        }

        /// <summary>
        /// Shows an information icon, whose tooltip is the message, next to the message text.
        /// IsCreate appends a link to the create-view page, which carries the encoded current URL
        /// as Source and the part ID.
        /// </summary>
        public Table GetMessageForViewStatus(string strMessage, Boolean IsCreate)
        {
            Table tbl = new Table();
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.Width = Unit.Percentage(100);
            tbl.BorderWidth = Unit.Pixel(0);
            TableCell tc;
            TableRow tr;

            tr = new TableRow();
            tc = new TableCell();
            tc.Height = Unit.Pixel(5);
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);
            Image tempImg = new Image();
            tempImg.ImageUrl = _strCurrentWebUrl + Constants.GeneralConstants.StrInformationImageurl;
            tempImg.ToolTip = strMessage;

            if (IsCreate)
            {
                String strCreateViewPath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId;
                strMessage = strMessage + "<a href='" + strCreateViewPath + "' title='" + strMessage + "' >" + Localization.GetValue(LocalizationKeys.Orgchart_CreateView) + ".</a>";
            }

            TableCell imageLocationCell = new TableCell();
            imageLocationCell.Controls.Add(tempImg);
            TableCell tableText = new TableCell();
            tableText.Text = strMessage;
            TableRow tempTableRow = new TableRow();
            tempTableRow.Cells.Add(imageLocationCell);
            tempTableRow.Cells.Add(tableText);
            Table tempTable = new Table();
            tempTable.Rows.Add(tempTableRow);

            tr = new TableRow();
            tc = new TableCell();
            tc.Controls.Add(tempTable);
            tc.HorizontalAlign = HorizontalAlign.Center;
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tr = new TableRow();
            tc = new TableCell();
            tc.Height = Unit.Pixel(5);
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tr = new TableRow();
            tc = new TableCell();
            tc.Height = Unit.Pixel(5);
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            return tbl;

        }
        /// <summary>
        /// This method returns Table for Registration of SharePoint resolution
        /// </summary>
        /// <param name="strRegister"></param> Message to be displyed
        /// <param name="strReturnUrl"></param> URL of the page to be redirected after registering
        public Table GetRegisterTable(string strRegister, string strReturnUrl)
        {
            // Builds a bordered table with a logo link row, the message, and a register button
            // that calls OpenPopUp with the return URL.
            Table tbl = new Table();

            TableCell tc;
            TableRow tr = new TableRow();
            tc = new TableCell();

            tc.Height = Unit.Pixel(10);
            tc.Wrap = false;
            tr.Controls.Add(tc);
            tbl.Rows.Add(tr);
            TableRow tr0 = new TableRow();
            TableCell tcHeaderCell = new TableCell();
            tcHeaderCell.Text = @"<a href=""http://www.BraleTo.com"" style=""border:0; border-style:none;"" ><img alt=""" + Localization.GetValue(LocalizationKeys.BraleTo) + @""" style=""border:0; border-style:none;"" title=""" + Localization.GetValue(LocalizationKeys.BraleTo) + @""" src=""/_layouts/OrgChart Web Pages/Images/CC-logo-red.png"" /></a>";
            tcHeaderCell.Wrap = false;
            tcHeaderCell.HorizontalAlign = HorizontalAlign.Center;
            tr0.Cells.Add(tcHeaderCell);
            tbl.Rows.Add(tr0);

            tr = new TableRow();
            tc = new TableCell();
            tc.Height = Unit.Pixel(10);
            tc.Wrap = false;
            tr.Controls.Add(tc);
            tbl.Rows.Add(tr);

            TableRow tr1 = new TableRow();
            TableCell tc1 = new TableCell();
            tc1.Height = Unit.Pixel(5);
            tc1.Wrap = false;
            tr1.Cells.Add(tc1);
            tbl.Rows.Add(tr1);

            tc1.Text = strRegister;
            tc1.HorizontalAlign = HorizontalAlign.Center;
            tr1.Cells.Add(tc1);
            tbl.Rows.Add(tr1);

            tr = new TableRow();
            tc = new TableCell();
            tc.Height = Unit.Pixel(10);
            tc.Wrap = false;
            tr.Controls.Add(tc);
            tbl.Rows.Add(tr);

            TableRow tr2 = new TableRow();
            TableCell tc2 = new TableCell();
            Button btnTemp = new Button();
            btnTemp.Text = Localization.GetValue(LocalizationKeys.LicencingPage_Button_Register);
            // The client handler's return value decides whether the button's own submit runs.
            btnTemp.Attributes.Add("onclick", "return OpenPopUp('" + strReturnUrl + "');");
            tc2.Controls.Add(btnTemp);
            tc2.HorizontalAlign = HorizontalAlign.Center;
            tc2.Font.Bold = true;
            tc2.ForeColor = Color.Red;
            tr2.Cells.Add(tc2);
            tbl.Rows.Add(tr2);

            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.BorderStyle = BorderStyle.Solid;
            tbl.BorderColor = Color.LightBlue;
            tbl.BorderWidth = Unit.Pixel(1);
            tbl.Width = Unit.Percentage(100);
            tbl.HorizontalAlign = HorizontalAlign.Center;

            tr2 = new TableRow();
            tc2 = new TableCell();
            tc2.Height = Unit.Pixel(10);
            tr2.Cells.Add(tc2);
            tbl.Rows.Add(tr2);

            return tbl;
        }

        // This function is used to return the lhs/rhs Ids to be displayed over the parent image.
        private string GetRootNodeTableAllignmentParams()
        {
            // Builds one entry per drawn root: 'firstChildVLine:lastChildVLine?' followed by the
            // client IDs of the seven wrapper tables, separated by ':'. Entries are joined with
            // commas. Missing columns give empty slots, e.g. 'c1:c3?L:R:H:LP:RP::' when the
            // vertical-line tables are absent.
            string strRootNodeAllignParams = "";
            if (_IdTables != null && _IdTables.Length > 0)
            {

                for (int i = 0; i < _strRootNodeIdsArr.GetLength(0); i++)
                {
                    // Skips roots that were never drawn, such as rows left empty after the user
                    // limit stopped the loop, and roots missing any card wrapper table.
                    if (_strRootNodeIdsArr[i, 0] != null && _strRootNodeIdsArr[i, 0] != "" && _IdTables[i, 0] != null && _IdTables[i, 1] != null && _IdTables[i, 2] != null)
                    {
                        String strNodeLeftRightAllignParams =
                            (_strRootNodeIdsArr[i, 1] == null || _strRootNodeIdsArr[i, 1] == "" ? "" : _strRootNodeIdsArr[i, 1]) + "?" +
                            (_IdTables[i, 0] == null ? "" : _IdTables[i, 0].ClientID) + ":" +
                            (_IdTables[i, 1] == null ? "" : _IdTables[i, 1].ClientID) + ":" +
                            (_IdTables[i, 2] == null ? "" : _IdTables[i, 2].ClientID) + ":" +
                            (_IdTables[i, 3] == null ? "" : _IdTables[i, 3].ClientID) + ":" +
                            (_IdTables[i, 4] == null ? "" : _IdTables[i, 4].ClientID) + ":" +
                            (_IdTables[i, 5] == null ? "" : _IdTables[i, 5].ClientID) + ":" +
                            (_IdTables[i, 6] == null ? "" : _IdTables[i, 6].ClientID);

                        strRootNodeAllignParams = Utils.AppendString(strRootNodeAllignParams, ",", strNodeLeftRightAllignParams);
                    }
                }
            }

            return strRootNodeAllignParams;
        }

        private void LoadTimePleaseImage()
        {
            // Writes a positioned 'Operation in Progress' box and its script straight to the
            // response, outside the control tree. StartShowWait runs at once.
            String divTimePlease = WebPartId + "_divTimePlease";

            Page.Response.Write("<div id='" + divTimePlease + "' style='position:absolute;'><table><tr><td><img src='_layouts/images/GEARS_AN.GIF'/></td><td style='width:5px; white-space:nowrap'></td><td style ='font-family :Verdana;font-weight:bold;'>Operation in Progress...</td></tr></table>" + "</div>");
            Page.Response.Write("<script type=\"text/javascript\" language=\"javascript\">");
            Page.Response.Write("function StartShowWait()");
            Page.Response.Write("{");
            // Centers the box for a 200 by 150 area. A 1000px-wide body gives left = (1000 - 200)
            // / 2 = 400.
            Page.Response.Write("var winl = (document.body.clientWidth - 200) / 2;");
            Page.Response.Write("var wint = (document.body.clientHeight - 150) / 2;");
            Page.Response.Write("if(" + divTimePlease + " != null){");
            Page.Response.Write(divTimePlease + ".style.top=wint;");
            Page.Response.Write(divTimePlease + ".style.left=winl;");
            Page.Response.Write(divTimePlease + ".style.visibility = 'visible';");
            Page.Response.Write("}");
            Page.Response.Write("}");
            Page.Response.Write("function HideWait()");
            Page.Response.Write("{");
            Page.Response.Write("if(" + divTimePlease + " != null){");
            Page.Response.Write(divTimePlease + ".style.visibility = 'hidden';");
            Page.Response.Write("}");
            Page.Response.Write("}");
            Page.Response.Write("StartShowWait();");
            Page.Response.Write("</script>");
        }

        private void SetDefaultChart(ref View ChartView,string strContextSiteUrl)
        {
            // Same build-and-store step BuildContainerTable uses: build the chart for the view,
            // then save it serialized in session.
            _Chart = Chart.GetChart(ChartView, Constants.GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, ChartView.DataSource), WebPartId, objCacheConfiguration, strContextSiteUrl);
            Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);
        }

        private void ibPlus_Click(object sender, ImageClickEventArgs e)
        {
            // Runs after load, when BuildContainerTable has already drawn the tree. It finds the
            // clicked node in the chart and its table in _tblMain through the ancestor path in
            // CommandArgument, toggles Expanded, adds or removes the node's child rows, then saves
            // the chart to session so the next request redraws the same state.
            ImageButton ibPlus = (ImageButton)sender;
            AncestorTree Ancestors = new AncestorTree(ibPlus.CommandArgument, null);
            Table tblNode = null;
            string strConnectorIds = "";

            EmployeeNode Node = FindEmployeeNode(_Chart, Ancestors);
            tblNode = FindNodeTable(_tblMain, Ancestors);
            tblNode.BorderStyle = BorderStyle.None;
            tblNode.BorderWidth = Unit.Pixel(0);
            tblNode.CellPadding = 0;
            tblNode.CellSpacing = 0;

            if (_tblMain.Rows.Count > 0)
            {
                // Collapse: switches the icon to plus, removes every row below the two header
                // rows, and for a level-1 node empties its alignment entry.
                if (Node.Expanded)
                {
                    ibPlus.ImageUrl = "/_layouts/images/Plus.gif";
                    Node.Expanded = false;

                    // remove all children tables
                    if (tblNode != null && tblNode.Rows.Count > NUMBER_OF_HEADER_ROWS)
                    {
                        ClearChildTables(tblNode);
                    }
                    if (Node.Level == 1)
                    {
                        ClearRootNodeLineIds(Ancestors.UserGuid);
                    }
                }
                else
                {
                    ibPlus.ImageUrl = "/_layouts/images/Minus.gif";
                    Node.Expanded = true;
                    // Expand of a root: the tree is rebuilt in place, with _iCntIdTables pointing
                    // at this root's row, so the vertical-line wrappers replace the old entries in
                    // columns 5 and 6.
                    if (Ancestors.LevelId == 1)
                    {
                        String strRootNodeAllignPrams = "";
                        _iCntIdTables = GetCntIdTables(Ancestors.UserGuid);
                        strConnectorIds = BuildCompleteTree(Node, tblNode, out strRootNodeAllignPrams, _Chart.ChartView.IsPCWidthFixed, _Chart.ChartView.PeopleCardWidth, _Chart.ChartView.PeopleCardWidthUnit);
                        AddRootNodeLineIds(Ancestors.UserGuid, strRootNodeAllignPrams);

                        if (strConnectorIds != "")
                        {
                            String[] aryConnectorIds = strConnectorIds.Split("?".ToCharArray());
                            // Contains checks keep a re-expanded node from adding the same
                            // connector IDs twice. The lists keep IDs from collapsed branches.
                            if (!_txtRootConnectors.Text.Contains(aryConnectorIds[0]))
                            {
                                if (_txtRootConnectors.Text.Equals(""))
                                    _txtRootConnectors.Text = aryConnectorIds[0];
                                else
                                    _txtRootConnectors.Text = _txtRootConnectors.Text + "," + aryConnectorIds[0];
                            }
                            if (!_txtChildConnectors.Text.Contains(aryConnectorIds[1]) && aryConnectorIds[1] != "")
                            {
                                if (_txtChildConnectors.Text.Equals(""))
                                    _txtChildConnectors.Text = aryConnectorIds[1];
                                else
                                    _txtChildConnectors.Text = _txtChildConnectors.Text + "," + aryConnectorIds[1];
                            }
                        }
                    }
                    else
                    {
                        // Expand below the root: only this node's subtree is rebuilt, and its
                        // pairs go to the child connector list.
                        strConnectorIds = BuildOtherLevelTree(Node, tblNode);
                        if (!_txtChildConnectors.Text.Contains(strConnectorIds) && strConnectorIds != "")
                        {
                            if (_txtChildConnectors.Text.Equals(""))
                                _txtChildConnectors.Text = strConnectorIds;
                            else
                                _txtChildConnectors.Text = _txtChildConnectors.Text + "," + strConnectorIds;
                        }
                    }
                }

                // hdnScrollPos holds 'x,y'. It is parsed with the invariant culture and written
                // back the same way, so '0,412.5' gives window.scroll(0,412.5) whatever the server
                // culture. Anything else is ignored.
                String[] aryScrollPos = hdnScrollPos.Value.Split(",".ToCharArray());
                double dScrollX;
                double dScrollY;
                if (aryScrollPos != null && aryScrollPos.Length == 2
                    && double.TryParse(aryScrollPos[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dScrollX)
                    && double.TryParse(aryScrollPos[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dScrollY))
                {
                    Page.ClientScript.RegisterStartupScript(this.GetType(), WebPartId + "ScrollToExpCol", "<script language=\"JavaScript\">\n window.scroll(" + dScrollX.ToString(CultureInfo.InvariantCulture) + "," + dScrollY.ToString(CultureInfo.InvariantCulture) + ");\n</script>");
                }
            }
            // Saved even when no row was changed, so the toggled Expanded flag persists.
            Page.Session[ChartSessionName] = Serialization.Serialize(_Chart);
        }

        /// <summary>
        /// Updates the alignment entry of the root with this GUID. Only the first match is changed.
        /// </summary>
        private void AddRootNodeLineIds(string strNodeUserGuid, string strRootNodeAllignPrams)
        {
            if (_strRootNodeIdsArr != null)
            {
                for (int i = 0; i < _strRootNodeIdsArr.GetLength(0); i++)
                {
                    if (_strRootNodeIdsArr[i, 0] == strNodeUserGuid)
                    {
                        _strRootNodeIdsArr[i, 1] = strRootNodeAllignPrams;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the alignment entry of the matching root, so PreRender sends no child line range
        /// for it.
        /// </summary>
        private void ClearRootNodeLineIds(string strNodeUserGuid)
        {
            if (_strRootNodeIdsArr != null)
            {
                for (int i = 0; i < _strRootNodeIdsArr.GetLength(0); i++)
                {
                    if (_strRootNodeIdsArr[i, 0] == strNodeUserGuid)
                    {
                        _strRootNodeIdsArr[i, 1] = string.Empty;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the root's row index, or -1 when the GUID is not among the drawn roots.
        /// </summary>
        private int GetCntIdTables(string strNodeUserGuid)
        {
            if (_strRootNodeIdsArr != null)
            {
                for (int i = 0; i < _strRootNodeIdsArr.GetLength(0); i++)
                {
                    if (_strRootNodeIdsArr[i, 0] == strNodeUserGuid)
                    {
                        return i;
                    }
                }
            }

            return -1;

        }

        private void ClearChildTables(Table tblParent)
        {
            // Removes rows at index 2 until only the header rows remain. A six-row root table
            // loses four rows, and a table with two rows or fewer is left unchanged.
            while (tblParent.Rows.Count - 1 >= NUMBER_OF_HEADER_ROWS)
            {
                tblParent.Rows.RemoveAt(NUMBER_OF_HEADER_ROWS);
            }
        }

        /// <summary>
        /// The parsed ancestor path may hand back a node below the top, so the code climbs Parent
        /// links first, then matches downward from the chart's roots.
        /// </summary>
        private EmployeeNode FindEmployeeNode(Chart Chart, AncestorTree Ancestors)
        {
            if (Chart.RootNodes == null)
            {
                return null;
            }
            AncestorTree tree = Ancestors;
            while (tree.Parent != null)
            {
                tree = tree.Parent;
            }
            return FindEmployeeNodeRecurr(Chart.RootNodes, tree);
        }

        /// <summary>
        /// Matches one level at a time: for the path A then B then C, it finds A among the roots, B
        /// among A's children, then C among B's children. A failed branch returns null, so another
        /// node with the same GUID can still be tried.
        /// </summary>
        EmployeeNode FindEmployeeNodeRecurr(EmployeeNode[] ChildNodes, AncestorTree AncestorToCompare)
        {
            if (ChildNodes == null || ChildNodes.Length == 0 || AncestorToCompare == null)
            {
                return null;
            }
            foreach (EmployeeNode En in ChildNodes)
            {
                if (En.UserGuid == AncestorToCompare.UserGuid)
                {
                    if (AncestorToCompare.Child == null)
                        return En;
                    EmployeeNode tmpNode = FindEmployeeNodeRecurr(En.Children, AncestorToCompare.Child);
                    if (tmpNode != null)
                        return tmpNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Empty or missing tables give null. Otherwise the search starts from the top of the
        /// ancestor path, as in FindEmployeeNode.
        /// </summary>
        private Table FindNodeTable(Table tblRoot, AncestorTree Ancestors)
        {
            if (tblRoot == null || tblRoot.Rows == null || tblRoot.Rows.Count == 0)
            {
                return null;
            }
            AncestorTree tree = Ancestors;
            while (tree.Parent != null)
            {
                tree = tree.Parent;
            }
            return FindNodeTableRecurr(tblRoot, tree);
        }

        /// <summary>
        /// Walks the rendered tables with the fixed row and cell positions. Each candidate's ID
        /// text box is parsed and its GUID compared with the path's current level.
        /// </summary>
        Table FindNodeTableRecurr(Table tblNode, AncestorTree AncestorToCompare)
        {
            if (AncestorToCompare == null)
            {
                return null;
            }

            if (AncestorToCompare.LevelId == 1)
            {
                // Level 1 requires _tblMain to have exactly one row, the shared row of root cells.
                if (tblNode == null || tblNode.Rows == null || tblNode.Rows.Count != 1
                    || tblNode.Rows[ROW_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE].Cells == null
                    || tblNode.Rows[ROW_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE].Cells.Count == 0)
                {
                    return null;
                }

                foreach (TableCell RootNode in tblNode.Rows[ROW_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE].Cells)
                {
                    Table tmpNodePeopleCardTable = (Table)RootNode.Controls[CONTROL_INDEX_OF_LEVEL_1_TABLE_IN_MAIN_TABLE];
                    TextBox txtIdBox = (TextBox)tmpNodePeopleCardTable.Rows[0].Cells[0].Controls[CONTROL_INDEX_OF_ID_TEXTBOX];
                    AncestorTree rootTreeNode = new AncestorTree(txtIdBox.Text, null);
                    if (rootTreeNode.UserGuid == AncestorToCompare.UserGuid)
                    {
                        if (AncestorToCompare.Child == null)
                            return tmpNodePeopleCardTable;
                        Table tmpLevel2Node = FindNodeTableRecurr(tmpNodePeopleCardTable, AncestorToCompare.Child);
                        if (tmpLevel2Node != null)
                        {
                            tmpLevel2Node.BorderStyle = BorderStyle.None;
                            tmpLevel2Node.BorderWidth = Unit.Pixel(0);
                            tmpLevel2Node.CellPadding = 0;
                            tmpLevel2Node.CellSpacing = 0;
                            return tmpLevel2Node;
                        }
                    }
                }
            }
            else if (AncestorToCompare.LevelId == 2)
            {
                // Level 2 requires the expanded six-row layout, with children in row 5.
                if (tblNode == null || tblNode.Rows == null || tblNode.Rows.Count != (ROW_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE + 1)
                    || tblNode.Rows[ROW_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE].Cells == null
                    || tblNode.Rows[ROW_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE].Cells.Count == 0)
                {
                    return null;
                }

                foreach (TableCell Level2TableRootNode in tblNode.Rows[ROW_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE].Cells)
                {
                    Table level2Child = (Table)Level2TableRootNode.Controls[CONTROL_INDEX_OF_LEVEL_2_TABLE_IN_LEVEL_1_TABLE];
                    TextBox txtIdBox = (TextBox)level2Child.Rows[0].Cells[0].Controls[CONTROL_INDEX_OF_ID_TEXTBOX];
                    AncestorTree l2TreeNode = new AncestorTree(txtIdBox.Text, null);
                    if (l2TreeNode.UserGuid == AncestorToCompare.UserGuid)
                    {
                        if (AncestorToCompare.Child == null)
                            return level2Child;
                        Table tmpLevel2Node = FindNodeTableRecurr(level2Child, AncestorToCompare.Child);
                        if (tmpLevel2Node != null)
                            return tmpLevel2Node;
                    }
                }
            }
            else
            {
                // Deeper levels need more than the two header rows; the child rows start at index
                // 2.
                if (tblNode == null || tblNode.Rows == null || tblNode.Rows.Count <= 2)
                {
                    return null;
                }

                int iRowCount = 0;
                foreach (TableRow tempTableChildrenRow in tblNode.Rows)
                {
                    if (iRowCount < ROW_INDEX_OF_LEVEL_N_TABLE_IN_LEVEL_2_TABLE)
                        { iRowCount++; continue; }

                    // The first child row has the shared line cell in front of it, so the child
                    // table is in cell 1 there and in cell 0 in the later rows.
                    int iCellIndex = (iRowCount == ROW_INDEX_OF_LEVEL_N_TABLE_IN_LEVEL_2_TABLE ? CELL_INDEX_OF_LEVEL_N_TABLE_IN_FIRST_ROW_OF_LEVEL_2_TABLE : CELL_INDEX_OF_LEVEL_N_TABLE_IN_OTHER_ROWS_OF_LEVEL_2_TABLE);
                    Table Level2TableRootNode = (Table)tempTableChildrenRow.Cells[iCellIndex].Controls[CONTROL_INDEX_OF_LEVEL_N_TABLE_IN_LEVEL_2_TABLE];
                    TextBox txtIdBox = (TextBox)Level2TableRootNode.Rows[0].Cells[0].Controls[CONTROL_INDEX_OF_ID_TEXTBOX];
                    AncestorTree l2TreeNode = new AncestorTree(txtIdBox.Text, null);
                    if (l2TreeNode.UserGuid == AncestorToCompare.UserGuid)
                    {
                        if (AncestorToCompare.Child == null)
                            return Level2TableRootNode;
                        Table tmpLevel2Node = FindNodeTableRecurr(Level2TableRootNode, AncestorToCompare.Child);
                        if (tmpLevel2Node != null)
                            return tmpLevel2Node;
                    }
                    iRowCount++;
                }
            }

            // When no cell matches, an empty, detached Table is returned instead of null.
            return (new Table());
        }

        /// <summary>
        /// One toolbar row with four cells: the actions menu (20px), a filler cell, the localized
        /// view label (100 wide) and the view menu.
        /// </summary>
        private void BuildMenuItems()
        {
            _tblMenu.CssClass = "ms-menutoolbar";
            _tblMenu.BorderWidth = 0;
            _tblMenu.CellPadding = 0;
            _tblMenu.CellSpacing = 0;
            _tblMenu.Width = Unit.Percentage(100);
            TableRow tr = new TableRow();
            TableCell tc1 = new TableCell();
            tc1.Width = Unit.Pixel(20);
            tc1.HorizontalAlign = HorizontalAlign.Left;
            tc1.Controls.Add(CreateMyCustomLeftMenu());
            tr.Cells.Add(tc1);

            TableCell tc2 = new TableCell();
            tc2.Text = "&nbsp;";
            tr.Cells.Add(tc2);

            TableCell tc3 = new TableCell();
            tc3.HorizontalAlign = HorizontalAlign.Right;
            tc3.Width = 100;
            tc3.CssClass = "ms-listheaderlabel";
            tc3.Text = Localization.GetValue(LocalizationKeys.Orgchart_RightMenu_Title);
            tr.Cells.Add(tc3);

            TableCell tc4 = new TableCell();
            tc4.HorizontalAlign = HorizontalAlign.Right;
            tc4.Width = Unit.Pixel(20);
            tc4.Controls.Add(CreateMyCustomRightMenu());
            tr.Cells.Add(tc4);

            _tblMenu.Rows.Add(tr);
        }

        /// <summary>
        /// Builds the actions menu. Each item gets a fixed ID, LeftMenu1 to LeftMenu7. Which items
        /// appear depends on the current view, group membership, the administrator check and the
        /// print settings.
        /// </summary>
        private ToolBarMenuButton CreateMyCustomLeftMenu()
        {
            MyToolBarMenuButton = new MyCustomMenu();
            MyToolBarMenuButton.ID = "SettingsMenu";
            MyToolBarMenuButton.MenuControl.ID = "MenuLeft";
            MyToolBarMenuButton.MenuControl.Text = Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Title);
            MyToolBarMenuButton.ApplyStyleSheetSkin(Page);
            MyToolBarMenuButton.MenuControl.TextCssClass = "ms-listheaderlabel";
            MyToolBarMenuButton.MenuControl.ToolTip = Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Tooltip);
            MyToolBarMenuButton.AlignToParent = true;
            MyToolBarMenuButton.MenuAlignment = Microsoft.SharePoint.WebControls.MenuAlignment.Right;
            //Opens a View Create UI
            String strCRFilePath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId + "&ICR=" + objCacheConfiguration.IsCachingRequired + "&ICD=" + objCacheConfiguration.IsCacheOnlyDefaultView + "&CTU=" + objCacheConfiguration.CacheTimeUnit;
            // Create-view URLs carry the page URL as Source, the part ID, and the caching settings
            // as ICR, ICD and CTU.
            MyToolBarMenuButton.AddMenuItem("LeftMenu1", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item1), "/_layouts/OrgChart Web Pages/images/Create View.png", "", strCRFilePath, "");
            //Opens a View Edit UI
            if (_Chart != null && _Chart.ChartView.ViewId != -1)
            {
                strCRFilePath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx?EditViewId=" + _Chart.ChartView.ViewId + "&Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId + "&ICR=" + objCacheConfiguration.IsCachingRequired + "&ICD=" + objCacheConfiguration.IsCacheOnlyDefaultView + "&CTU=" + objCacheConfiguration.CacheTimeUnit;
                // Editing is offered for public views, and for private views only to their
                // creator, compared with the current Windows identity name.
                if (_Chart.ChartView.AudienceType == OrgChart_DAL.Enumeration.AudienceType.Public)
                    //Modify Button next to Create Button
                    MyToolBarMenuButton.AddMenuItem("LeftMenu2", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item2), "/_layouts/OrgChart Web Pages/images/Modify this View.png", "", strCRFilePath, "");
                else if (_Chart.ChartView.AudienceType == OrgChart_DAL.Enumeration.AudienceType.Private && _Chart.ChartView.ViewCreator == WindowsIdentity.GetCurrent().Name)
                    MyToolBarMenuButton.AddMenuItem("LeftMenu2", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item2), "/_layouts/OrgChart Web Pages/images/Modify this View.png", "", strCRFilePath, "");
            }
            //Add Seper
            MyToolBarMenuButton.AddMenuItemSeparator();
            //Opens a Permission Management UI
            string strContextWebUrl = SPControl.GetContextWeb(Context).Url;

            // Manage People appears only for a signed-in user who is a member of the group named
            // by GroupName.
            if (SPContext.Current.Web.CurrentUser != null && !string.IsNullOrEmpty(SPContext.Current.Web.CurrentUser.LoginName) && EmployeeNode.IsCurrentUserInGroup(strContextWebUrl, SPContext.Current.Web.CurrentUser.LoginName, _strManagePeople))
            {
                strCRFilePath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_ManagePeople.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId + "&ICR=" + objCacheConfiguration.IsCachingRequired + "&ICD=" + objCacheConfiguration.IsCacheOnlyDefaultView + "&CTU=" + objCacheConfiguration.CacheTimeUnit;
                MyToolBarMenuButton.AddMenuItem("LeftMenu3", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item3), "/_layouts/OrgChart Web Pages/images/Manage People.png", "", strCRFilePath, "");
            }
            //End of Adding Manage People Button
            //Add Seper

            MyToolBarMenuButton.AddMenuItemSeparator();

            // Export and import items appear only when EmployeeNode.IsAdministrator is true.
            if (EmployeeNode.IsAdministrator)
            {
                //Opens Export UI 
                strCRFilePath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_ExportViews.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId;
                MyToolBarMenuButton.AddMenuItem("LeftMenu6", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Export), "/_layouts/OrgChart Web Pages/images/EXPTITEM.GIF", "", strCRFilePath, "");

                //Opens Import UI
                strCRFilePath = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_ImportViews.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId;
                MyToolBarMenuButton.AddMenuItem("LeftMenu7", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Import), "/_layouts/OrgChart Web Pages/images/IMPITEM.GIF", "", strCRFilePath, "");
            }

            //Add Seper
            MyToolBarMenuButton.AddMenuItemSeparator();

            //Print
            if (_enablePrintWebpart)
            {
                // The image-print item appears only when the IE version check passes. Otherwise
                // printing is switched off through the property, and because the value is false,
                // that setter does not throw.
                if (RegistryOperations.IsRequiredIEVersion() == true)
                {
                    MyToolBarMenuButton.AddMenuItem("LeftMenu4", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item4), "/_layouts/OrgChart Web Pages/images/Print Image.png", "", "javascript:ImageConvertWebPart('" + tcChart.ClientID + "','" + hiddenImageID.ClientID + "')", "");
                }
                else
                {
                    EnablePrintwebpart = false;
                }
            }

            //Print to Printer
            MyToolBarMenuButton.AddMenuItem("LeftMenu5", Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Item5), "/_layouts/OrgChart Web Pages/images/Print to Printer.png", "", "javascript:PrintToPrinter('" + tcChart.ClientID + "','" + hiddenPrintImage.ClientID + "')", "");

            return MyToolBarMenuButton;
        }

        private ToolBarMenuButton CreateMyCustomRightMenu()
        {
            // Builds the view menu. Its label is the current view name, or empty when there is no
            // chart.
            MyToolBarMenuButton = new MyCustomMenu();
            MyToolBarMenuButton.ID = "ViewMenu";
            MyToolBarMenuButton.MenuControl.ID = "MenuRight";

            String m_ViewName = String.Empty;
            if (_Chart != null)
            {
                m_ViewName = _Chart.ChartView.ViewName;
            }

            MyToolBarMenuButton.MenuControl.Text = m_ViewName;

            MyToolBarMenuButton.ApplyStyleSheetSkin(Page);
            MyToolBarMenuButton.MenuControl.TextCssClass = "ms-listheaderlabel";
            MyToolBarMenuButton.MenuControl.ToolTip = Localization.GetValue(LocalizationKeys.Orgchart_LeftMenu_Tooltip);
            MyToolBarMenuButton.AlignToParent = true;
            MyToolBarMenuButton.MenuAlignment = Microsoft.SharePoint.WebControls.MenuAlignment.Left;

            // to get the index of the created ToolBarMenuItem so it can be unique
            int ctr = 1;

            // Views come from GetAllViewsForMenu for the current Windows identity name. Null
            // entries are skipped.
            View[] ViewArr = View.GetAllViewsForMenu(WindowsIdentity.GetCurrent().Name, ViewListName);
            if (ViewArr != null)
            {
                for (int i = 0; i < ViewArr.Length; i++)
                {
                    if (ViewArr[i] != null)
                    {
                        // ctr makes item IDs unique (RightMenu1, RightMenu2, ...). Each item
                        // passes hdnViewId, hdnMenuAction and its view ID to View_Click, the two
                        // fields BuildContainerTable reads to switch views.
                        MyToolBarMenuButton.AddMenuItem("RightMenu" + ctr++, ViewArr[i].ViewName, "/_layouts/OrgChart Web Pages/images/BLANK.GIF", "", "javascript:View_Click('" + hdnViewId.ClientID + "', '" + hdnMenuAction.ClientID + "', '" + ViewArr[i].ViewId + "')", "");
                    }
                }
            }

            // The create and edit entries come after the view list and continue the same counter.
            String m_strOnClick = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx?Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId + "&ICR=" + objCacheConfiguration.IsCachingRequired + "&ICD=" + objCacheConfiguration.IsCacheOnlyDefaultView + "&CTU=" + objCacheConfiguration.CacheTimeUnit;
            MyToolBarMenuButton.AddMenuItem("RightMenu" + ctr++, Localization.GetValue(LocalizationKeys.Orgchart_RightMenu_Item1), "/_layouts/OrgChart Web Pages/images/Create View.png", "", m_strOnClick, "");
            if (_Chart != null && _Chart.ChartView.ViewId != -1)
            {
                m_strOnClick = _strCurrentWebUrl + "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx?EditViewId=" + _Chart.ChartView.ViewId + "&Source=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString()) + "&WpId=" + WebPartId + "&ICR=" + objCacheConfiguration.IsCachingRequired + "&ICD=" + objCacheConfiguration.IsCacheOnlyDefaultView + "&CTU=" + objCacheConfiguration.CacheTimeUnit;
                MyToolBarMenuButton.AddMenuItem("RightMenu" + ctr++, Localization.GetValue(LocalizationKeys.Orgchart_RightMenu_Item2), "/_layouts/OrgChart Web Pages/images/Modify this View.png", "", m_strOnClick, "");
            }

            return MyToolBarMenuButton;
        }

        private Table CreateSearchTable()
        {

            // Builds the search box, the Go image and a hidden navigation table with the result
            // count and Previous/Next links. The fixed IDs are those the search handlers in
            // BuildContainerTable refer to.
            if (_enableSearchWebpart)
            {
                _TblSearch.ID = "_TblSearch";
                _TblSearch.CellPadding = 0;
                _TblSearch.CellSpacing = 0;
                _TblSearch.BorderWidth = 0;

                TdTotalCount.ID = "TdTotalCount";
                PreviousLinkButton.ID = "PreviousLinkButton";
                NextLinkButton.ID = "NextLinkButton";
                SearchTextBox.ID = "SearchTextBox";
                TblNavigationButtons.ID = "TblNavigationButtons";
                TblNavigationOuter.ID = "TblNavigationOuter";

                TableRow tempTableRow;

                TableCell tempTableCell;
                //Main table
                Table tblSearch = new Table();
                tblSearch.CellPadding = 0;
                tblSearch.CellSpacing = 0;
                tblSearch.BorderWidth = 0;

                tempTableRow = new TableRow();
                tempTableCell = new TableCell();

                tempTableCell.CssClass = "ms-sbcell";

                SearchTextBox.CssClass = "ms-sbplain";
                SearchTextBox.Text = Localization.GetValue(LocalizationKeys.Orgchart_Search_Title);
                SearchTextBox.MaxLength = 260; //260 is the maximum path available for a string by default in .net
                SearchTextBox.Width = 260;
                tempTableCell.Controls.Add(SearchTextBox);
                tempTableRow.Cells.Add(tempTableCell);

                //Textbox table tempTableCell
                tempTableCell = new TableCell();
                tempTableCell.CssClass = "ms-sbgo ms-sbcell";

                GoImage.ImageUrl = "/_layouts/images/gosearch.gif";
                GoImage.AlternateText = Localization.GetValue(LocalizationKeys.Orgchart_Search_Tooltip);
                GoImage.ToolTip = Localization.GetValue(LocalizationKeys.Orgchart_Search_Tooltip);
                GoImage.Style.Add("border-width", "0px");


                GoImage.Style.Add("cursor", "hand");

                tempTableCell.Controls.Add(GoImage);

                tempTableRow.Cells.Add(tempTableCell);

                //Textbox table
                tblSearch.Rows.Add(tempTableRow);

                //Navigation table
                TblNavigationOuter.Style.Add("display", "none");
                // The navigation table and its links start hidden with display:none; the client
                // search code is left to show them.
                TblNavigationOuter.CellPadding = 0;
                TblNavigationOuter.CellSpacing = 0;
                TblNavigationOuter.BorderWidth = 0;
                TblNavigationOuter.Width = Unit.Percentage(100);

                TblNavigationButtons.CellPadding = 0;
                TblNavigationButtons.CellSpacing = 0;
                TblNavigationButtons.BorderWidth = 0;
                tempTableRow = new TableRow();

                TdTotalCount.Text = "";
                TdTotalCount.Wrap = false;
                TdTotalCount.Style.Add("padding-left", "2px");
                TdTotalCount.Width = Unit.Pixel(100);
                tempTableRow.Cells.Add(TdTotalCount);


                tempTableCell = new TableCell();
                tempTableCell.Wrap = false;
                tempTableCell.Style.Add("padding-left", "4px");

                PreviousLinkButton.Text = Localization.GetValue(LocalizationKeys.Orgchart_Search_Previous);
                PreviousLinkButton.Style.Add("display", "none");
                tempTableCell.Controls.Add(PreviousLinkButton);
                tempTableCell.Width = Unit.Pixel(70);
                tempTableRow.Cells.Add(tempTableCell);

                tempTableCell = new TableCell();
                tempTableCell.Wrap = false;
                tempTableCell.Style.Add("padding-left", "4px");
                tempTableCell.Style.Add("padding-right", "4px");
                NextLinkButton.Text = Localization.GetValue(LocalizationKeys.Orgchart_Search_Next);
                NextLinkButton.Style.Add("display", "none");
                tempTableCell.Controls.Add(NextLinkButton);
                tempTableRow.Cells.Add(tempTableCell);
                TblNavigationButtons.Rows.Add(tempTableRow);

                tempTableRow = new TableRow();
                tempTableRow.CssClass = "srch-stats";
                tempTableCell = new TableCell();
                tempTableCell.Style.Add("border", "solid 1px #7f9db9");
                tempTableCell.Wrap = false;
                tempTableCell.Controls.Add(TblNavigationButtons);
                tempTableRow.Cells.Add(tempTableCell);

                TblNavigationOuter.Rows.Add(tempTableRow);

                //Add tempTableCell
                tempTableRow = new TableRow();
                tempTableCell = new TableCell();
                tempTableCell.HorizontalAlign = HorizontalAlign.Right;
                tempTableCell.Controls.Add(tblSearch);
                tempTableRow.Cells.Add(tempTableCell);
                _TblSearch.Rows.Add(tempTableRow);

                tempTableRow = new TableRow();
                tempTableCell = new TableCell();
                tempTableCell.HorizontalAlign = HorizontalAlign.Right;
                tempTableCell.Controls.Add(TblNavigationOuter);
                tempTableRow.Cells.Add(tempTableCell);
                _TblSearch.Rows.Add(tempTableRow);
            }
            else
            {
                _TblSearch.Height = Unit.Pixel(0);
                _TblSearch.Font.Size = FontUnit.Point(0);
            }

            return _TblSearch;
        }

        /// <summary>
        /// Builds a script block defining RedirectToPage, EnforcePostBack, AdjustChildrenLines,
        /// AdjustLines, findTop and findLeft. The connector text box IDs are written into it.
        /// Without those boxes, an empty script block is returned.
        /// </summary>
        private String GetAdjustChildrenLines()
        {
            if (_txtChildConnectors == null || _txtRootConnectors == null)
            {
                return "<SCRIPT LANGUAGE=\"JavaScript\"></SCRIPT>";
            }
            StringBuilder strScript = new StringBuilder("");

            strScript.Append(@"
<SCRIPT LANGUAGE=""JavaScript"">
");

            // AdjustLines stretches each child vertical line down to its paired horizontal line
            // (height = HLineTop - VLineTop + 2). It sizes the root's horizontal lines from page x
            // positions: with Vm 300, V1 100 and V2 500, both lines get 201px. findTop and
            // findLeft add offsets up the offsetParent chain.
            strScript.Append(@"
            function RedirectToPage(StrURL)
            {
                window.navigate(StrURL);
	            return false;
             }

            function EnforcePostBack(ViewId,idHiddenField)
            {
                var objHiddenField;
                objHiddenField = document.getElementById(idHiddenField);
                
                if(objHiddenField != null)
                {
                    objHiddenField.value = ViewId;
                    __doPostBack("","");
                    //__doPostBack("","");
                }   
	            return false;
            }

            function AdjustChildrenLines()
            {
             
                setTimeout(""AdjustLines()"", 10);
            }

            function AdjustLines()
			{
                /*debugger;*/
         alert('In AdjustLines');
                var childLines = document.getElementById(""" + _txtChildConnectors.ClientID + @""").value;
				var childIdPairs = childLines.split("","");
				var i;
				for(i=0; i < childIdPairs.length; i++)
				{
					var LineIds = childIdPairs[i].split("":"");
					if(LineIds.length != 1)
					{
						var VLine = document.getElementById(LineIds[0]);
						var HLine = document.getElementById(LineIds[1]);
						if(VLine != null && HLine != null)
						{
							var VLineTop = findTop(VLine);
							var HLineTop = findTop(HLine);
						
							VLine.style.height = (HLineTop - VLineTop + 2) + ""px"" ;
						}
					}
				}

                var rootLines = document.getElementById(""" + _txtRootConnectors.ClientID + @""").value;
				var rootIdPairs = rootLines.split("","");
				for(i=0; i < rootIdPairs.length; i++)
				{
					var LineIdsRoot = rootIdPairs[i].split("":"");
                    if(LineIdsRoot.length == 4)
					{
						var HLineRoot1 = document.getElementById(LineIdsRoot[0]);
						var HLineRoot2 = document.getElementById(LineIdsRoot[1]);
						var VLineRoot = document.getElementById(LineIdsRoot[2]);
						var VLineChild1 = document.getElementById(LineIdsRoot[3]);

						if(HLineRoot1 != null && HLineRoot2 != null && VLineRoot != null && VLineChild1 != null)
						{
                            var Vm = findLeft(VLineRoot);
                            var V1 = findLeft(VLineChild1);
                            
                            if(V1 < Vm)
                            {
                                HLineRoot1.style.width = Vm - V1 + 1;
                                var H1 = findLeft(HLineRoot1);
                                /*HLineRoot1.style.width = HLineRoot1.offsetWidth + (H1 - V1);*/
                                HLineRoot2.style.width = 0;
                                
                            }
                            else if(Vm <= V1)
                            {
                                HLineRoot1.style.width = 0;
                                HLineRoot2.style.width = V1 - Vm + 1;
                                var H2 = findLeft(HLineRoot2);
                                /*HLineRoot2.style.width = HLineRoot2.offsetWidth + (V1 - H2);*/
                            }
						}
					}
                    else if(LineIdsRoot.length == 5)
					{
						var HLineRoot1 = document.getElementById(LineIdsRoot[0]);
						var HLineRoot2 = document.getElementById(LineIdsRoot[1]);
						var VLineRoot = document.getElementById(LineIdsRoot[2]);
						var VLineChild1 = document.getElementById(LineIdsRoot[3]);
						var VLineChild2 = document.getElementById(LineIdsRoot[4]);

						if(HLineRoot1 != null && HLineRoot2 != null && VLineRoot != null && VLineChild1 != null && VLineChild2 != null)
						{
                            var Vm = findLeft(VLineRoot);
                            var V1 = findLeft(VLineChild1);
                            var V2 = findLeft(VLineChild2);
                            var H1 = findLeft(HLineRoot1);
                            var H2 = findLeft(HLineRoot2);
                            
                            if(V1 < Vm && Vm < V2)
                            {
                                HLineRoot1.style.width = Vm - V1 + 1;
                                HLineRoot2.style.width = V2 - Vm + 1;
                            }
                            else if(V1 <= Vm && V2 <= Vm)
                            {
                                HLineRoot1.style.width = Vm - V1 + 1;
                                HLineRoot2.style.width = 0;
                            }
                            else if(Vm <= V1 && Vm <= V2)
                            {
                                HLineRoot1.style.width = 0;
                                HLineRoot2.style.width = V1 - Vm + 1;
                            }
						}
					}
				}
			}			

            function findTop(obj) 
			{
				var curtop = 0;
				if (obj.offsetParent) 
				{
					curtop = obj.offsetTop
					while (obj = obj.offsetParent) 
					{
						curtop += obj.offsetTop
					}
				}
                
				return curtop;
			}

			function findLeft(obj) 
			{
				var curleft = 0;
				if (obj.offsetParent) 
				{
					curleft = obj.offsetLeft
					while (obj = obj.offsetParent) 
					{
						curleft += obj.offsetLeft
					}
				}

                return curleft;
			}
        ");
            strScript.Append(@"
</script>");
            return strScript.ToString();
        }

        /// <summary>
        /// Resolves resource IDs, such as those named in the Resources attributes, through the
        /// localization table.
        /// </summary>
        public override string LoadResource(string id)
        {
            return Localization.GetValue(id);
        }

        #endregion

        #region Enum

        /// <summary>
        /// Sets the Header or Toolbar Type of the WebPart
        /// To Display in Small/Fixed Size Areas. F.eg. Homepage
        /// </summary>
        public enum eToolbarType
        {
            /// <summary>
            /// Each value names the localization key used to display it.
            /// </summary>
            [Resources(null, null, "Enum_ToolBarType_FullToolbar")]
            FullToolbar = 0,

            [Resources(null, null, "Enum_ToolBarType_NoToolbar")]
            NoToolbar = 1
        }

        /// <summary>
        /// Gets or Sets the View Property Update Status 
        /// </summary>
        public enum ePropertyUpdateStatus
        {
            /// <summary>
            /// RenderWebPart treats PropertyChanged and PropertyCancelled the same way: it shows
            /// the 'applying settings' box and reloads the page.
            /// </summary>
            PropertyNotChanged = 0,

            PropertyChanged = 1,

            PropertyCancelled = 2,

            /// <summary>
            /// In Property Code if any error has occured then set this value to avoid the property being saved
            /// </summary>
            ErrorOccurred = 3
        }

        /// <summary>
        /// Sets the Status of the Machine
        /// Used to Display the Text For Bold or Gray
        /// based on whether user logon or logoff
        /// </summary>
        public enum ePeopleCardStyle
        {
            /// <summary>
            /// Only Normal is passed by the node builders.
            /// </summary>
            Normal = 0,
            Grayed = 1
        }

        #endregion
    }
}
