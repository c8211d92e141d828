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

    public partial class SPField
    {
    }

    public partial class SPFieldCollection : IEnumerable
    {
    }

    public partial class SPFolder
    {
    }

    public partial class SPView { }

    public partial class SPList
    {
        public SPView DefaultView { get { return null; } }
        public SPFolder RootFolder { get { return null; } }
    }

    public partial class SPListCollection : IEnumerable
    {
    }

    public partial class SPListTemplate
    {
    }

    public partial class SPListTemplateCollection : IEnumerable
    {
    }

    public partial class SPListItem
    {
    }

    public partial class SPListItemCollectionPosition
    {
    }

    public partial class SPListItemCollection : IEnumerable
    {
    }

    public partial class SPQuery
    {
    }

    public partial class SPUserToken { }

    public partial class SPUser
    {
        public SPUserToken UserToken { get { return null; } }
    }

    public partial class SPUserCollection : IEnumerable
    {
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
    }

    public partial class SPGroupCollection : IEnumerable
    {
    }

    public partial class SPWeb
    {
        public Microsoft.SharePoint.Utilities.SPPropertyBag Properties { get { return null; } }
    }

    public partial class SPSite
    {
        public SPSite(Guid id, SPUserToken userToken) : this(id) { }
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
    }

    // ---- install: features ----
    public partial class SPFeatureDefinition { }

    public partial class SPFeature { }

    public partial class SPFeatureCollection
    {
    }

    // ---- host: context and security ----
    public partial class SPContext
    {
    }

    public partial class SPSecurity
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;

    // ---- host ----
    public partial class SPUtility
    {
    }

    public partial class SPHttpUtility
    {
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

        public partial class LocalizedNames
        {
        }
    }

    public partial class PropertyCollection : IEnumerable
    {
    }

    public partial class UserProfileManager
    {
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
    }

    public partial class PickerEntity
    {
    }

    public partial class EntityEditor : WebControl
    {
    }

    public partial class EntityEditorWithPicker : EntityEditor
    {
    }

    public partial class PeopleEditor : EntityEditorWithPicker
    {
    }

    public partial class PickerDialog : WebControl, INamingContainer
    {
    }

    public abstract partial class PickerQueryControlBase : CompositeControl
    {
    }

    public partial class SimpleQueryControl : PickerQueryControlBase
    {
    }

    public partial class PickerResultControlBase : WebControl
    {
    }

    public partial class TableResultControl : PickerResultControlBase
    {
    }

    public partial class SPGridView : GridView
    {
    }

    public partial class SPGridViewRow : GridViewRow
    {
    }

    public partial class SPGridViewPager : WebControl
    {
    }

    public partial class SPBoundField : BoundField { }

    public partial class SPTreeView : TreeView { }


    public partial class ScriptLink : Control
    {
    }

    public partial class CssLink : Control
    {
    }

    public partial class EncodedLiteral : Literal { }



    public partial class ToolBarMenuButton : WebControl, INamingContainer
    {

        public partial class MenuTitle : WebControl
        {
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
        }
    }

    public partial class WebPart : WebPartControl
    {
    }

    public abstract partial class ToolPart : Panel, INamingContainer
    {
    }

    public partial class WebPartToolPart : ToolPart { }

    public partial class CustomPropertyToolPart : ToolPart { }

    public partial class ToolPane : Panel, INamingContainer
    {
    }

    public partial class WebPartPageUserException : Exception
    {
    }


    public partial class WebPartStorageAttribute : Attribute
    {
    }
}
