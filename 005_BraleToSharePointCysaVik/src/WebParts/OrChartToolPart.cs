/*
 * Lets an editor view and change the Settings of the CysaVik web part selected in the tool pane.
 * CreateChildControls builds the inputs with fixed IDs and wires client-side handlers. OnPreRender
 * copies the part's saved ChartSettings into those inputs through BindControls, and RenderToolPart
 * places them into collapsible table sections that it builds afresh on each render. ApplyChanges
 * reads the raw posted form by the same IDs, validates the numbers, builds a new Settings and
 * assigns it to the web part only after every check has passed. A failure in any of these methods
 * is traced and rethrown as a WebPartPageUserException by HandleException.
 */
namespace BraleTo.SharePoint.CysaVik.WebParts
{
    using BraleTo.SharePoint.CysaVik.Common;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// Tool part that edits one Settings object for the selected CysaVik web part. Controls are
    /// built in CreateChildControls, filled from saved settings in OnPreRender, laid out by hand in
    /// RenderToolPart and read back from the raw form post in ApplyChanges.
    /// </summary>
    public class OrChartToolPart : ToolPart
    {
        /// <summary>
        /// Input controls and their labels. For each checkbox and text box here, the ID set in
        /// CreateChildControls is also the key ApplyChanges passes to Request.Form, so an ID cannot
        /// change without that lookup changing with it.
        /// </summary>
        private CheckBox _chkAspectRatio;
        private CheckBox _chkEnableSearchResult;
        private CheckBox _chkEnablePrintOption;
        private CheckBox _chkSaveAsImage;
        private CheckBox _chkEnableFriendleErrorMessage;
        private Label _lblUserProfileUsers;
        private Label _lblListDataSourceUsers;
        private TextBox _txtListDataSourceUsers;
        private Label _lblWarningMessage;
        /// <summary>
        /// Multi-select user picker. Unlike the other inputs, ApplyChanges reads it through
        /// CommaSeparatedAccounts rather than the raw form, and RenderToolPart writes it after the
        /// container table.
        /// </summary>
        private PeopleEditor _pplWarningMessageUserProfile;
        private Label _lblApplicationLinkBase;
        private TextBox _txtApplicationLinkBase;
        private Label _lblCssLocation;
        private TextBox _txtCssLocation;
        private Label _lblApplicationLinkProperty;
        private TextBox _txtApplicationLinkProperty;
        private Label _lblDisplayMode;
        private CheckBox _chkShowToolBar;
        private Label _lblSearchResultPageSize;
        private TextBox _txtSearchResultPageSize;
        /// <summary>
        /// Query length limit. ApplyChanges accepts a value here only if it lies inside the minimum
        /// and maximum read from the localized resources.
        /// </summary>
        private TextBox _txtQueryLength;

        /// <summary>
        /// The selected value is the integer of a PeopleCardComponent member as text; it is posted
        /// under the ID rblColorCode and cast back in ApplyChanges.
        /// </summary>
        private RadioButtonList _rblColorCode;
        /// <summary>
        /// Per-section state fields, each created with value 1. Each section's header link passes
        /// its field's ClientID to the client-side show/hide function.
        /// </summary>
        private HiddenField hdnSearchState;
        private HiddenField hdnToolBarOptionsState;
        private HiddenField hdnNameLinksState;
        private HiddenField hdnDisplayPropertiesState;
        private HiddenField hdnWarningMessagesState;
        private HiddenField hdnQueryState;
        /// <summary>
        /// Section-header icons, all given the same image URL in CreateChildControls. Each header
        /// link passes its icon's ID to the show/hide function.
        /// </summary>
        private Image imgSearch;
        private Image imgToolBarOptions;
        private Image imgNameLinks;
        private Image imgDisplayProperties;
        private Image imgWarningMessages;
        private Image imgQuery;
        /// <summary>
        /// Section title labels. They are not added to Controls in CreateChildControls and only
        /// join the output inside the header links built in RenderToolPart.
        /// </summary>
        private Label lblSearch;
        private Label lblToolBarOptions;
        private Label lblNameLinks;
        private Label lblDisplayProperties;
        private Label lblWarningMessages;
        /// <summary>
        /// Its text is the formatted range message, and ApplyChanges reuses that text as the error
        /// message for an out-of-range query length.
        /// </summary>
        private Label _lblQueryLength;
        private Label lblQuery;
        private Label _lblColorCodeHead;

        /// <summary>
        /// Creates the controls with fixed IDs and resource-based text. Inputs are added to
        /// Controls here, while section titles, icons, header links and the layout table are only
        /// assembled in RenderToolPart. Anything thrown is passed to HandleException.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                // The title and all visible text come from localized resources via
                // GetLocalizedString.
                this.Title = Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_ToolPart_Title");
                // Loads CysaVikScript.js, the script this class relies on for the client functions
                // named in the handlers below. The type plus the key "script" lets the page emit
                // it once per request.
                this.Page.ClientScript.RegisterStartupScript(GetType(), "script", "<script type='text/javascript' src='/_layouts/1033/CysaVikScript.js'></script>");

                //Query text search limit
                this.lblQuery = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_Query_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };

                // The resource text is a format string with two placeholders, filled with the
                // minimum and maximum resources. ApplyChanges parses the same two resources as
                // integers to enforce the range. With 3 and 50 in the resources, the label shows
                // the range 3 to 50, and that same text is the error raised for an entry of 60.
                this._lblQueryLength = new Label()
                {
                    Text = string.Format(Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthLimit"), Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMinimumValue"), Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMaximumValue")),
                    EnableViewState = false
                };
                this.Controls.Add(this._lblQueryLength);        
                
                this._txtQueryLength = new TextBox();
                this._txtQueryLength.ID = "txtQueryLength";
                this.Controls.Add(this._txtQueryLength);
      
