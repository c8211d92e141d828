// Stand-in for the SharePoint members CysaVik (005) calls that no other part of the stand-in holds:
// the system account and its token, user information records, a web's property bag, a list's
// default view and root folder, the farm's feature definitions and the code-access permission attribute.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    public partial class SPUserToken { }

    public partial class SPUser
    {
        public SPUserToken UserToken { get { return new SPUserToken(); } }
    }

    public struct SPUserInfo
    {
        public string LoginName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
    }

    public partial class SPSite
    {
        public SPSite(Guid id, SPUserToken userToken) : this(id) { }

        public bool CatchAccessDeniedException { get; set; }

        public SPUser SystemAccount { get { return new SPUser(this, null, "SHAREPOINT\\system"); } }

        public SPWeb OpenWeb(Guid gWebId)
        {
            SPWeb web = AllWebs.FirstOrDefault(w => w.ID == gWebId);
            if (web == null) throw new System.IO.FileNotFoundException("No web with id " + gWebId + " in " + Url + ".");
            return web;
        }
    }

    public partial class SPWeb
    {
        private static readonly Dictionary<Guid, SPPropertyBag> propertyBags = new Dictionary<Guid, SPPropertyBag>();

        /// <summary>The web's property bag, kept in memory for the process.</summary>
        public SPPropertyBag Properties
        {
            get
            {
                lock (propertyBags)
                {
                    SPPropertyBag bag;
                    if (!propertyBags.TryGetValue(ID, out bag)) propertyBags[ID] = bag = new SPPropertyBag();
                    return bag;
                }
            }
        }
    }

    /// <summary>A list's view: the stand-in's lists have one, the default, which selects every item.</summary>
    public partial class SPView { }

    public partial class SPQuery
    {
        public SPQuery(SPView view) : this() { }
    }

    public partial class SPList
    {
        public SPView DefaultView { get { return new SPView(); } }

        public SPFolder RootFolder { get { return new SPFolder(ParentWeb, "Lists/" + Title); } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public partial class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update() { }
    }
}

namespace Microsoft.SharePoint.Administration
{
    using System;

    public partial class SPFeatureDefinitionCollection
    {
        public SPFeatureDefinition this[Guid featureId] { get { return SPFeatureDefinition.Find(featureId); } }
    }

    public partial class SPFarm
    {
        public SPFeatureDefinitionCollection FeatureDefinitions { get { return new SPFeatureDefinitionCollection(); } }
    }
}

namespace Microsoft.SharePoint.Security
{
    using System;
    using System.Security;
    using System.Security.Permissions;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed partial class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action) { }
        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        public bool Unrestricted { get; set; }
        public override IPermission CreatePermission() { return null; }
    }
}
