// Stand-in for the Office SharePoint Server 2007 user profile store
// (Microsoft.Office.Server.UserProfiles: UserProfileManager, UserProfile, its values, Property and
// PropertyCollection). The profiles are the <UserProfile AccountName=".." [Id="guid"]> elements of
// the farm data file, each with <Property Name="..">value</Property> children (a multi-valued
// property repeats the element). The property schema is a fixed set of the standard MOSS
// properties, joined by any <ProfileProperty Name=".." [DisplayName=".."] [ManagedPropertyName=".."]
// [IsSearchable="false"] [IsMultivalued="true"] [Type=".."]/> elements of the data file and by
// every other property name a profile uses.
namespace Microsoft.Office.Server
{
    /// <summary>Stand-in for the Office Server context (the search part of the stand-in gives its members).</summary>
    public partial class ServerContext
    {
    }
}

namespace Microsoft.Office.Server.UserProfiles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Office.Server;
    using Microsoft.SharePoint.Administration;

    public partial class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base(message) { }
    }

    public partial class UserProfileManager : IEnumerable
    {
        /// <summary>
        /// SharePoint's parameterless constructor uses the current server context; this one takes
        /// no context and, like the other constructor, reads the profiles straight from the farm
        /// data file.
        /// </summary>
        public UserProfileManager() { }

        /// <summary>
        /// The context argument is ignored, so every manager sees the same profiles from the farm
        /// data file; the real class opens the profile store of that context's Shared Services
        /// Provider.
        /// </summary>
        public UserProfileManager(ServerContext context) { }

        private static IEnumerable<XElement> Elements { get { return FarmData.Farm.Xml.Elements("UserProfile"); } }

        public PropertyCollection Properties { get { return PropertyCollection.Load(); } }

        public long Count { get { return Elements.Count(); } }

        public bool UserExists(string strAccountName) { return Find(strAccountName) != null; }

        public UserProfile GetUserProfile(string strAccountName)
        {
            XElement xml = Find(strAccountName);
            if (xml == null) throw new UserNotFoundException("A user with the account name " + strAccountName + " could not be found.");
            return new UserProfile(xml);
        }

        public UserProfile GetUserProfile(Guid gUserProfileID)
        {
            UserProfile p = Elements.Select(x => new UserProfile(x)).FirstOrDefault(x => x.ID == gUserProfileID);
            if (p == null) throw new UserNotFoundException("A user with the profile id " + gUserProfileID + " could not be found.");
            return p;
        }

        private static XElement Find(string account)
        {
            return Elements.FirstOrDefault(x => String.Equals(FarmData.Attr(x, "AccountName"), account, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() { return Elements.Select(x => new UserProfile(x)).ToList().GetEnumerator(); }
    }

    public partial class UserProfile : IEnumerable
    {
        internal readonly XElement Xml;

        internal UserProfile(XElement xml)
        {
            this.Xml = xml;
        }

        public Guid ID
        {
            get
            {
                string id = FarmData.Attr(Xml, "Id");
                if (id != null) return new Guid(id);
                // a fixed id per account name, so it stays the same across loads of the data file
                byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes((FarmData.Attr(Xml, "AccountName") ?? "").ToLowerInvariant()));
                return new Guid(hash);
            }
        }

        /// <summary>The values of a property; the standard ones the store fills itself come from the account name.</summary>
        public UserProfileValueCollection this[string strPropName]
        {
            get
            {
                List<object> values = Xml.Elements("Property")
                    .Where(p => String.Equals(FarmData.Attr(p, "Name"), strPropName, StringComparison.OrdinalIgnoreCase))
                    .Select(p => (object)p.Value).Where(v => ((string)v).Length > 0).ToList();
                if (values.Count == 0)
                {
                    string account = FarmData.Attr(Xml, "AccountName") ?? "";
                    switch (strPropName.ToLowerInvariant())
                    {
                        case "accountname": values.Add(account); break;
                        case "username": values.Add(account.Substring(account.IndexOf('\\') + 1)); break;
                        case "userprofile_guid": values.Add(ID.ToString()); break;
                        case "preferredname": values.Add(account); break;
                    }
                }
                return new UserProfileValueCollection(this, strPropName, values);
            }
        }

        /// <summary>The names of the properties this profile holds values for.</summary>
        internal IEnumerable<string> PropertyNames
        {
            get { return Xml.Elements("Property").Select(p => FarmData.Attr(p, "Name")).Where(n => n != null).Distinct(StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Does nothing in this stub, because setting a Value already writes into the farm data; in
        /// SharePoint, changes reach the profile store only when Commit is called.
        /// </summary>
        public void Commit() { }

        public IEnumerator GetEnumerator() { return PropertyNames.Select(n => this[n]).ToList().GetEnumerator(); }
    }

    public partial class UserProfileValueCollection : IEnumerable
    {
        private readonly UserProfile profile;
        private readonly string name;
        private readonly List<object> values;

        internal UserProfileValueCollection(UserProfile profile, string name, List<object> values)
        {
            this.profile = profile;
            this.name = name;
            this.values = values;
        }

        public string PropertyName { get { return name; } }

        public int Count { get { return values.Count; } }

        public object this[int index] { get { return values[index]; } }

        /// <summary>The value (the first one of a multi-valued property), or null.</summary>
        public object Value
        {
            get { return values.Count == 0 ? null : values[0]; }
            set
            {
                // Unlike SharePoint, where a set value waits for Commit, this setter rewrites the
                // profile's Property elements at once. It keeps only the value's string form, so a
                // typed value reads back as a string.
                profile.Xml.Elements("Property").Where(p => String.Equals(FarmData.Attr(p, "Name"), name, StringComparison.OrdinalIgnoreCase)).Remove();
                values.Clear();
                if (value != null)
                {
                    values.Add(value.ToString());
                    profile.Xml.Add(new XElement("Property", new XAttribute("Name", name), value.ToString()));
                }
            }
        }

        public override string ToString() { return String.Join("; ", values.Select(v => v.ToString()).ToArray()); }

        public IEnumerator GetEnumerator() { return values.GetEnumerator(); }
    }

    public partial class Property
    {
        internal Property(string name, string displayName, string managedName, bool searchable, bool multivalued, string type)
        {
            Name = name;
            DisplayName = displayName;
            ManagedPropertyName = managedName;
            IsSearchable = searchable;
            IsMultivalued = multivalued;
            Type = type;
            DisplayNameLocalized = new LocalizedNames(this);
        }

        public string Name { get; private set; }

        public string DisplayName { get; set; }

        /// <summary>The name of the search (managed) property the profile property is crawled into.</summary>
        public string ManagedPropertyName { get; private set; }

        public bool IsSearchable { get; private set; }

        public bool IsMultivalued { get; private set; }

        public string Type { get; private set; }

        /// <summary>
        /// Always true here; in SharePoint, whether a property shows on the profile viewer is a
        /// setting of each property.
        /// </summary>
        public bool IsVisibleOnViewer { get { return true; } }

        public LocalizedNames DisplayNameLocalized { get; private set; }

        /// <summary>Display names by LCID: the one display name for every language.</summary>
        public partial class LocalizedNames
        {
            private readonly Property property;

            internal LocalizedNames(Property property)
            {
                this.property = property;
            }

            public string this[int lcid] { get { return property.DisplayName; } }
        }
    }

    public partial class PropertyCollection : IEnumerable
    {
        // Name, display name, managed (search) property name, type.
        private static readonly string[,] Standard =
        {
            { "UserProfile_GUID", "Id", "UserProfile_GUID", "unique identifier" },
            { "AccountName", "Account name", "AccountName", "string" },
            { "FirstName", "First name", "FirstName", "string" },
            { "LastName", "Last name", "LastName", "string" },
            { "PreferredName", "Name", "PreferredName", "string" },
            { "UserName", "User name", "UserName", "string" },
            { "Title", "Title", "JobTitle", "string" },
            { "Department", "Department", "Department", "string" },
            { "Manager", "Manager", "Manager", "Person" },
            { "WorkPhone", "Work phone", "WorkPhone", "string" },
            { "CellPhone", "Mobile phone", "MobilePhone", "string" },
            { "Office", "Office", "OfficeNumber", "string" },
            { "WorkEmail", "Work e-mail", "WorkEmail", "Email" },
            { "PictureURL", "Picture", "PictureURL", "URL" },
            { "AboutMe", "About me", "AboutMe", "HTML" },
            { "PersonalSpace", "Personal site", "PersonalSpace", "URL" },
        };

        private readonly List<Property> properties;

        private PropertyCollection(List<Property> properties)
        {
            this.properties = properties;
        }

        internal static PropertyCollection Load()
        {
            List<Property> list = new List<Property>();
            for (int i = 0; i < Standard.GetLength(0); i++)
            {
                list.Add(new Property(Standard[i, 0], Standard[i, 1], Standard[i, 2], true, false, Standard[i, 3]));
            }
            XElement farm = FarmData.Farm.Xml;
            foreach (XElement p in farm.Elements("ProfileProperty"))
            {
                string name = FarmData.Attr(p, "Name");
                list.RemoveAll(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                list.Add(new Property(name, FarmData.Attr(p, "DisplayName") ?? name, FarmData.Attr(p, "ManagedPropertyName") ?? name,
                    !String.Equals(FarmData.Attr(p, "IsSearchable"), "false", StringComparison.OrdinalIgnoreCase),
                    String.Equals(FarmData.Attr(p, "IsMultivalued"), "true", StringComparison.OrdinalIgnoreCase),
                    FarmData.Attr(p, "Type") ?? "string"));
            }
            foreach (string name in farm.Elements("UserProfile").Elements("Property").Select(p => FarmData.Attr(p, "Name")).Where(n => n != null).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                if (!list.Any(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Add(new Property(name, name, name, true, false, "string"));
                }
            }
            return new PropertyCollection(list);
        }

        public int Count { get { return properties.Count; } }

        public Property GetPropertyByName(string name)
        {
            return properties.FirstOrDefault(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() { return properties.GetEnumerator(); }
    }
}
