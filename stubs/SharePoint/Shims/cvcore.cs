// TEMPORARY shims (helper cvcore): SharePoint stand-in members that 005 calls, that other
// helpers own (lists, users: dal; security, property bag: host; administration: install) and that
// main's stand-in does not hold yet. Each goes as soon as its owner's files land on main.
#pragma warning disable 0067
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Data;

    // ---- dal: lists, fields, items, queries, users ----

    public partial class SPView { }

    public partial class SPList
    {
        public SPView DefaultView { get { return null; } }
        public SPFolder RootFolder { get { return null; } }
    }

    public partial class SPUserToken { }

    public partial class SPUser
    {
        public SPUserToken UserToken { get { return null; } }
    }

    public struct SPUserInfo
    {
        public string LoginName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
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

}

namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;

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

