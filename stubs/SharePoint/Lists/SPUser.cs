// Stand-in for SharePoint 2007 users, groups and permissions: SPUser, SPUserCollection, SPGroup,
// SPGroupCollection, SPBasePermissions and the SPWeb members over them (AllUsers, SiteUsers,
// Users, Groups, SiteGroups, CurrentUser, UserIsWebAdmin, DoesUserHavePermissions). The users of
// a site collection are <User LoginName=".." [Name=".."] [Email=".."] [IsSiteAdmin="true"]
// [Permissions="ViewListItems, AddListItems"]/> elements inside its <Site>, and its groups are
// <Group Name=".." [Permissions=".."]><User LoginName=".."/></Group> elements there. Permissions
// are SPBasePermissions names (or FullMask); a user without any has read rights, a site
// administrator has them all. The current user is the host's (SPContext.CurrentUserLoginName); a
// login the site does not list is a user with read rights.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0x0, ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8,
        ApproveItems = 0x10, OpenItems = 0x20, ViewVersions = 0x40, DeleteVersions = 0x80, CancelCheckout = 0x100,
        ManagePersonalViews = 0x200, ManageLists = 0x800, ViewFormPages = 0x1000, Open = 0x10000, ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000, ApplyThemeAndBorder = 0x80000, ApplyStyleSheets = 0x100000,
        ViewUsageData = 0x200000, CreateSSCSite = 0x400000, ManageSubwebs = 0x800000, CreateGroups = 0x1000000,
        ManagePermissions = 0x2000000, BrowseDirectories = 0x4000000, BrowseUserInfo = 0x8000000,
        AddDelPrivateWebParts = 0x10000000, UpdatePersonalWebParts = 0x20000000, ManageWeb = 0x40000000,
        UseClientIntegration = 0x1000000000, UseRemoteAPIs = 0x2000000000, ManageAlerts = 0x4000000000,
        CreateAlerts = 0x8000000000, EditMyUserInfo = 0x10000000000, EnumeratePermissions = 0x4000000000000000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public partial class SPUser
    {
        private readonly SPSite site;
        private readonly XElement xml;   // null for a user the data file does not list
        private readonly string login;

        internal SPUser(SPSite site, XElement xml, string login)
        {
            this.site = site;
            this.xml = xml;
            this.login = xml == null ? login : FarmData.Attr(xml, "LoginName");
        }

        internal const SPBasePermissions ReadRights = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems
            | SPBasePermissions.ViewVersions | SPBasePermissions.ViewFormPages | SPBasePermissions.Open
            | SPBasePermissions.ViewPages | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration
            | SPBasePermissions.UseRemoteAPIs | SPBasePermissions.CreateAlerts;

        /// <summary>
        /// The ID is the login's 1-based place among the site's logins, user elements first: with
        /// logins a, b and c, user c is 3, and adding a user element before it changes that. An
        /// unknown login gets the count plus one. SharePoint gives each user a fixed ID.
        /// </summary>
        public int ID
        {
            get
            {
                int i = 1;
                foreach (string l in SPUserCollection.Logins(site))
                {
                    if (String.Equals(l, login, StringComparison.OrdinalIgnoreCase)) return i;
                    i++;
                }
                return i;
            }
        }

        public string LoginName { get { return login; } }

        public string Name { get { return (xml == null ? null : FarmData.Attr(xml, "Name")) ?? login; } }

        public string Email { get { return (xml == null ? null : FarmData.Attr(xml, "Email")) ?? ""; } }

        public bool IsSiteAdmin
        {
            get { return xml != null && String.Equals(FarmData.Attr(xml, "IsSiteAdmin"), "true", StringComparison.OrdinalIgnoreCase); }
        }

        public SPGroupCollection Groups
        {
            get
            {
                return new SPGroupCollection(site, site.Xml.Elements("Group")
                    .Where(g => g.Elements("User").Any(u => String.Equals(FarmData.Attr(u, "LoginName"), login, StringComparison.OrdinalIgnoreCase))));
            }
        }

        /// <summary>The user's own rights joined with those of the groups they are in.</summary>
        internal SPBasePermissions Rights
        {
            get
            {
                if (IsSiteAdmin) return SPBasePermissions.FullMask;
                SPBasePermissions rights = ReadRights | SPUserCollection.ParseRights(xml);
                foreach (SPGroup g in Groups) rights |= SPUserCollection.ParseRights(g.Xml);
                return rights;
            }
        }

        public override string ToString() { return login; }
    }

    public partial class SPUserCollection : IEnumerable
    {
        private readonly SPSite site;
        private readonly XElement group;   // null for all the users of the site

        internal SPUserCollection(SPSite site, XElement group)
        {
            this.site = site;
            this.group = group;
        }

        private IEnumerable<string> Members
        {
            get { return group == null ? Logins(site) : group.Elements("User").Select(u => FarmData.Attr(u, "LoginName")).Where(l => l != null); }
        }

        internal static SPBasePermissions ParseRights(XElement xml)
        {
            string text = xml == null ? null : FarmData.Attr(xml, "Permissions");
            if (String.IsNullOrEmpty(text)) return SPBasePermissions.EmptyMask;
            return (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), text, true);
        }

        /// <summary>Every login of the site: its users, then group members not listed as users.</summary>
        internal static IEnumerable<string> Logins(SPSite site)
        {
            return site.Xml.Elements("User").Concat(site.Xml.Elements("Group").Elements("User"))
                .Select(u => FarmData.Attr(u, "LoginName")).Where(l => l != null)
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }

        internal static SPUser Find(SPSite site, string loginName)
        {
            XElement xml = site.Xml.Elements("User").FirstOrDefault(u => String.Equals(FarmData.Attr(u, "LoginName"), loginName, StringComparison.OrdinalIgnoreCase));
            if (xml != null) return new SPUser(site, xml, null);
            string login = Logins(site).FirstOrDefault(l => String.Equals(l, loginName, StringComparison.OrdinalIgnoreCase));
            return login == null ? null : new SPUser(site, null, login);
        }

        private List<SPUser> All { get { return Members.Select(l => Find(site, l)).ToList(); } }

        public int Count { get { return Members.Count(); } }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Members.Contains(loginName, StringComparer.OrdinalIgnoreCase) ? Find(site, loginName) : null;
                if (user == null) throw new SPException("User cannot be found.");
                return user;
            }
        }

        public SPUser this[int index] { get { return All[index]; } }

        /// <summary>
        /// An unknown ID throws ArgumentOutOfRangeException here, where SharePoint throws
        /// SPException.
        /// </summary>
        public SPUser GetByID(int id) { return All[id - 1]; }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public partial class SPGroup
    {
        private readonly SPSite site;
        internal readonly XElement Xml;

        internal SPGroup(SPSite site, XElement xml)
        {
            this.site = site;
            this.Xml = xml;
        }

        /// <summary>
        /// Likewise, this is the group's 1-based place among the site's group elements, not a fixed
        /// ID as in SharePoint.
        /// </summary>
        public int ID { get { return site.Xml.Elements("Group").ToList().IndexOf(Xml) + 1; } }

        public string Name { get { return FarmData.Attr(Xml, "Name"); } }

        public string Description { get { return FarmData.Attr(Xml, "Description") ?? ""; } }

        public SPUserCollection Users { get { return new SPUserCollection(site, Xml); } }

        public override string ToString() { return Name; }
    }

    public partial class SPGroupCollection : IEnumerable
    {
        private readonly SPSite site;
        private readonly List<SPGroup> groups;

        internal SPGroupCollection(SPSite site, IEnumerable<XElement> xml)
        {
            this.site = site;
            this.groups = xml.Select(g => new SPGroup(site, g)).ToList();
        }

        public int Count { get { return groups.Count; } }

        public SPGroup this[int index] { get { return groups[index]; } }

        public SPGroup this[string name]
        {
            get
            {
                SPGroup g = groups.FirstOrDefault(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (g == null) throw new SPException("Group cannot be found.");
                return g;
            }
        }

        public SPGroup GetByID(int id)
        {
            SPGroup g = groups.FirstOrDefault(x => x.ID == id);
            if (g == null) throw new SPException("Group cannot be found.");
            return g;
        }

        public IEnumerator GetEnumerator() { return groups.GetEnumerator(); }
    }

    public partial class SPWeb
    {
        /// <summary>
        /// AllUsers, SiteUsers and Users all hold every login of the site collection, whereas in
        /// SharePoint Users holds only those given rights on the web and AllUsers those known to
        /// it.
        /// </summary>
        public SPUserCollection AllUsers { get { return new SPUserCollection(Site, null); } }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(Site, null); } }

        public SPUserCollection Users { get { return new SPUserCollection(Site, null); } }

        public SPGroupCollection Groups { get { return new SPGroupCollection(Site, Site.Xml.Elements("Group")); } }

        /// <summary>
        /// Both give every group of the site collection, whereas SharePoint's Groups holds only the
        /// groups with rights on this web.
        /// </summary>
        public SPGroupCollection SiteGroups { get { return Groups; } }

        public SPUser CurrentUser
        {
            get
            {
                string login;
                try
                {
                    login = SPContext.CurrentUserLoginName;
                }
                catch (NullReferenceException)
                {
                    // the web configuration cannot be read outside a hosted application (tests)
                    login = Environment.GetEnvironmentVariable(SPContext.CurrentUserSetting);
                }
                if (String.IsNullOrEmpty(login)) return null;
                return SPUserCollection.Find(Site, login) ?? new SPUser(Site, null, login);
            }
        }

        public bool UserIsWebAdmin
        {
            get
            {
                SPUser user = CurrentUser;
                return user != null && (user.Rights & SPBasePermissions.ManageWeb) == SPBasePermissions.ManageWeb;
            }
        }

        public bool UserIsSiteAdmin
        {
            get { SPUser user = CurrentUser; return user != null && user.IsSiteAdmin; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            SPUser user = CurrentUser;
            return user != null && (user.Rights & permissionMask) == permissionMask;
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            SPUser user = SPUserCollection.Find(Site, login) ?? new SPUser(Site, null, login);
            return (user.Rights & permissionMask) == permissionMask;
        }
    }
}