                // Search
                this.lblSearch = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_Search_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };


                // A checked box posts "on" and an unchecked one posts nothing. The string
                // comparisons in ApplyChanges depend on this.
                this._chkEnableSearchResult = new CheckBox() { ID = "chkEnableSearchResult", Text = Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_EnableSearchResult") };
                this.Controls.Add(this._chkEnableSearchResult);
            
                // Search Result Size
                this._lblSearchResultPageSize = new Label() { EnableViewState = false, Text = Common.Utilities.GetLocalizedString("OrgChart_FriendlyName_SearchResultPageSize") };

                this.Controls.Add(this._lblSearchResultPageSize);
                this._txtSearchResultPageSize = new TextBox() { ID = "txtSearchResultPageSize" };
                this.Controls.Add(this._txtSearchResultPageSize);

                // Tool Bar Otions
                this.lblToolBarOptions = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_ToolBarOptions_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };

               
                this._chkShowToolBar = new CheckBox() { ID = "chkShowToolBar", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_ShowToolBar_Title") };
                this.Controls.Add(this._chkShowToolBar);
             
                this._chkSaveAsImage = new CheckBox() { ID = "chkSaveAsImage", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_EnableSaveAsImage_Title") };
                this.Controls.Add(this._chkSaveAsImage);
           
                // The ID here is ckhEnablePrintOption. ApplyChanges and the client handler both
                // use the field's ID, so they stay in step.
                this._chkEnablePrintOption = new CheckBox() { ID = "ckhEnablePrintOption", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_EnablPrint_Title") };
                this.Controls.Add(this._chkEnablePrintOption);
  
                // Clicking Show toolbar runs chkShowtoolChanged with the server IDs of the toolbar
                // checkbox and its two dependents. BindControls registers the same call as a
                // startup script, so the handler also runs once when the page loads with saved
                // settings.
                this._chkShowToolBar.Attributes.Add("onclick", "chkShowtoolChanged('" + this._chkShowToolBar.ID + "','" + this._chkSaveAsImage.ID + "', '" + this._chkEnablePrintOption.ID + "' )");


                // Link Base and Parameters
                this.lblNameLinks = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_NameLinks_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };

                
                this._lblApplicationLinkBase = new Label() { EnableViewState = false, Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_NameLinksBase_Title") };
                this.Controls.Add(this._lblApplicationLinkBase);
                this._txtApplicationLinkBase = new TextBox() { ID = "txtApplicationLinkBase" };
                this.Controls.Add(this._txtApplicationLinkBase);
                this._lblApplicationLinkProperty = new Label() { EnableViewState = false, Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_NameLinksProperty_Title") };
                this.Controls.Add(this._lblApplicationLinkProperty);
                // Its ID is txtApplicationLinkUrl, while ApplyChanges stores its value as
                // ApplicationLinkParameter; the form lookup goes by this ID.
                this._txtApplicationLinkProperty = new TextBox() { ID = "txtApplicationLinkUrl" };
                this.Controls.Add(this._txtApplicationLinkProperty);


                // Display Properties
                this.lblDisplayProperties = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_DisplayProperties_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };

                
                this._chkAspectRatio = new CheckBox() { ID = "chkAspectRatio", Text = Utilities.GetLocalizedString("OrgChart_FriendlyName_AspectRatio_Heading") };
                this.Controls.Add(this._chkAspectRatio);
                this._lblCssLocation = new Label() { ID = "lblCssLocation", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_CssLocation_Title") };
                this.Controls.Add(this._lblCssLocation);
                this._txtCssLocation = new TextBox() { ID = "txtCssLocation" };
                this.Controls.Add(this._txtCssLocation);
             
                // Color Code
                this._lblColorCodeHead = new Label() { Text = Common.Utilities.GetLocalizedString("OrgChart_ColorCode_Heading") };
                // Each item's value is the enum member's integer as text. ApplyChanges parses the
                // posted value and casts it back, and BindControls selects an item by the same
                // text.
                this._rblColorCode = new RadioButtonList();
                this._rblColorCode.ID = "rblColorCode";
                this._rblColorCode.Items.Add(new ListItem(Common.Utilities.GetLocalizedString("OrgChart_ColorCode_None"), ((int)PeopleCardComponent.None).ToString()));
                this._rblColorCode.Items.Add(new ListItem(Common.Utilities.GetLocalizedString("OrgChart_ColorCode_NameOnly"), ((int)PeopleCardComponent.Name).ToString()));
                this._rblColorCode.Items.Add(new ListItem(Common.Utilities.GetLocalizedString("OrgChart_ColorCode_PeopleCard"), ((int)PeopleCardComponent.PeopleCard).ToString()));
                // The first item, None, is the default selection. It stays selected when no saved
                // settings exist.
                this._rblColorCode.SelectedIndex = 0;
                this.Controls.Add(this._lblColorCodeHead);
                this.Controls.Add(this._rblColorCode);


               
                // Warning Messages

                this.lblWarningMessages = new Label()
                {
                    Text = " " + Utilities.GetLocalizedString("Orgchart_FriendlyName_WarningMessages_Title"),
                    CssClass = "cc-oc-toolPart-sectionHeadText"
                };

               
                this._lblWarningMessage = new Label() { ID = "lblWarningMessage", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_WarningMessage_Title") };
                this.Controls.Add(this._lblWarningMessage);
                this._lblUserProfileUsers = new Label() { ID = "lblUserProfileUsers", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_UserProfileUsers_Title") };
                this.Controls.Add(this._lblUserProfileUsers);
                this._lblListDataSourceUsers = new Label() { ID = "lblListDataSourceUsers", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_ListDataSourceUsers_Title") };
                this.Controls.Add(this._lblListDataSourceUsers);
                // A multi-line box with five rows. Its raw posted text, line breaks included, is
                // stored as WarningMessageListUsers.
                this._txtListDataSourceUsers = new TextBox() { ID = "txtListDataSourceUsers", TextMode = TextBoxMode.MultiLine, Rows = 5 };
                this.Controls.Add(this._txtListDataSourceUsers);
                // Accepts several typed-in or resolved accounts; SelectionSet limits it to the
                // User account type.
                this._pplWarningMessageUserProfile = new PeopleEditor()
                {
                    ID = "pplWarningMessage",
                    CssClass = "cc-oc-ToolPartPeoplePicker",
                    MultiSelect = true,
                    Rows = 5,
                    AllowTypeIn = true,
                    SelectionSet = PeopleEditor.AccountType.User.ToString()
                };
                this.Controls.Add(this._pplWarningMessageUserProfile);
                // AutoPostBack makes a click submit the page, as well as running the onclick
                // script added below.
                this._chkEnableFriendleErrorMessage = new CheckBox() { AutoPostBack = true, ID = "chkFriendleErrorMessage", Text = Utilities.GetLocalizedString("Orgchart_FriendlyName_FriendleErrorMessage_Title") };
                this.Controls.Add(this._chkEnableFriendleErrorMessage);

                
                // Passes the editor's ClientID but the text box's plain ID, so the client function
                // receives one generated client ID and one server ID.
                this._chkEnableFriendleErrorMessage.Attributes.Add("onclick", "chkEnableFriendleErrorMessageChanged( '" + this._chkEnableFriendleErrorMessage.ID + "', '" + this._pplWarningMessageUserProfile.ClientID + "','" + this._txtListDataSourceUsers.ID + "');");


                // In the tool Part place HiddenField for Hide show icon

                string plusImgUrl = Utilities.GetLocalizedString("Orgchart_FriendlyName_MinusImageUrl");

                this.imgSearch = this.imgSearch = new Image() { ID = "imgSearch", ImageUrl = plusImgUrl };                
                this.imgToolBarOptions = new Image() { ID = "imgToolBarOptions", ImageUrl = plusImgUrl };               
                this.imgNameLinks = new Image() { ID = "imgNameLinks", ImageUrl = plusImgUrl };               
                this.imgDisplayProperties = new Image() { ID = "imgDisplayProperties", ImageUrl = plusImgUrl };                
                this.imgWarningMessages = new Image() { ID = "imgWarningMessages", ImageUrl = plusImgUrl };                
                this.imgQuery = new Image() { ID = "imgQuery", ImageUrl = plusImgUrl };

                // Each section's state field starts at 1, and the matching header link hands its
                // ClientID to the client function.
                this.hdnSearchState = new HiddenField { ID = "hdnSearchState", Value = "1" };
                this.hdnToolBarOptionsState = new HiddenField { ID = "hdnToolBarOptionsState", Value = "1" };
                this.hdnNameLinksState = new HiddenField { ID = "hdnNameLinksState", Value = "1" };
                this.hdnDisplayPropertiesState = new HiddenField { ID = "hdnDisplayPropertiesState", Value = "1" };
                this.hdnWarningMessagesState = new HiddenField { ID = "hdnWarningMessagesState", Value = "1" };
                this.hdnQueryState = new HiddenField { ID = "hdnQueryState", Value = "1" };

                this.Controls.Add(this.hdnSearchState);
                this.Controls.Add(this.hdnToolBarOptionsState);
                this.Controls.Add(this.hdnDisplayPropertiesState);
                this.Controls.Add(this.hdnNameLinksState);               
                this.Controls.Add(this.hdnWarningMessagesState);
                this.Controls.Add(this.hdnQueryState);
            }
            catch (Exception ex)
            {
                // A failure stops control creation; the error is traced and rethrown as a
                // WebPartPageUserException.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Builds a fresh Settings from the raw post rather than from control properties; the
        /// people editor is the one input read from its control. The result is assigned to the
        /// selected web part as the last step. Because that assignment comes after all validation,
        /// a rejected page size or query length leaves the part's previous ChartSettings in place.
        /// Any field this method skips keeps whatever a new Settings holds, not the earlier saved
        /// value.
        /// </summary>
        public override void ApplyChanges()
        {
            try
            {
                Settings chartSettings = new Settings();

                // Search Result
                chartSettings.EnableSearchResult=(string.Compare(this.Page.Request.Form[this._chkEnableSearchResult.ID], "on") == 0) ? true : false;

                // An empty or missing page size leaves the value a new Settings holds.
                if (!string.IsNullOrEmpty(this.Page.Request.Form[_txtSearchResultPageSize.ID]))
                {
                    int searchResultPageSize = Utilities.ConvertStringToInt(this.Page.Request.Form[_txtSearchResultPageSize.ID]);

                    // Zero and above are kept, and any negative result throws. For example, "25"
                    // stores 25, while "-3" raises the localized invalid page size message, which
                    // HandleException rethrows as a WebPartPageUserException.
                    if (searchResultPageSize > -1)
                        chartSettings.SearchResultPageSize = searchResultPageSize;
                    else
                        throw new InvalidCastException(Utilities.GetLocalizedString("OrgChart_ToolPart_InvalidPageSize"));
                }

                chartSettings.ShowToolBar = (string.Compare(this.Page.Request.Form[this._chkShowToolBar.ID], "on") == 0) ? true : false;
                // The two toolbar sub-options are read only when the toolbar box was ticked.
                // Otherwise they keep the new Settings' values, whatever was posted for them.
                if (chartSettings.ShowToolBar)
                {
                    chartSettings.SaveAsImage = (string.Compare(this.Page.Request.Form[this._chkSaveAsImage.ID], "on") == 0) ? true : false;
                    chartSettings.EnablePrintOption = (string.Compare(this.Page.Request.Form[this._chkEnablePrintOption.ID], "on") == 0) ? true : false;
                }

                // Empty text is stored as null rather than as an empty string, here and for the
                // link parameter and the CSS location.
                chartSettings.ApplicationLinkBase = !string.IsNullOrEmpty(this.Page.Request.Form[this._txtApplicationLinkBase.ID]) ? this.Page.Request.Form[this._txtApplicationLinkBase.ID] : null;
                chartSettings.ApplicationLinkParameter = !string.IsNullOrEmpty(this.Page.Request.Form[this._txtApplicationLinkProperty.ID]) ? this.Page.Request.Form[this._txtApplicationLinkProperty.ID] : null;

                chartSettings.RetainImageAspectRatio = (string.Compare(this.Page.Request.Form[this._chkAspectRatio.ID], "on") == 0) ? true : false;

                chartSettings.CssLocation = !string.IsNullOrEmpty(this.Page.Request.Form[this._txtCssLocation.ID]) ? this.Page.Request.Form[this._txtCssLocation.ID] : null;


                // The posted value is the selected item's integer text. A negative result is
                // replaced with zero before the cast, and any other integer is cast to
                // PeopleCardComponent as given.
                int itemValue = Utilities.ConvertStringToInt(this.Page.Request.Form[this._rblColorCode.ID]);
                if (itemValue < 0)
                {
                    itemValue = 0; // Set as none
                }
                chartSettings.StylableComponent = (PeopleCardComponent)itemValue;

                chartSettings.EnableFriendlyErrorMessage= (string.Compare(this.Page.Request.Form[this._chkEnableFriendleErrorMessage.ID], "on") == 0) ? true : false;
                
                // Only non-empty text is stored, so an empty box leaves the new Settings' value
                // rather than an empty string.
                if (!string.IsNullOrEmpty(this.Page.Request.Form[_txtListDataSourceUsers.ID]))
                {
                    chartSettings.WarningMessageListUsers = this.Page.Request.Form[_txtListDataSourceUsers.ID];
                }
             
                // Taken from the editor control itself rather than from Request.Form.
                chartSettings.WarningMessageProfileUsers = this._pplWarningMessageUserProfile.CommaSeparatedAccounts;

                // Empty input skips the whole check and leaves the default limit.
                if (!string.IsNullOrEmpty(this.Page.Request.Form[_txtQueryLength.ID]))
                {
                    int queryLength = Utilities.ConvertStringToInt(this.Page.Request.Form[_txtQueryLength.ID]);
                    // Negative input throws the invalid query size message. Otherwise the value
                    // must lie between the minimum and maximum resources, both inclusive. With 3
                    // and 50 there, entries of 3 and 50 are stored, while 2 or 51 throw with the
                    // range label's text.
                    if (queryLength > -1)
                    {
                        int minValue = Utilities.ConvertStringToInt(Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMinimumValue"));
                        int maxValue = Utilities.ConvertStringToInt(Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMaximumValue"));
                        if (queryLength >= minValue && queryLength <= maxValue)
                        {
                            chartSettings.QueryLengthLimit = queryLength;
                        }
                        else
                        {                            
                            // Reuses the range label's text so the error states the allowed
                            // bounds. HandleException then wraps it again in a
                            // WebPartPageUserException carrying the same message.
                            throw new WebPartPageUserException(this._lblQueryLength.Text);
                        }
                    }
                    else
                        throw new InvalidCastException(Utilities.GetLocalizedString("OrgChart_ToolPart_InvalidQuerySize"));
                }
              
                // The selected part must be a CysaVik. Any other type makes the cast throw, and
                // HandleException turns that into a user-facing exception.
                CysaVik clientAccountabilityChart = (CysaVik)base.ParentToolPane.SelectedWebPart;
                clientAccountabilityChart.ChartSettings = chartSettings;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Fills the controls from the selected web part's saved settings just before rendering.
        /// When the part has no settings, SetControlStateFirstLoad runs and the creation-time
        /// defaults stay. A selected part that is not a CysaVik makes the cast throw into
        /// HandleException; a null selection does neither.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                CysaVik accountabilityChart = (CysaVik)base.ParentToolPane.SelectedWebPart;
                if (accountabilityChart != null)
                {
                    if (accountabilityChart.ChartSettings != null)
                    {
                        // BindControls reads ChartSettings again on its own, so this non-null
                        // check is what keeps it from dereferencing null.
                        BindControls();
                    }
                    else
                    {
                        SetControlStateFirstLoad();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Writes the whole editor by hand: a dotted line, the section state fields, then one
        /// container table. In that table each section is a title row holding a show/hide link,
        /// followed by a controls row whose ID the link refers to. The layout objects are new on
        /// every render and never join the control tree. The inputs from CreateChildControls are
        /// placed inside them, and ASP.NET moves a control out of its old collection when it is
        /// added to another.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            try
            {
                // Full-width dotted divider above everything else.
                Panel spHr1 = new Panel { CssClass = "UserDottedLine", Width = Unit.Percentage(100) };
                spHr1.RenderControl(output);
                // The state fields are written before and outside the table, so hiding a section
                // row does not hide them.
                hdnSearchState.RenderControl(output);
                hdnDisplayPropertiesState.RenderControl(output);
                hdnToolBarOptionsState.RenderControl(output);
                hdnNameLinksState.RenderControl(output);
                hdnWarningMessagesState.RenderControl(output);

             

                // Create Table to organize header elements.
                Table tblToolPartContainer = new Table() { BorderWidth = Unit.Pixel(0), CellPadding = 0, CellSpacing = 0, Width = Unit.Percentage(100) };

                Table tblLogging = new Table() { Width = Unit.Percentage(100) };
                TableRow trSearchControls = new TableRow();
                // This row ID is passed by name to ShowHideGroupToolPart below, so the controls
                // row and the link must use the same string.
                trSearchControls.ID = "trSearchControls"; 
                TableCell tcSearch = new TableCell();
       

                //Search
                TableRow trSearch = new TableRow();
                TableCell tcRowSearch = new TableCell();
                // NavigateUrl calls the function with no arguments. The onclick passes the row ID
                // and image ID as bare script identifiers, and the hidden field's ClientID as a
                // quoted string.
                HyperLink hypSearch = new HyperLink() { ID = "hypSearch", NavigateUrl = "javascript:ShowHideGroupToolPart()" };
                hypSearch.Attributes["onclick"] = "javascript:ShowHideGroupToolPart(" + trSearchControls.ID + ", " + imgSearch.ID + " ,'" + hdnSearchState.ClientID + "')";


                // The icon and the title label become children of the link, so the whole header is
                // the clickable element.
                hypSearch.Controls.Add((Control)imgSearch);
                hypSearch.Controls.Add((Control)lblSearch);

                HtmlGenericControl sectionTitle = new HtmlGenericControl("div");
                sectionTitle.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitle.Controls.Add(hypSearch);


                tcRowSearch.Controls.Add(sectionTitle);
          
                trSearch.Cells.Add(tcRowSearch);
            
       
                tblToolPartContainer.Rows.Add(trSearch);


                TableRow trHeader1 = new TableRow();
                TableCell tcRowHeader1 = new TableCell();
                Panel spUserHead1 = new Panel { CssClass = "UserSectionHead" };
                spUserHead1.Controls.Add(this._chkEnableSearchResult);
    
                spHr1 = new Panel { CssClass = "UserDottedLine" };
                tcRowHeader1.Controls.Add(spUserHead1);
                tcRowHeader1.Controls.Add(spHr1);
                trHeader1.Cells.Add(tcRowHeader1);
      

                // tblLogging holds the search section's controls: the enable checkbox row, then
                // the page size row.
                tblLogging.Rows.Add(trHeader1);

                TableRow trBody1 = new TableRow();
                TableCell tcRowBody1 = new TableCell();
                Panel spSectionHead15 = new Panel { CssClass = "UserSectionHead" };
                spSectionHead15.Controls.Add(this._lblSearchResultPageSize);
                Panel spSectionBody15 = new Panel { CssClass = "UserSectionBody" };
                Panel spUserControlGroup15 = new Panel { CssClass = "UserControlGroup" };
                spUserControlGroup15.Controls.Add(this._txtSearchResultPageSize);
                spSectionBody15.Controls.Add(spUserControlGroup15);
                tcRowBody1.Controls.Add(spSectionHead15);
                tcRowBody1.Controls.Add(spSectionBody15);
                trBody1.Cells.Add(tcRowBody1);
                tblLogging.Rows.Add(trBody1);

                tcSearch.Controls.Add(tblLogging);
              
                trSearchControls.Cells.Add(tcSearch);
               
                // Added after the title row, so the section's controls appear directly beneath its
                // link.
                tblToolPartContainer.Rows.Add(trSearchControls);

                //Tool Bar Options
                TableRow trToolBarOptions = new TableRow();
                TableRow trToolBarOptionsControls = new TableRow();
                trToolBarOptionsControls.ID = "trToolBarOptionsControls"; 
                TableCell tcToolBarOptions = new TableCell();
                TableCell tcRowToolBarOptions = new TableCell();
                HyperLink hypToolBarOptions = new HyperLink() { ID = "hypToolBarOptions", NavigateUrl = "javascript:ShowHideGroupToolPart()"};
                hypToolBarOptions.Attributes["onclick"] = "javascript:ShowHideGroupToolPart(" + trToolBarOptionsControls.ID + ", " + imgToolBarOptions.ID + " ,'" + hdnToolBarOptionsState.ClientID + "')";
  

                hypToolBarOptions.Controls.Add((Control)imgToolBarOptions);
                hypToolBarOptions.Controls.Add((Control)lblToolBarOptions);

                HtmlGenericControl sectionTitleToolBarOptions = new HtmlGenericControl("div");
                sectionTitleToolBarOptions.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitleToolBarOptions.Controls.Add(hypToolBarOptions);

              
                tcRowToolBarOptions.Controls.Add(sectionTitleToolBarOptions);
              

                trToolBarOptions.Cells.Add(tcRowToolBarOptions);
              
                tblToolPartContainer.Rows.Add(trToolBarOptions);

                // Three rows, one per toolbar checkbox, with the two dependents after Show
                // toolbar.
                Table tblToolBarOptions = new Table() { Width = Unit.Percentage(100) };
                TableRow trHeaderToolBarOptions1 = new TableRow();
                TableCell tcRowHeader1ToolBarOptions = new TableCell();
                Panel spUserHeadk = new Panel { CssClass = "UserSectionHead" };
                spUserHeadk.Controls.Add(this._chkShowToolBar);
                
                spHr1 = new Panel { CssClass = "UserDottedLine" };
                tcRowHeader1ToolBarOptions.Controls.Add(spUserHeadk);
                trHeaderToolBarOptions1.Cells.Add(tcRowHeader1ToolBarOptions);

                tblToolBarOptions.Rows.Add(trHeaderToolBarOptions1);

                TableRow trHeaderToolBarOption2 = new TableRow();
                TableCell tcRowHeader2ToolBarOptions = new TableCell();
                Panel spUserHead2ToolBarOption = new Panel { CssClass = "UserSectionHead" };
                spUserHead2ToolBarOption.Controls.Add(this._chkSaveAsImage);

                spHr1 = new Panel { CssClass = "UserDottedLine" };
                tcRowHeader2ToolBarOptions.Controls.Add(spUserHead2ToolBarOption);

                trHeaderToolBarOption2.Cells.Add(tcRowHeader2ToolBarOptions);
              

                tblToolBarOptions.Rows.Add(trHeaderToolBarOption2);

                TableRow trHeaderToolBarOption3 = new TableRow();
                TableCell tcRowHeader2ToolBarOption3 = new TableCell();
                Panel spUserHeadToolBarOption3 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadToolBarOption3.Controls.Add(this._chkEnablePrintOption);

                spHr1 = new Panel { CssClass = "UserDottedLine" };
                tcRowHeader2ToolBarOption3.Controls.Add(spUserHeadToolBarOption3);
              
                trHeaderToolBarOption3.Cells.Add(tcRowHeader2ToolBarOption3);
                tblToolBarOptions.Rows.Add(trHeaderToolBarOption3);

                tcToolBarOptions.Controls.Add(tblToolBarOptions);
                trToolBarOptionsControls.Cells.Add(tcToolBarOptions);              

                tblToolPartContainer.Rows.Add(trToolBarOptionsControls);

                //Name Links
                TableRow trNameLinks = new TableRow();

                TableRow trNameLinksControls = new TableRow();
                trNameLinksControls.ID = "trNameLinksControls"; 
                TableCell tcNameLinks = new TableCell();
                trNameLinksControls.ID = "trNameLinksControls"; 
                TableCell tcRwoNameLinks = new TableCell();
                TableCell tcRowNameLinks = new TableCell();

                HyperLink hypNameLinks = new HyperLink() { ID = "hypNameLinks", NavigateUrl = "javascript:ShowHideGroupToolPart()" };
                hypNameLinks.Attributes["onclick"] = "javascript:ShowHideGroupToolPart(" + trNameLinksControls.ID + ", " + imgNameLinks.ID + " ,'" + hdnNameLinksState.ClientID + "')";


                hypNameLinks.Controls.Add((Control)imgNameLinks);
                hypNameLinks.Controls.Add((Control)lblNameLinks);
                HtmlGenericControl sectionTitleNameLinks = new HtmlGenericControl("div");
                sectionTitleNameLinks.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitleNameLinks.Controls.Add(hypNameLinks);


               
                // This section's title sits in tcNameLinks, and its inputs go into tcRwoNameLinks
                // further down.
                tcNameLinks.Controls.Add(sectionTitleNameLinks);
              
                trNameLinks.Cells.Add(tcNameLinks);
                
                tblToolPartContainer.Rows.Add(trNameLinks);

                // Two label-over-textbox rows: the link base first, then the link parameter.
                Table tblNameLinks = new Table() { Width = Unit.Percentage(100) };
                TableRow trHeaderNameLinks1 = new TableRow();
                TableCell tcRowHeader1NameLinks = new TableCell();
                Panel spUserHeadNameLinks = new Panel { CssClass = "UserSectionHead" };
                spUserHeadNameLinks.Controls.Add(this._lblApplicationLinkBase);
                Panel spSectionBodyNameLinks = new Panel { CssClass = "UserSectionBody" };
                Panel spUserControlGroupNameLinks = new Panel { CssClass = "UserControlGroup" };
                spUserControlGroupNameLinks.Controls.Add(this._txtApplicationLinkBase);
                spSectionBodyNameLinks.Controls.Add(spUserControlGroupNameLinks);
                tcRowHeader1NameLinks.Controls.Add(spUserHeadNameLinks);
                tcRowHeader1NameLinks.Controls.Add(spSectionBodyNameLinks);
                trHeaderNameLinks1.Cells.Add(tcRowHeader1NameLinks);
              
                tblNameLinks.Rows.Add(trHeaderNameLinks1);

                TableRow trHeaderNameLinks2 = new TableRow();
                TableCell tcRowHeader2NameLinks = new TableCell();
                Panel spUserHead2NameLinks = new Panel { CssClass = "UserSectionHead" };
                spUserHead2NameLinks.Controls.Add(this._lblApplicationLinkProperty);
                Panel spSectionBody2NameLinks = new Panel { CssClass = "UserSectionBody" };
                Panel spUserControlGroup2NameLinks = new Panel { CssClass = "UserControlGroup" };
                spUserControlGroup2NameLinks.Controls.Add(this._txtApplicationLinkProperty);
                spSectionBody2NameLinks.Controls.Add(spUserControlGroup2NameLinks);
                tcRowHeader2NameLinks.Controls.Add(spUserHead2NameLinks);
                tcRowHeader2NameLinks.Controls.Add(spSectionBody2NameLinks);
                trHeaderNameLinks2.Cells.Add(tcRowHeader2NameLinks);
          
                tblNameLinks.Rows.Add(trHeaderNameLinks2);

               
                tcRwoNameLinks.Controls.Add(tblNameLinks);
                trNameLinksControls.Cells.Add(tcRwoNameLinks);
              
                tblToolPartContainer.Rows.Add(trNameLinksControls);

                //Display Properties
                TableRow trDisplayProperties = new TableRow();
                TableRow trDisplayPropertiesControls = new TableRow();
                trDisplayPropertiesControls.ID = "trDisplayPropertiesControls"; 
                TableCell tcRowDisplayProperties = new TableCell();
                TableCell tcDisplayProperties = new TableCell();

                HyperLink hypDisplayProperties = new HyperLink() { ID = "hypDisplayProperties", NavigateUrl = "javascript:ShowHideGroupToolPart()" };
                hypDisplayProperties.Attributes["onclick"] = "javascript:ShowHideGroupToolPart(" + trDisplayPropertiesControls.ID + ", " + imgDisplayProperties.ID + " ,'" + hdnDisplayPropertiesState.ClientID + "')";
               

                hypDisplayProperties.Controls.Add((Control)imgDisplayProperties);
                hypDisplayProperties.Controls.Add((Control)lblDisplayProperties);
                HtmlGenericControl sectionTitleDisplayProperties = new HtmlGenericControl("div");
                sectionTitleDisplayProperties.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitleDisplayProperties.Controls.Add(hypDisplayProperties);
               

                tcRowDisplayProperties.Controls.Add(sectionTitleDisplayProperties);
              
                trDisplayProperties.Cells.Add(tcRowDisplayProperties);
             
                tblToolPartContainer.Rows.Add(trDisplayProperties);

                // Table Display Properties
                Table tblDisplayProperties = new Table() { Width = Unit.Percentage(100) };
              
                TableRow trHeaderDisplayProperties = new TableRow();
                TableCell tcRowHeaderDisplayProperties1 = new TableCell();
                Panel spUserHeadDisplayProperties = new Panel { CssClass = "UserSectionHead" };
             

                trHeaderDisplayProperties = new TableRow();
                tcRowHeaderDisplayProperties1 = new TableCell();
                spUserHeadDisplayProperties = new Panel { CssClass = "UserSectionHead" };
                spUserHeadDisplayProperties.Controls.Add(this._chkAspectRatio);
                spHr1 = new Panel { CssClass = "UserDottedLine" };
                tcRowHeaderDisplayProperties1.Controls.Add(spUserHeadDisplayProperties);
                tcRowHeaderDisplayProperties1.Controls.Add(spHr1);
                trHeaderDisplayProperties.Cells.Add(tcRowHeaderDisplayProperties1);
                tblDisplayProperties.Rows.Add(trHeaderDisplayProperties);

                trHeaderDisplayProperties = new TableRow();
                tcRowHeaderDisplayProperties1 = new TableCell();
                spUserHeadDisplayProperties = new Panel { CssClass = "UserSectionHead" };
                spUserHeadDisplayProperties.Controls.Add(this._lblCssLocation);
                Panel spSectionBodyDisplayProperties = new Panel { CssClass = "UserSectionBody" };
                Panel spUserControlGroupDisplayProperties = new Panel { CssClass = "UserControlGroup" };
                spUserControlGroupDisplayProperties.Controls.Add(this._txtCssLocation);
                spSectionBodyDisplayProperties.Controls.Add(spUserControlGroupDisplayProperties);
                tcRowHeaderDisplayProperties1.Controls.Add(spUserHeadDisplayProperties);
                tcRowHeaderDisplayProperties1.Controls.Add(spSectionBodyDisplayProperties);
                trHeaderDisplayProperties.Cells.Add(tcRowHeaderDisplayProperties1);
                tblDisplayProperties.Rows.Add(trHeaderDisplayProperties);

                // The color choice shares the Display Properties controls row: a divider, its
                // heading and the radio list, all in one cell.
                Panel spHr = new Panel { CssClass = "UserDottedLine" };
                TableCell tc = new TableCell();
                tc.Controls.Add(spHr);
                tc.Controls.Add(_lblColorCodeHead);
                tc.Controls.Add(_rblColorCode);
                TableRow tr = new TableRow();
                tr.Cells.Add(tc);
                tblDisplayProperties.Rows.Add(tr);

                tcDisplayProperties.Controls.Add(tblDisplayProperties);
                

                trDisplayPropertiesControls.Cells.Add(tcDisplayProperties);
              

                tblToolPartContainer.Rows.Add(trDisplayPropertiesControls);

              

                //Query               
                TableRow trQueryLength = new TableRow();
                TableRow trQuery = new TableRow();
                TableCell tcRowQueryLength = new TableCell();                
                TableCell tcQueryLength = new TableCell();
                // The controls row here is trQueryLength, with the ID trQueryLengthControls, and
                // the title row is trQuery. The title row is added to the container first.
                trQueryLength.ID = "trQueryLengthControls";
                HyperLink hypQuery = new HyperLink() { ID = "hypQuery", NavigateUrl = "javascript:ShowHideGroupToolPart()" };
                hypQuery.Attributes["onclick"] = "javascript:ShowHideGroupToolPart(" + trQueryLength.ID + ", " + imgQuery.ID + " ,'" + hdnQueryState.ClientID + "')";

                hypQuery.Controls.Add((Control)imgQuery);
                hypQuery.Controls.Add((Control)lblQuery);
                HtmlGenericControl sectionTitleQuery = new HtmlGenericControl("div");
                sectionTitleQuery.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitleQuery.Controls.Add(hypQuery);               

                
                tcRowQueryLength.Controls.Add(sectionTitleQuery);               
                trQuery.Cells.Add(tcRowQueryLength);
                tblToolPartContainer.Rows.Add(trQuery);

               
                // The range label and the query length box, one per row.
                Table tblTrendsPagination = new Table() {  Width = Unit.Percentage(100) };
           
                TableRow trHeaderTrendsPagination3 = new TableRow();
                TableCell tcRowHeader3TrendsPagination = new TableCell();
                Panel spUserHeadTrendsPagination3 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadTrendsPagination3.Controls.Add(this._lblQueryLength);
                tcRowHeader3TrendsPagination.Controls.Add(spUserHeadTrendsPagination3);

                trHeaderTrendsPagination3.Cells.Add(tcRowHeader3TrendsPagination);
                tblTrendsPagination.Rows.Add(trHeaderTrendsPagination3);

                TableRow trHeaderTrendsPagination4 = new TableRow();
                TableCell tcRowHeader4TrendsPagination = new TableCell();
                Panel spUserHeadTrendsPagination4 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadTrendsPagination4.Controls.Add(this._txtQueryLength);
                tcRowHeader4TrendsPagination.Controls.Add(spUserHeadTrendsPagination4);
                trHeaderTrendsPagination4.Cells.Add(tcRowHeader4TrendsPagination);
                tblTrendsPagination.Rows.Add(trHeaderTrendsPagination4);
              
                tcQueryLength.Controls.Add(tblTrendsPagination);
                trQueryLength.Cells.Add(tcQueryLength);
               


                tblToolPartContainer.Rows.Add(trQueryLength);

                //Warning Messages
                TableRow trWarningMessage = new TableRow();
               
                TableRow trWarningMessageControls = new TableRow();
                trWarningMessageControls.ID = "trWarningMessagesControls";
                TableCell tcRowWarningMessage = new TableCell();
                
                TableCell tcWarningMessage = new TableCell();
              
                HyperLink hypWarningMessages = new HyperLink() { ID = "hypWarningMessages", NavigateUrl = "javascript:ShowHideGroupToolPart()" };
                // This link calls ShowHideGroupEditorToolPart and also passes the people editor's
                // ClientID. The editor is rendered after the container table rather than inside
                // this section's rows, so its ID is supplied separately.
                hypWarningMessages.Attributes["onclick"] = "javascript:ShowHideGroupEditorToolPart(" + trWarningMessageControls.ID + ", " + imgWarningMessages.ID + " ,'" + hdnWarningMessagesState.ClientID + "' , '" + this._pplWarningMessageUserProfile.ClientID + "')";


                hypWarningMessages.Controls.Add((Control)imgWarningMessages);
                hypWarningMessages.Controls.Add((Control)lblWarningMessages);
                HtmlGenericControl sectionTitleWarningMessages = new HtmlGenericControl("div");
                sectionTitleWarningMessages.Attributes.Add("class", "UserSectionTitle cc-oc-toolPart-sectionHead");
                sectionTitleWarningMessages.Controls.Add(hypWarningMessages);
               

                tcRowWarningMessage.Controls.Add(sectionTitleWarningMessages);
               
                trWarningMessage.Cells.Add(tcRowWarningMessage);
             
                tblToolPartContainer.Rows.Add(trWarningMessage);

                // Friendly Error Message
                Table tblEnableFriendlyErrorMessage = new Table() { Width = Unit.Percentage(100) };
             
                // Rows in order: the friendly error checkbox, the warning message label, the list
                // users label, the list users text box, the profile users label, then an empty
                // row.
                TableRow trHeaderEnableFriendlyErrorMessage1 = new TableRow();
                TableCell tcRowHeaderEnableFriendlyErrorMessage1 = new TableCell();
                Panel spUserHeadEnableFriendlyErrorMessage1 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadEnableFriendlyErrorMessage1.Controls.Add(this._chkEnableFriendleErrorMessage);
               
                tcRowHeaderEnableFriendlyErrorMessage1.Controls.Add(spUserHeadEnableFriendlyErrorMessage1);
               
                trHeaderEnableFriendlyErrorMessage1.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage1);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage1);

                TableRow trHeaderEnableFriendlyErrorMessage2 = new TableRow();
               
                TableCell tcRowHeaderEnableFriendlyErrorMessage2 = new TableCell();
                Panel spUserHeadEnableFriendlyErrorMessage2 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadEnableFriendlyErrorMessage2.Controls.Add(this._lblWarningMessage);

                tcRowHeaderEnableFriendlyErrorMessage2.Controls.Add(spUserHeadEnableFriendlyErrorMessage2);
                trHeaderEnableFriendlyErrorMessage2.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage2);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage2);

                TableRow trHeaderEnableFriendlyErrorMessage3 = new TableRow();
                TableCell tcRowHeaderEnableFriendlyErrorMessage3 = new TableCell();
                
                Panel spUserHeadEnableFriendlyErrorMessage3 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadEnableFriendlyErrorMessage3.Controls.Add(this._lblListDataSourceUsers);
                tcRowHeaderEnableFriendlyErrorMessage3.Controls.Add(spUserHeadEnableFriendlyErrorMessage3);
            
                trHeaderEnableFriendlyErrorMessage3.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage3);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage3);

                TableRow trHeaderEnableFriendlyErrorMessage4 = new TableRow();
               
                TableCell tcRowHeaderEnableFriendlyErrorMessage4 = new TableCell();
                tcRowHeaderEnableFriendlyErrorMessage4.Controls.Add(this._txtListDataSourceUsers);
                trHeaderEnableFriendlyErrorMessage4.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage4);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage4);

                TableRow trHeaderEnableFriendlyErrorMessage5 = new TableRow();
                TableCell tcRowHeaderEnableFriendlyErrorMessage5 = new TableCell();
                Panel spUserHeadEnableFriendlyErrorMessage5 = new Panel { CssClass = "UserSectionHead" };
                spUserHeadEnableFriendlyErrorMessage5.Controls.Add(this._lblUserProfileUsers);
                tcRowHeaderEnableFriendlyErrorMessage5.Controls.Add(spUserHeadEnableFriendlyErrorMessage5);
               
                trHeaderEnableFriendlyErrorMessage5.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage5);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage5);

               
                TableRow trHeaderEnableFriendlyErrorMessage6 = new TableRow();
                TableCell tcRowHeaderEnableFriendlyErrorMessage6 = new TableCell();
             
                trHeaderEnableFriendlyErrorMessage6.Cells.Add(tcRowHeaderEnableFriendlyErrorMessage6);
                tblEnableFriendlyErrorMessage.Rows.Add(trHeaderEnableFriendlyErrorMessage6);

                tcWarningMessage.Controls.Add(tblEnableFriendlyErrorMessage);
                trWarningMessageControls.Cells.Add(tcWarningMessage);
  
                tblToolPartContainer.Rows.Add(trWarningMessageControls);

                // The table is rendered first and the people editor straight after it, so in the
                // page the editor follows every section, including the Warning Messages rows.
                tblToolPartContainer.RenderControl(output);
                _pplWarningMessageUserProfile.RenderControl(output);

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Copies every field of the saved ChartSettings into the inputs. It also registers two
        /// startup calls so the client handlers run once on load with the restored checkbox states.
        /// It relies on OnPreRender having checked that the part and its settings are not null.
        /// Number boxes get the ToString form, so a zero page size or limit shows as 0.
        /// </summary>
        private void BindControls()
        {
            CysaVik accountabilityChart = (CysaVik)base.ParentToolPane.SelectedWebPart;
            Settings chartSettings = accountabilityChart.ChartSettings;
            this._chkEnableSearchResult.Checked = chartSettings.EnableSearchResult;
            this._txtSearchResultPageSize.Text = chartSettings.SearchResultPageSize.ToString();
            this._chkShowToolBar.Checked = chartSettings.ShowToolBar;

            // The call is registered under the key ScriptsShowToolbar with script tags added. The
            // registered call to chkShowtoolChanged is the same for both values of ShowToolBar.
            if (!chartSettings.ShowToolBar) { Page.ClientScript.RegisterStartupScript(GetType(), "ScriptsShowToolbar", "chkShowtoolChanged( '" + this._chkShowToolBar.ID + "', '" + this._chkSaveAsImage.ID + "','" + this._chkEnablePrintOption.ID + "');", true); }
            else {Page.ClientScript.RegisterStartupScript(GetType(), "ScriptsShowToolbar", "chkShowtoolChanged( '" + this._chkShowToolBar.ID + "', '" + this._chkSaveAsImage.ID + "','" + this._chkEnablePrintOption.ID + "');", true); }

            this._chkSaveAsImage.Checked = chartSettings.SaveAsImage;
            this._chkEnablePrintOption.Checked = chartSettings.EnablePrintOption;
            this._txtApplicationLinkBase.Text = chartSettings.ApplicationLinkBase;
            this._txtApplicationLinkProperty.Text = chartSettings.ApplicationLinkParameter;
            this._chkAspectRatio.Checked = chartSettings.RetainImageAspectRatio;
            this._txtCssLocation.Text = chartSettings.CssLocation;
            // Setting SelectedValue to text that matches no item throws
            // ArgumentOutOfRangeException, which OnPreRender's catch passes to HandleException.
            // Only the None, Name and PeopleCard values match.
            this._rblColorCode.SelectedValue = ((int)chartSettings.StylableComponent).ToString();
            this._txtQueryLength.Text = chartSettings.QueryLengthLimit.ToString();

            this._chkEnableFriendleErrorMessage.Checked = chartSettings.EnableFriendlyErrorMessage;
            // Same pattern for the friendly error handler. It passes the editor's ClientID and the
            // text box's ID, just as the onclick in CreateChildControls does.
            if (!chartSettings.EnableFriendlyErrorMessage) { Page.ClientScript.RegisterStartupScript(GetType(), "ScriptsFriendleErrorMessage", "chkEnableFriendleErrorMessageChanged( '" + this._chkEnableFriendleErrorMessage.ID + "', '" + this._pplWarningMessageUserProfile.ClientID + "','" + this._txtListDataSourceUsers.ID + "');", true);  }
            else {  Page.ClientScript.RegisterStartupScript(GetType(), "ScriptsFriendleErrorMessage", "chkEnableFriendleErrorMessageChanged( '" + this._chkEnableFriendleErrorMessage.ID + "', '" + this._pplWarningMessageUserProfile.ClientID + "','" + this._txtListDataSourceUsers.ID + "');", true);  }
           
            this._txtListDataSourceUsers.Text = chartSettings.WarningMessageListUsers;
            // Restores the picker from the same comma-separated string that ApplyChanges saved.
            this._pplWarningMessageUserProfile.CommaSeparatedAccounts = chartSettings.WarningMessageProfileUsers;
        }

        /// <summary>
        /// Called from OnPreRender when the selected part has no ChartSettings. The controls keep
        /// what CreateChildControls gave them, such as the first color option selected and each
        /// state field at 1.
        /// </summary>
        private void SetControlStateFirstLoad()
        {

        }

        /// <summary>
        /// Common error path for every method here. It registers the trace provider, writes the
        /// exception with this type as the source, unregisters, then throws a new
        /// WebPartPageUserException carrying only the message. It never returns normally, and the
        /// original exception is not attached as an inner exception.
        /// </summary>
        private static void HandleException(Exception ex)
        {
            // Register and unregister bracket the single write, so each call sets up and tears
            // down tracing on its own.
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, typeof(OrChartToolPart));
            TraceProvider.UnregisterTraceProvider();
            throw new WebPartPageUserException(ex.Message);
        }
    }
}
