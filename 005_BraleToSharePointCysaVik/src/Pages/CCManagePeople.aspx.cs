/*
 * Runs an administrator-only page that keeps a SharePoint list of people to hide, either as picked
 * accounts or as filter expressions over user fields. Each load checks that the caller is an
 * administrator, ensures the list exists on the root web, builds ten dynamic filter blocks, sets
 * the expression context and binds the grid. The add handler resolves accounts from the people
 * picker or the text box, or builds a prefix-notation filter string from the visible filter
 * blocks, test-parses it and stores it through PeopleManager. The remove handler deletes the
 * checked grid rows by data key, and row binding turns each stored entry into readable text. The
 * data source list's index (0 or 1) goes to PeopleManager as is and is also parsed as a
 * UserDataSource value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Expressions;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    public class CCManagePeople : System.Web.UI.Page
    {
        private const int GRID_COLUMN_INDEX_CRITERIA = 1;
        protected Microsoft.SharePoint.WebControls.SPGridView gvManagePeople;
        protected Microsoft.SharePoint.WebControls.PeopleEditor ppManagePeople;
        protected System.Web.UI.WebControls.Button btnRemoveTop;
        protected System.Web.UI.WebControls.Button btnRemoveBottom;
        protected System.Web.UI.WebControls.RadioButtonList rblDataSource;
        protected System.Web.UI.WebControls.TextBox txtManagePeople;
        protected System.Web.UI.WebControls.Label lblEmptyUsers;
        protected System.Web.UI.WebControls.Label lblEmptyFilterCondition;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.WebControls.Literal litEnterPeopleDescription;
        protected System.Web.UI.WebControls.RadioButton rbSelectUsers;
        protected System.Web.UI.WebControls.RadioButton rbFilter;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFilterControls;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnVisbleFilterCount;
        /// <summary>
        /// Set only by the add click on the select-users path, so that OnPreRender leaves the
        /// people picker's validator and error message in place for that request.
        /// </summary>
        private bool _isAddEvent;
        private bool _isMossInstalledAssigned;
        private bool _isMossInstalled;
        /// <summary>
        /// Field list and ignore list are fetched once per page instance by the first
        /// LoadProperties call, so all ten property dropdowns share one lookup.
        /// </summary>
        private FieldCollection _fields;
        private FieldCollection _ignoreFields;
        /// <summary>
        /// Built by SetContext during Page_Load and read later by the add handler's test parse and
        /// by row binding, so SetContext must run before either of them.
        /// </summary>
        private Context _expressionContext;

        #region Public Members

        public bool IsMossInstalled
        {
            // Reads Utilities.IsMossInstalled once per page instance and then returns the cached
            // flag; DefaultDataSource fills the same cache.
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                return _isMossInstalled;
            }
            set { _isMossInstalled = value; }
        }

        private UserDataSource DefaultDataSource
        {
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                // User profiles when the flag is true, otherwise the SharePoint list.
                return _isMossInstalled ? UserDataSource.UserProfile : UserDataSource.SharePointList;
            }
        }

        private UserDataSource SelectedDataSource
        {
            get
            {
                if (rblDataSource.SelectedItem == null)
                {
                    return DefaultDataSource;
                }
                // The selected index is parsed as a numeric enum value, so index 1 becomes the
                // UserDataSource member whose value is 1; the list's item order must match the
                // enum's values. A parse failure falls back to the default source.
                UserDataSource selectedDataSource;
                try
                {
                    selectedDataSource = (UserDataSource)Enum.Parse(typeof(UserDataSource), rblDataSource.SelectedIndex.ToString());
                }
                catch
                {
                    selectedDataSource = DefaultDataSource;
                }
                return selectedDataSource;
            }
        }

        #endregion
        #region Event Handlers

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            // Non-administrators get an UnauthorizedAccessException, which is thrown outside the
            // try so it is not swallowed by HandleException.
            if (UserPermissionVerifier.IsAdministrator)
            {
                try
                {
                    // If the install check throws, the page still falls back to the list source
                    // (item 0 disabled, item 1 selected) and shows the generic error before
                    // carrying on.
                    try
                    {
                        if (!Utilities.IsMossInstalled)
                        {
                            rblDataSource.Items[0].Enabled = false;
                            rblDataSource.SelectedIndex = 1;
                            litEnterPeopleDescription.Text = Utilities.GetLocalizedString("ManagePeoplePage_EnterPeopleList_Description");
                        }
                    }
                    catch (Exception ex)
                    {
                        rblDataSource.Items[0].Enabled = false;
                        rblDataSource.SelectedIndex = 1;
                        HandleException(ex);
                        lblExceptionHandlingText.Visible = true;
                        lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
                    }
                    // The list must exist before the grid is bound, and SetContext must come
                    // before BindGridToList because row binding parses stored conditions with the
                    // context.
                    Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);
                    LoadFilters();
                    ShowHideControls();
                    SetContext();
                    BindGridToList();
                    lblEmptyFilterCondition.Visible = false;
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
            else
            {
                throw new UnauthorizedAccessException(Utilities.GetLocalizedString("CreateView_UnauthorizedAction"));
            }
        }

        protected void btnManagePeople_Click(object sender, EventArgs e)
        {
            try
            {
                ShowHideControls();
                // Picker path (index 0): invalid or empty picker input re-runs validation and
                // stops. Text path (index 1): blank text sets the empty-users message and stops.
                // Otherwise the resolved accounts are added and the picker is cleared.
                if (rbSelectUsers.Checked)
                {
                    ppManagePeople.ValidatorEnabled = true;
                    _isAddEvent = true;
                    if (rblDataSource.SelectedIndex == 0)
                    {
                        if (!ppManagePeople.IsValid || ppManagePeople.Accounts.Count == 0)
                        {
                            ppManagePeople.Validate();
                            return;
                        }
                    }
                    if (rblDataSource.SelectedIndex == 1 && string.IsNullOrEmpty(txtManagePeople.Text.ToLowerInvariant().Trim()))
                    {
                        lblEmptyUsers.Text = Utilities.GetLocalizedString("ManagePeoplePage_EmptyManagePeopleCollection");
                        return;
                    }
                    List<string> accountInfoList = null;
                    accountInfoList = rblDataSource.SelectedIndex == 0 ? PeopleManager.GetUsers(ppManagePeople) : PeopleManager.GetUsers(txtManagePeople.Text.ToLowerInvariant().Trim());
                    PeopleManager.AddListItems(accountInfoList, rblDataSource.SelectedIndex);
                    ppManagePeople.ResolvedEntities.Clear();
                    ppManagePeople.Entities.Clear();
                }
                else
                {
                    // Filter path: GetFilterCondition throws InvalidOperationException when an
                    // operator doesn't suit a field's data type, and the test parse may throw
                    // InvalidCastException, whose message is shown as is. Any other exception goes
                    // to the outer catch.
                    ppManagePeople.ValidatorEnabled = false;
                    string filterCondition = null;
                    bool invalidOperation = false;
                    bool invalidCast = false;
                    string castExceptionMessage = string.Empty;
                    try
                    {
                        filterCondition = GetFilterCondition();
                        if (!string.IsNullOrEmpty(filterCondition))
                        {
                            Parser testParser = new Parser(_expressionContext);
                            testParser.Parse(filterCondition);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        invalidOperation = true;
                    }
                    catch (InvalidCastException ice)
                    {
                        invalidCast = true;
                        castExceptionMessage = ice.Message;
                    }
                    // An empty condition (no block has a property selected), a type mismatch or a
                    // cast failure each show a message in the filter label and add nothing.
                    if (string.IsNullOrEmpty(filterCondition) || invalidOperation || invalidCast)
                    {
                        lblEmptyFilterCondition.Visible = true;
                        if (invalidOperation)
                        {
                            lblEmptyFilterCondition.Text = Utilities.GetLocalizedString("ManagePeoplePage_InvalidFilterType");
                        }
                        else if (invalidCast)
                        {
                            lblEmptyFilterCondition.Text = castExceptionMessage;
                        }
                        else
                        {
                            lblEmptyFilterCondition.Text = Utilities.GetLocalizedString("ManagePeoplePage_EmptyFilterCondition");
                        }
                        return;
                    }
                    lblEmptyFilterCondition.Visible = false;
                    lblEmptyFilterCondition.Text = null;
                    PeopleManager.AddListItems(filterCondition, rblDataSource.SelectedIndex);
                }
                // Page_Load has already added the filter blocks, so they are cleared before
                // LoadFilters runs again; without the clear the same control IDs would be added
                // twice. The rebuilt blocks carry no posted values, which resets the form.
                BindGridToList();
                lblFilterControls.Controls.Clear();
                LoadFilters();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected void btnUnhidePeople_Click(object sender, EventArgs e)
        {
            try
            {
                ShowHideControls();
                List<int> idCollection = new List<int>();
                foreach (GridViewRow gridViewRow in gvManagePeople.Rows)
                {
                    // The checkbox state is read from the raw posted form, where a checked box
                    // posts "on". Only data rows with a non-null data key count, and each key is
                    // converted to an int item ID.
                    CheckBox chkColumn = (CheckBox)(gridViewRow.FindControl("chkColumn"));
                    if ((chkColumn != null) && !string.IsNullOrEmpty(Page.Request.Form[chkColumn.UniqueID]) && Page.Request.Form[chkColumn.UniqueID].Equals("on", StringComparison.OrdinalIgnoreCase) && gridViewRow.RowType == DataControlRowType.DataRow && gvManagePeople.DataKeys[gridViewRow.RowIndex] != null && gvManagePeople.DataKeys[gridViewRow.RowIndex].Value != null)
                    {
                        string element = gvManagePeople.DataKeys[gridViewRow.RowIndex].Value.ToString();
                        int itemId = Utilities.ConvertStringToInt(element);
                        idCollection.Add(itemId);
                    }
                }
                if (idCollection.Count > 0)
                {
                    PeopleManager.DeleteListItems(idCollection, rblDataSource.SelectedIndex);
                }
                else
                {
                    // With nothing checked, a startup script shows an alert and nothing is
                    // deleted; the grid is rebound in either case.
                    ClientScript.RegisterStartupScript(GetType(), "SelectError", "alert('" + Utilities.GetLocalizedString("ManagePeoplePage_SelectError") + "');", true);
                }
                BindGridToList();
                ShowHideControls();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // The Source query value is followed only when GetLocalRedirectUri accepts it;
                // otherwise the click does nothing and the page stays.
                string sourceUrl = HttpContext.Current.Request.QueryString["Source"];
                if (!string.IsNullOrEmpty(sourceUrl))
                {
                    Uri targetUri = GetLocalRedirectUri(sourceUrl);
                    if (targetUri != null)
                    {
                        Response.Redirect(targetUri.AbsoluteUri);
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
                // Unless this request is an add, the picker's validator is switched off and its
                // error cleared, so switching source or removing rows shows no picker errors.
                if (!_isAddEvent)
                {
                    ppManagePeople.ValidatorEnabled = false;
                    ppManagePeople.ErrorMessage = null;
                }
                // Remove buttons appear only when the grid has rows, judged after all event
                // handlers have rebound it.
                if (gvManagePeople.Rows.Count == 0)
                {
                    btnRemoveTop.Visible = false;
                    btnRemoveBottom.Visible = false;
                }
                else
                {
                    btnRemoveTop.Visible = true;
                    btnRemoveBottom.Visible = true;
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                base.Render(writer);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected void rblDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ShowHideControls();
                // "2" matches the two filter blocks LoadFilters leaves visible (indexes 0 and 1),
                // so GetFilterCondition reads only those until the count grows.
                hdnVisbleFilterCount.Value = "2";
                lblFilterControls.Controls.Clear();
                LoadFilters();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        protected void gvManagePeople_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // HideOption "0" marks a single-account entry, shown as an account-name equality
                // with the encoded display name. Any other value holds a stored condition that is
                // parsed with the expression context and shown through the parsed tree's ToString.
                // Column 1 holds the criteria text.
                string hideOptionValue = ((DataRowView)e.Row.DataItem).Row["HideOption"].ToString();
                if (hideOptionValue.Equals("0"))
                {
                    // A DBNull column value gives an empty string from ToString, so it falls
                    // through to the could-not-parse message.
                    string sourceText = ((DataRowView)e.Row.DataItem).Row["AccountDisplayName"] == null ? null : ((DataRowView)e.Row.DataItem).Row["AccountDisplayName"].ToString();
                    if (!string.IsNullOrEmpty(sourceText))
                    {
                        e.Row.Cells[1].Text = "(" + Constants.PropertyNameAccountNameTitle + " " + Utilities.GetLocalizedString("Expression_Text_IsEqualTo") + " \"" + HttpUtility.HtmlEncode(sourceText) + "\")";
                    }
                    else
                    {
                        e.Row.Cells[1].Text = Utilities.GetLocalizedString("Expression_Msg_CouldNotParseSimpleFilter");
                    }
                }
                else
                {
                    string polishCondition = ((DataRowView)e.Row.DataItem).Row["PolishCondition"] == null ? null : ((DataRowView)e.Row.DataItem).Row["PolishCondition"].ToString();
                    if (!string.IsNullOrEmpty(polishCondition))
                    {
                        Parser parser = new Parser(_expressionContext);
                        ExpressionBase nodes = parser.Parse(polishCondition);
                        e.Row.Cells[1].Text = HttpUtility.HtmlEncode(nodes.ToString());
                    }
                    else
                    {
                        e.Row.Cells[1].Text = Utilities.GetLocalizedString("Expression_Msg_CouldNotParseComplexFilter");
                    }
                }
            }
        }

        #endregion
        #region Utitlity

        private void BindGridToList()
        {
            DataTable data = PeopleManager.GetManagePeopleUserProfile(SelectedDataSource);
            // A null result becomes an empty table, so DataBind clears the grid instead of
            // failing.
            if (data == null)
            {
                data = new DataTable();
            }
            gvManagePeople.DataSource = data.DefaultView;
            gvManagePeople.DataBind();
        }

        private void ShowHideControls()
        {
            // Index 0 shows the people picker and clears its accounts; any other index shows the
            // text box and switches the picker validator off.
            if (rblDataSource.SelectedIndex == 0)
            {
                ppManagePeople.Visible = true;
                ppManagePeople.Accounts.Clear();
                txtManagePeople.Visible = false;
                lblEmptyUsers.Visible = false;
                litEnterPeopleDescription.Text = Utilities.GetLocalizedString("ManagePeoplePage_EnterPeople_Description");
            }
            else
            {
                ppManagePeople.Visible = false;
                ppManagePeople.ValidatorEnabled = false;
                txtManagePeople.Visible = true;
                lblEmptyUsers.Visible = true;
                litEnterPeopleDescription.Text = Utilities.GetLocalizedString("ManagePeoplePage_EnterPeopleList_Description");
            }
        }

        /// <summary>
        /// Builds ten filter blocks with control IDs suffixed by their index (ddlProperties0,
        /// ddlCondition0, txtValue0, rblCondition1, and so on), which GetFilterCondition looks up
        /// by the same names. Block 0 has the "hide users when column" title and no And/Or choice;
        /// later blocks use the "when column" title and get one. Blocks 2 to 9 start hidden with
        /// display:none, and the link at the end calls the client script showOneMoreBlock with the
        /// container's client ID.
        /// </summary>
        private void LoadFilters()
        {
            string sectionLabelText = Utilities.GetLocalizedString("ManagePeoplePage_HideUsersWhenColumn");
            const int filterBlockCount = 10;
            for (int filterIndex = 0; filterIndex < filterBlockCount; filterIndex++)
            {
                if (filterIndex == 1)
                {
                    sectionLabelText = Utilities.GetLocalizedString("ManagePeoplePage_WhenColumn");
                }
                Label sectionTitle = new Label();
                LoadSectionTitle(sectionLabelText, sectionTitle);
                DropDownList ddlProperties = new DropDownList();
                LoadProperties(ddlProperties);
                ddlProperties.ID = "ddlProperties" + filterIndex;
                DropDownList ddlCondition = new DropDownList();
                LoadConditions(ddlCondition);
                ddlCondition.ID = "ddlCondition" + filterIndex;
                RadioButtonList rblCondition = null;
                if (filterIndex > 0)
                {
                    rblCondition = new RadioButtonList();
                    LoadAndOr(rblCondition);
                    rblCondition.ID = "rblCondition" + filterIndex;
                }
                TextBox txtValue = new TextBox();
                LoadValueTextBox(txtValue);
                txtValue.ID = "txtValue" + filterIndex;
                string divId = "div" + filterIndex;
                HtmlGenericControl div = new HtmlGenericControl("div");
                div.ID = divId;
                if (filterIndex > 0)
                {
                    div.Controls.Add(rblCondition);
                    div.Controls.Add(GetLineBreak());
                }
                div.Controls.Add(sectionTitle);
                div.Controls.Add(GetLineBreak());
                div.Controls.Add(ddlProperties);
                div.Controls.Add(GetLineBreak());
                div.Controls.Add(ddlCondition);
                div.Controls.Add(GetLineBreak());
                div.Controls.Add(txtValue);
                div.Controls.Add(GetLineBreak());
                if (filterIndex > 1)
                {
                    div.Attributes.Add("style", "display:none");
                }
                lblFilterControls.Controls.Add(div);
            }
            HtmlGenericControl showMore = new HtmlGenericControl("div");
            showMore.Attributes.Add("style", "text-align:right; margin:5px; width:100%;");
            showMore.InnerHtml = "<a id='lnkShowMoreColumns' href='javascript:showOneMoreBlock(\"" + lblFilterControls.ClientID + "\")'>Show More Columns...</a>";
            lblFilterControls.Controls.Add(showMore);
        }

        private static void LoadSectionTitle(string sectionTitle, Label liTitle)
        {
            liTitle.Text = "<br />" + sectionTitle;
            liTitle.Attributes.Add("style", "margin:5px;");
        }

        private static void LoadValueTextBox(TextBox txtValue)
        {
            txtValue.Attributes.Add("style", "margin:5px;");
            txtValue.Attributes.Add("size", "35");
            txtValue.CssClass = "ms-input";
            txtValue.Attributes.Add("onchange", "javascript:turnOnFilter(this)");
        }

        private static Literal GetLineBreak()
        {
            return new Literal { Text = "<br />" };
        }

        /// <summary>
        /// Values "&amp;and;" and "&amp;or;" are the tokens GetFilterCondition puts in front of a
        /// term; Or (index 1) is selected by default.
        /// </summary>
        private void LoadAndOr(RadioButtonList rblCondition)
        {
            rblCondition.RepeatDirection = RepeatDirection.Horizontal;
            rblCondition.RepeatLayout = RepeatLayout.Flow;
            rblCondition.CssClass = "ms-authoringcontrols";
            rblCondition.Attributes.Add("style", "margin:5px;");
            rblCondition.Attributes.Add("onchange", "javascript:turnOnFilter(this)");
            ListItem conditionAnd = new ListItem(Utilities.GetLocalizedString("Expression_Operator_And"), "&and;");
            rblCondition.Items.Add(conditionAnd);
            ListItem conditionOr = new ListItem(Utilities.GetLocalizedString("Expression_Operator_Or"), "&or;");
            rblCondition.Items.Add(conditionOr);
            rblCondition.SelectedIndex = 1;
        }

        private void LoadProperties(DropDownList ddlProperties)
        {
            ddlProperties.Width = Unit.Pixel(350);
            ddlProperties.Attributes.Add("style", "margin:5px;");
            ddlProperties.Attributes.Add("onchange", "javascript:turnOnFilter(this)");
            // The source chosen at the first call decides which fields are cached; the SharePoint
            // list source also passes the top-level user info list URL.
            if (_fields == null)
            {
                if (SelectedDataSource == UserDataSource.SharePointList)
                {
                    _fields = FieldCollection.GetAllIndexedFields(SelectedDataSource, true, Utilities.TopLevelUserInfoListUrl);
                }
                else
                {
                    _fields = FieldCollection.GetAllIndexedFields(SelectedDataSource, true);
                }
            }
            if (_ignoreFields == null)
            {
                if (SelectedDataSource == UserDataSource.SharePointList)
                {
                    _ignoreFields = ChartView.GetIgnoreFields(SelectedDataSource, Utilities.TopLevelUserInfoListUrl);
                }
                else
                {
                    _ignoreFields = ChartView.GetIgnoreFields(SelectedDataSource);
                }
            }
            if (_fields != null)
            {
                foreach (Field fld in _fields)
                {
                    // Ignored fields, multivalued fields and PublicUrl are left out. Each option's
                    // value is a variable token built from the mapped data type and the lowercased
                    // field name, which GetFilterCondition later reads the data type back from.
                    if (_ignoreFields.Contains(fld.Name) || fld.IsMultivalued || fld.Name.Equals("PublicUrl", StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    DataType dataType = DataTypeMapper.Map(fld.DataType, SelectedDataSource);
                    string variableToken = ExpressionBuilder.BuildVariableToken(dataType, fld.Name.ToLowerInvariant());
                    ddlProperties.Items.Add(new ListItem(fld.DisplayName, variableToken));
                }
            }
            // "None" is inserted at index 0 with value "-1", which GetFilterCondition treats as an
            // unused block.
            ListItem noneListItem = new ListItem(Utilities.GetLocalizedString("ManagePeoplePage_None"), "-1");
            ddlProperties.Items.Insert(0, noneListItem);
        }

        /// <summary>
        /// Eight comparison operators, each with an &amp;xx; token value that goes straight into
        /// the filter string; the first, equals, is selected by default.
        /// </summary>
        private void LoadConditions(DropDownList ddlCondition)
        {
            ddlCondition.Attributes.Add("style", "margin:5px;");
            ddlCondition.Attributes.Add("onchange", "javascript:turnOnFilter(this)");
            ListItem conditionEquals = new ListItem(Utilities.GetLocalizedString("Expression_Operator_IsEuqalTo"), "&eq;");
            ddlCondition.Items.Add(conditionEquals);
            ListItem conditionNotEquals = new ListItem(Utilities.GetLocalizedString("Expression_Operator_IsNotEqulTo"), "&ne;");
            ddlCondition.Items.Add(conditionNotEquals);
            ListItem conditionGreaterThan = new ListItem(Utilities.GetLocalizedString("Expression_Operator_GreaterThan"), "&gt;");
            ddlCondition.Items.Add(conditionGreaterThan);
            ListItem conditionGreaterThanOrEqualTo = new ListItem(Utilities.GetLocalizedString("Expression_Operator_GreaterThanOrEqual"), "&ge;");
            ddlCondition.Items.Add(conditionGreaterThanOrEqualTo);
            ListItem conditionLessThan = new ListItem(Utilities.GetLocalizedString("Expression_Operator_LessThan"), "&lt;");
            ddlCondition.Items.Add(conditionLessThan);
            ListItem conditionLessThanOrEqualTo = new ListItem(Utilities.GetLocalizedString("Expression_Operator_LessThanOrEqual"), "&le;");
            ddlCondition.Items.Add(conditionLessThanOrEqualTo);
            ListItem conditionBeginsWith = new ListItem(Utilities.GetLocalizedString("Expression_Operator_BeginsWith"), "&bw;");
            ddlCondition.Items.Add(conditionBeginsWith);
            ListItem conditionContains = new ListItem(Utilities.GetLocalizedString("Expression_Operator_Contains"), "&cn;");
            ddlCondition.Items.Add(conditionContains);
        }

        /// <summary>
        /// Shows the generic error label and writes the exception to the trace provider,
        /// registering it just for this write.
        /// </summary>
        private void HandleException(Exception ex)
        {
            lblExceptionHandlingText.Visible = true;
            lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, GetType());
            TraceProvider.UnregisterTraceProvider();
        }

        /// <summary>
        /// Uri.TryCreate resolves a relative Source path against the current request URL and keeps
        /// an absolute one as is. The result is returned only for http or https with the same host
        /// as the request (compared ignoring case); anything else gives null.
        /// </summary>
        private Uri GetLocalRedirectUri(string url)
        {
            Uri requestUri = HttpContext.Current.Request.Url;
            Uri targetUri;
            if (!Uri.TryCreate(requestUri, url.Trim(), out targetUri))
            {
                return null;
            }
            bool isWebScheme = targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps;
            if (!isWebScheme || !string.Equals(targetUri.Host, requestUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return targetUri;
        }

        private void SetContext()
        {
            // Boolean is the data type the parsed filter as a whole must have; the source follows
            // the current selection.
            _expressionContext = new Context { DataSource = SelectedDataSource, DataType = DataType.Boolean, UserInfoListUrl = Utilities.TopLevelUserInfoListUrl };
        }

        /// <summary>
        /// Reads blocks 0 up to the visible count from the hidden field and skips a block whose
        /// property is unset or "-1", or whose controls are missing. Each term is written operator
        /// first, then field token, then value token, separated by "&amp;nbsp;". From the second
        /// block on, the block's And/Or token is put in front of everything built so far. Example:
        /// block 0 (equals, F, V) gives "&amp;eq;&amp;nbsp;F&amp;nbsp;V"; block 1 with Or then
        /// gives
        /// "&amp;or;&amp;nbsp;&amp;eq;&amp;nbsp;F&amp;nbsp;V&amp;nbsp;&amp;ne;&amp;nbsp;G&amp;nbsp;W",
        /// and a third term would wrap that whole string again.
        /// </summary>
        private string GetFilterCondition()
        {
            StringBuilder stringBuilder = new StringBuilder();
            int fieldCount = Utilities.ConvertStringToInt(hdnVisbleFilterCount.Value);
            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = null;
                string fieldCondition = null;
                string fieldValue = null;
                string andOrCondition = null;
                DropDownList property = (lblFilterControls.FindControl("ddlProperties" + i)) as DropDownList;
                if (property != null)
                {
                    fieldName = property.SelectedValue;
                }
                if (!string.IsNullOrEmpty(fieldName) && !fieldName.Equals("-1"))
                {
                    DropDownList condition = (lblFilterControls.FindControl("ddlCondition" + i)) as DropDownList;
                    if (condition != null)
                    {
                        fieldCondition = condition.SelectedValue;
                        // The data type comes from the field's variable token; an operator that
                        // doesn't fit it stops the build with InvalidOperationException.
                        DataType dataType = Parser.ExtractDataTypeFromVariable(fieldName);
                        if (!ExpressionBase.IsOperationCompatible(dataType, fieldCondition))
                        {
                            throw new InvalidOperationException(Utilities.GetLocalizedString("ManagePeoplePage_InvalidFilterType"));
                        }
                        TextBox value = (lblFilterControls.FindControl("txtValue" + i)) as TextBox;
                        if (value != null)
                        {
                            fieldValue = value.Text;
                            // Ampersands in the typed value are escaped before the constant token
                            // is built, so a typed & stays apart from the &xx; operator tokens.
                            fieldValue = fieldValue.Replace("&", "&amp;");
                            fieldValue = ExpressionBuilder.BuildConstantToken(dataType, fieldValue);
                            if (i > 0)
                            {
                                RadioButtonList andOror = (lblFilterControls.FindControl("rblCondition" + i)) as RadioButtonList;
                                if (andOror != null)
                                {
                                    andOrCondition = andOror.SelectedValue;
                                }
                                stringBuilder.Insert(0, "&nbsp;").Insert(0, andOrCondition).Append("&nbsp;");
                            }
                            stringBuilder.Append(fieldCondition).Append("&nbsp;").Append(fieldName).Append("&nbsp;").Append(fieldValue);
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
