// Stand-in for the MOSS 2007 search index of the "People" scope: one row per <UserProfile> of
// the farm data file, read when a query runs. Columns are managed properties; a managed property
// reads the profile property of the same name, or the one mapped to it: by a
// <ProfileProperty Name=".." ManagedPropertyName=".."/> element of the data file, else as in MOSS
// (OrgChartManager <- Manager, JobTitle <- Title, ...). A property given several times is
// multi-valued (string[]).
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    internal static class PeopleIndex
    {
        /// <summary>Managed properties that read a profile property of another name.</summary>
        private static readonly Dictionary<string, string> mappedFrom = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "OrgChartManager", "Manager" },
            { "JobTitle", "Title" },
            { "OfficeNumber", "Office" },
            { "SipAddress", "SPS-SipAddress" },
            { "Path", "PersonalSpace" },
        };

        /// <summary>Managed properties of the People scope that exist without any profile using them.</summary>
        internal static readonly string[] BuiltInProperties =
        {
            "AccountName", "PreferredName", "FirstName", "LastName", "JobTitle", "Department", "WorkEmail",
            "WorkPhone", "OfficeNumber", "PictureURL", "Path", "SipAddress", "OrgChartManager", "Rank", "Scope"
        };

        internal static IEnumerable<XElement> Profiles
        {
            get { return FarmData.Farm.Xml.Elements("UserProfile"); }
        }

        /// <summary>All managed property names: the built-in ones and every profile property.</summary>
        internal static IEnumerable<string> ManagedPropertyNames
        {
            get
            {
                return BuiltInProperties
                    .Concat(FarmData.Farm.Xml.Elements("ProfileProperty").Select(p => FarmData.Attr(p, "ManagedPropertyName")).Where(n => !String.IsNullOrEmpty(n)))
                    .Concat(Profiles.Elements("Property").Select(p => FarmData.Attr(p, "Name")).Where(n => !String.IsNullOrEmpty(n)))
                    .Distinct(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>The value of a managed property: null, a string, or a string[] when multi-valued.</summary>
        internal static object Value(XElement profile, string managedProperty)
        {
            if (managedProperty.Equals("AccountName", StringComparison.OrdinalIgnoreCase)) return FarmData.Attr(profile, "AccountName");
            if (managedProperty.Equals("Scope", StringComparison.OrdinalIgnoreCase)) return "People";
            string[] values = Values(profile, managedProperty);
            string source = FarmData.Farm.Xml.Elements("ProfileProperty")
                .Where(p => String.Equals(FarmData.Attr(p, "ManagedPropertyName"), managedProperty, StringComparison.OrdinalIgnoreCase))
                .Select(p => FarmData.Attr(p, "Name")).FirstOrDefault();
            if (values.Length == 0 && source != null) values = Values(profile, source);
            if (values.Length == 0 && mappedFrom.TryGetValue(managedProperty, out source)) values = Values(profile, source);
            if (values.Length == 0) return null;
            return values.Length == 1 ? (object)values[0] : values;
        }

        private static string[] Values(XElement profile, string name)
        {
            return profile.Elements("Property")
                .Where(p => String.Equals(FarmData.Attr(p, "Name"), name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value)
                .ToArray();
        }

        /// <summary>A value as one string (multi values joined with a space), for comparing.</summary>
        internal static string Text(object value)
        {
            string[] many = value as string[];
            return many != null ? String.Join(" ", many) : (string)value;
        }
    }
}
