// TEMPORARY compile shims (helper cvcore) for SharePoint stand-in members that other helpers own
// (lists/profiles: dal; SPContext, SPSecurity, SPUtility, web part pages: host; administration:
// install; WebControls: cvui) and that are not on main yet. Declarations only, no behaviour:
// each section goes as soon as its owner's files land on main.
#pragma warning disable 0067
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Data;

    // ---- dal: lists, fields, items, queries, users ----
    public enum SPFieldType { Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, Threading, Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink, ModStat, Error, ContentTypeId, PageSeparator, ThreadIndex, WorkflowStatus, AllDayEvent, WorkflowEventType }
    public enum SPBasePermissions : ulong { EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 4, DeleteListItems = 8, ManageLists = 2048, FullMask = ulong.MaxValue }

    public partial class SPField
    {
        public string InternalName { get { return null; } }
        public string Title { get { return null; } set { } }
        public SPFieldType Type { get { return SPFieldType.Invalid; } }
        public bool Hidden { get { return false; } set { } }
        public bool CanBeDeleted { get { return false; } }
        public Type FieldValueType { get { return null; } }
    }

    public partial class SPFieldCollection : IEnumerable
    {
        public SPField this[string displayName] { get { return null; } }
        public SPField GetField(string strName) { return null; }
        public bool ContainsField(string fieldName) { return false; }
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class SPFolder
    {
        public string Url { get { return null; } }
    }

    public partial class SPView { }

    public partial class SPList
    {
        public string Title { get { return null; } set { } }
        public bool Hidden { get { return false; } set { } }
        public SPFieldCollection Fields { get { return null; } }
        public SPListItemCollection Items { get { return null; } }
        public int ItemCount { get { return 0; } }
        public SPView DefaultView { get { return null; } }
        public SPFolder RootFolder { get { return null; } }
        public SPListItem GetItemById(int id) { return null; }
        public SPListItemCollection GetItems(SPQuery query) { return null; }
        public virtual void Update() { }
        public void Delete() { }
    }

    public partial class SPListCollection : IEnumerable
    {
        public SPList this[string strListName] { get { return null; } }
        public SPList this[Guid uniqueID] { get { return null; } }
        public Guid Add(string title, string description, SPListTemplate template) { return Guid.Empty; }
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class SPListTemplate
    {
        public string Name { get { return null; } }
        public string InternalName { get { return null; } }
    }

    public partial class SPListTemplateCollection : IEnumerable
    {
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class SPListItem
    {
        public int ID { get { return 0; } }
        public SPWeb Web { get { return null; } }
        public SPFieldCollection Fields { get { return null; } }
        public object this[string fieldName] { get { return null; } set { } }
        public void Update() { }
        public void Delete() { }
    }

    public partial class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string strPagingInfo) { }
    }

    public partial class SPListItemCollection : IEnumerable
    {
        public SPList List { get { return null; } }
        public int Count { get { return 0; } }
        public SPListItem this[int index] { get { return null; } }
        public SPListItemCollectionPosition ListItemCollectionPosition { get { return null; } }
        public SPListItem Add() { return null; }
        public DataTable GetDataTable() { return null; }
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class SPQuery
    {
        public SPQuery() { }
        public SPQuery(SPView view) { }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public uint RowLimit { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public partial class SPUserToken { }

    public partial class SPUser
    {
        public string LoginName { get { return null; } }
        public string Name { get { return null; } }
        public string Email { get { return null; } }
        public SPUserToken UserToken { get { return null; } }
    }

    public partial class SPUserCollection : IEnumerable
    {
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public struct SPUserInfo
    {
        public string LoginName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
    }

    public partial class SPGroup
    {
        public int ID { get { return 0; } }
        public string Name { get { return null; } }
        public SPUserCollection Users { get { return null; } }
    }

    public partial class SPGroupCollection : IEnumerable
    {
        public SPGroup this[string name] { get { return null; } }
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class SPWeb
    {
        public SPListCollection Lists { get { return null; } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPListTemplateCollection ListTemplates { get { return null; } }
        public SPList GetList(string strUrl) { return null; }
        public SPUser CurrentUser { get { return null; } }
        public SPGroupCollection Groups { get { return null; } }
        public bool UserIsWebAdmin { get { return false; } }
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return false; }
        public bool Exists { get { return true; } }
        public Microsoft.SharePoint.Utilities.SPPropertyBag Properties { get { return null; } }
    }

    public partial class SPSite
    {
        public SPSite(Guid id, SPUserToken userToken) : this(id) { }
        public bool AllowUnsafeUpdates { get; set; }
        public bool CatchAccessDeniedException { get; set; }
        public SPUser SystemAccount { get { return null; } }
        public SPWeb OpenWeb(Guid gWebId)
        {
            foreach (System.Xml.Linq.XElement web in Xml.Descendants("Web"))
            {
                if (new SPWeb(this, web).ID == gWebId) return new SPWeb(this, web);
            }
            throw new System.IO.FileNotFoundException("No web with id " + gWebId + ".");
        }
        public SPFeatureCollection Features { get { return null; } }
    }

    // ---- install: features ----
    public partial class SPFeatureDefinition { }

    public partial class SPFeature { }

    public partial class SPFeatureCollection
    {
        public SPFeature this[Guid featureId] { get { return null; } }
    }

    // ---- host: context and security ----
    public partial class SPContext
    {
        public static SPContext Current { get { return null; } }
        public SPSite Site { get { return null; } }
        public SPWeb Web { get { return null; } }
    }

    public partial class SPSecurity
    {
        public delegate void CodeToRunElevated();
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) { secureCode(); }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;

    // ---- host ----
    public partial class SPUtility
    {
        public static string GetGenericSetupPath(string strRelPath) { return strRelPath; }
        public static Uri AlternateServerUrlFromHttpRequestUrl(Uri uri) { return uri; }
    }

    public partial class SPHttpUtility
    {
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode) { return scriptLiteralToEncode; }
        public static void UrlKeyValueEncode(string keyOrValueToEncode, TextWriter output) { }
    }

    // ---- dal/install: web property bag ----
    public partial class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update() { }
    }
}

namespace Microsoft.SharePoint.Security
{
    using System;
    using System.Security;
    using System.Security.Permissions;

    // ---- host ----
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed partial class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action) { }
        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        public override IPermission CreatePermission() { return null; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    using System;

    // ---- install ----
    public partial class SPFeatureDefinitionCollection
    {
        public SPFeatureDefinition this[Guid featureId] { get { return null; } }
    }

    public partial class SPFarm
    {
        public SPFeatureDefinitionCollection FeatureDefinitions { get { return null; } }
    }
}

namespace Microsoft.Office.Server.UserProfiles
{
    using System.Collections;

    // ---- dal ----
    public partial class UserProfile { }

    public partial class Property
    {
        public string Name { get { return null; } }
        public string DisplayName { get; set; }
        public string ManagedPropertyName { get { return null; } }
        public bool IsSearchable { get { return false; } }
        public bool IsMultivalued { get { return false; } }
        public string Type { get { return null; } }
        public LocalizedNames DisplayNameLocalized { get { return null; } }

        public partial class LocalizedNames
        {
            public string this[int lcid] { get { return null; } }
        }
    }

    public partial class PropertyCollection : IEnumerable
    {
        public Property GetPropertyByName(string name) { return null; }
        public IEnumerator GetEnumerator() { return new ArrayList().GetEnumerator(); }
    }

    public partial class UserProfileManager
    {
        public UserProfileManager(Microsoft.Office.Server.ServerContext context) { }
        public PropertyCollection Properties { get { return null; } }
        public UserProfile GetUserProfile(string accountName) { return null; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    // ---- cvui / webpart: web controls ----
    public partial class SPControl
    {
        public static SPSite GetContextSite(HttpContext context) { return SPContext.Current.Site; }
        public static SPWeb GetContextWeb(HttpContext context) { return SPContext.Current.Web; }
    }

    public partial class PickerEntity
    {
        public string Key { get; set; }
        public string DisplayText { get; set; }
        public string Description { get; set; }
        public bool IsResolved { get; set; }
        public Hashtable EntityData { get { return null; } }
        public ArrayList MultipleMatches { get { return null; } }
    }

    public partial class EntityEditor : WebControl
    {
        public bool AllowEmpty { get; set; }
        public bool AllowTypeIn { get; set; }
        public bool MultiSelect { get; set; }
        public int Rows { get; set; }
        public bool ValidatorEnabled { get; set; }
        public string ErrorMessage { get; set; }
        public ArrayList Entities { get { return null; } }
        public ArrayList ResolvedEntities { get { return null; } }
        public ArrayList Accounts { get { return null; } }
        public string CommaSeparatedAccounts { get; set; }
        public bool IsValid { get { return false; } }
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation) { return needsValidation; }
        public void Validate() { }
    }

    public partial class EntityEditorWithPicker : EntityEditor
    {
        public Type PickerDialogType { get; set; }
        protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText) { return null; }
    }

    public partial class PeopleEditor : EntityEditorWithPicker
    {
        public enum AccountType { User, DL, SecGroup, SPGroup }
        public string SelectionSet { get; set; }
    }

    public partial class PickerDialog : WebControl, INamingContainer
    {
        public PickerDialog(PickerQueryControlBase query, PickerResultControlBase result, EntityEditorWithPicker editor) { }
        public PickerResultControlBase ResultControl { get { return null; } }
        public DataTable Results { get; set; }
    }

    public abstract partial class PickerQueryControlBase : CompositeControl
    {
        public PickerDialog PickerDialog { get; set; }
        protected virtual int IssueQuery(string search, string groupName, int pageIndex, int pageSize) { return 0; }
        public virtual PickerEntity GetEntity(DataRow dr) { return null; }
    }

    public partial class SimpleQueryControl : PickerQueryControlBase
    {
        protected DropDownList mColumnList;
        protected TextBox mQueryTextBox;
    }

    public partial class PickerResultControlBase : WebControl
    {
        public PickerDialog PickerDialog { get; set; }
        public int PageSize { get; set; }
    }

    public partial class TableResultControl : PickerResultControlBase
    {
        public ArrayList ColumnDisplayNames { get { return null; } }
        public ArrayList ColumnNames { get { return null; } }
        public ArrayList ColumnWidths { get { return null; } }
    }

    public partial class SPGridView : GridView
    {
        public bool AllowFiltering { get; set; }
    }

    public partial class SPGridViewRow : GridViewRow
    {
        public SPGridViewRow(int rowIndex, int dataItemIndex, DataControlRowType rowType, DataControlRowState rowState)
            : base(rowIndex, dataItemIndex, rowType, rowState) { }
    }

    public partial class SPGridViewPager : WebControl
    {
        public string GridViewId { get; set; }
    }

    public partial class SPBoundField : BoundField { }

    public partial class SPTreeView : TreeView { }

    public partial class SPDataSource : Control { }

    public partial class ScriptLink : Control
    {
        public string Name { get; set; }
        public string Language { get; set; }
        public bool Localizable { get; set; }
        public bool Defer { get; set; }
        public static void Register(Page page, string name, bool localizable) { }
    }

    public partial class CssLink : Control
    {
        public string DefaultUrl { get; set; }
    }

    public partial class EncodedLiteral : Literal { }

    public enum MenuAlignment { Left, Right, Center, Bottom }

    public partial class MenuItemTemplate : WebControl
    {
        public string Text { get; set; }
    }

    public partial class ToolBarMenuButton : WebControl, INamingContainer
    {
        public bool AlignToParent { get; set; }
        public MenuAlignment MenuAlignment { get; set; }
        public MenuTitle MenuControl { get { return null; } }
        public MenuItemTemplate AddMenuItem(string id, string displayText, string imageUrl, string description, string navigateUrl, string onClickScript) { return null; }
        public void AddMenuItemSeparator() { }

        public partial class MenuTitle : WebControl
        {
            public string Text { get; set; }
            public string TextCssClass { get; set; }
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    // ---- host: web part pages ----
    public abstract partial class WebPartControl : Panel, INamingContainer
    {
        public partial class WebPartDisplayMode { }

        public partial class WebPartManager
        {
            public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode();
            public WebPartDisplayMode DisplayMode { get; set; }
        }
    }

    public partial class WebPart : WebPartControl
    {
        public new WebPartManager WebPartManager { get { return null; } }
        public virtual string Title { get; set; }
        protected void SetPersonalizationDirty() { }
        protected virtual void RenderWebPart(HtmlTextWriter output) { }
        public virtual ToolPart[] GetToolParts() { return null; }
    }

    public abstract partial class ToolPart : Panel, INamingContainer
    {
        public virtual string Title { get; set; }
        public ToolPane ParentToolPane { get; set; }
        public virtual void ApplyChanges() { }
        public virtual void CancelChanges() { }
        public virtual void SyncChanges() { }
        protected virtual void RenderToolPart(HtmlTextWriter output) { }
    }

    public partial class WebPartToolPart : ToolPart { }

    public partial class CustomPropertyToolPart : ToolPart { }

    public partial class ToolPane : Panel, INamingContainer
    {
        public WebPart SelectedWebPart { get; set; }
    }

    public partial class WebPartPageUserException : Exception
    {
        public WebPartPageUserException(string message) : base(message) { }
    }

    public enum Storage { None, Personal, Shared }

    public partial class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { }
    }
}

namespace SyviTra
{
    using System;
    using System.IO;
    using SyviTra.Common;

    // ---- install: the licence manager, which always refuses ----
    public partial class License
    {
        public LicenseStatus Status { get { return LicenseStatus.Unknown; } }
        public LicenseEdition Edition { get { return LicenseEdition.Trial; } }
        public DateTime LastVerifiedTimestamp { get { return DateTime.MinValue; } }
        public DateTime? Expiration { get { return null; } }
        public DateTime? KeyUploadedDate { get { return null; } }
        public int? TrialPeriod { get { return null; } }
    }

    public partial class LicenseCollection
    {
        public static DateTime GetLicenseLastUpdatedTime(string product, string token) { return DateTime.MinValue; }
        public static License ReadLicenseFromHive(string product, string token) { throw new FileNotFoundException("No licence file exists for " + product + "."); }
    }
}

namespace SyviTra.Common
{
    public enum LicenseStatus { Unknown, Trial, Verified, Active, Expired, AdminConsoleConfigChanged, FarmConfigurationFalse, NotActivated, FullNotActivated, TrialNotActivated }
    public enum LicenseEdition { Full, Trial }
}
