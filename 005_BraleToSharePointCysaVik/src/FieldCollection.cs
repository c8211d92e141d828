/*
 * Builds lists of Field entries describing user properties, read either from the user profile
 * store or from the fields of a SharePoint user information list, and converts such lists to and
 * from delimited name strings. The static factories pick a source from the UserDataSource value,
 * with any value other than UserProfile taking the list path, and then call a private helper that
 * loads every property once and turns the matching ones into Field objects. Name-driven helpers
 * keep the order of the requested names, while the indexed-field helpers keep source order until
 * the public caller sorts the result. Helpers return null rather than an empty collection when the
 * source yields no property collection, so callers must check for null. Instance members add
 * case-insensitive name lookup, removal and serialization on top of List<Field>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.Office.Server.UserProfiles;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.Office.Server.Search.Administration;

namespace BraleTo.SharePoint.CysaVik
{
    public class FieldCollection : List<Field>
    {

        /// <summary>
        /// The code access security demands require direct callers and subclasses to hold
        /// SharePoint object model permission; the overload without a list URL carries no such
        /// attributes.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public static FieldCollection CreateFieldCollectionFromPropertyNameList(string fieldNames, string delimiter, string escapeToDelimiter, UserDataSource datasource, string strUserInfoListUrl)
        {
            // An empty name list or delimiter gives null, not an empty collection, so a caller
            // cannot tell it apart from a source that could not be read.
            if (string.IsNullOrEmpty(fieldNames) || string.IsNullOrEmpty(delimiter))
            {
                return null;
            }
            FieldCollection fields = null;
            switch (datasource)
            {
                // Only UserProfile reads the profile store; every other enum value falls to the
                // default branch and resolves names against the list at the given URL.
                case UserDataSource.UserProfile:
                    fields = CreateProfileFieldCollection(fieldNames, delimiter, escapeToDelimiter);
                    break;

                default:
                    fields = CreateListFieldCollection(fieldNames, delimiter, escapeToDelimiter, strUserInfoListUrl);
                    break;
            }
            return fields;
        }

        /// <summary>
        /// Works like the URL overload, but the list path reads the list named by
        /// Constants.ChartUserInfoListName instead of one found from a URL.
        /// </summary>
        public static FieldCollection CreateFieldCollectionFromPropertyNameList(string fieldNames, string delimiter, string escapeToDelimiter, UserDataSource datasource)
        {
            if (string.IsNullOrEmpty(fieldNames) || string.IsNullOrEmpty(delimiter))
            {
                return null;
            }
            FieldCollection fields = null;
            switch (datasource)
            {
                case UserDataSource.UserProfile:
                    fields = CreateProfileFieldCollection(fieldNames, delimiter, escapeToDelimiter);
                    break;

                default:
                    fields = CreateListFieldCollection(fieldNames, delimiter, escapeToDelimiter);
                    break;
            }
            return fields;
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public static FieldCollection GetAllIndexedFields(UserDataSource datasource, bool selectName, string strUserInfoListUrl)
        {
            // The helpers take this null and overwrite it only when their source returns
            // properties, so null survives when nothing could be read.
            FieldCollection fields = null;
            switch (datasource)
            {
                case UserDataSource.UserProfile:
                    fields = (selectName) ? GetProfileIndexedFields(fields) : GetProfileIndexedFieldsWithOutName(fields);
                    break;

                default:
                    fields = (selectName) ? GetListIndexedFields(fields,strUserInfoListUrl) : GetListIndexedFieldsWithoutName(fields,strUserInfoListUrl);
                    break;
            }
            // Sorting uses the default comparer for Field and is skipped for a null result, so
            // callers always get either null or a sorted list.
            if (fields != null)
            {
                fields.Sort();
            }
            return fields;
        }

        public static FieldCollection GetAllIndexedFields(UserDataSource datasource, bool selectName)
        {
            FieldCollection fields = null;
            switch (datasource)
            {
                case UserDataSource.UserProfile:
                    fields = (selectName) ? GetProfileIndexedFields(fields) : GetProfileIndexedFieldsWithOutName(fields);
                    break;

                default:
                    fields = (selectName) ? GetListIndexedFields(fields) : GetListIndexedFieldsWithoutName(fields);
                    break;
            }
            if (fields != null)
            {
                fields.Sort();
            }
            return fields;
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public static FieldCollection GetAllIndexedFields(UserDataSource datasource, string groupName, string strUserInfoListUrl)
        {
            // Starts from the full indexed set with the name property kept, then removes every
            // name that FieldManager reports for the group, so the result holds the fields not yet
            // assigned to that group.
            FieldCollection fields = FieldCollection.GetAllIndexedFields(datasource, true, strUserInfoListUrl);
            List<string> fieldNames = FieldManager.ReadFields(datasource, groupName, strUserInfoListUrl);
            if (fieldNames != null)
            {
                foreach (string fieldName in fieldNames)
                {
                   // Removal matches case-insensitively and drops every entry with that name, not
                   // just the first.
                   if(fields.Contains(fieldName)) fields.Remove(fieldName);
                }
            }
            return fields;
        }

        private static FieldCollection CreateListFieldCollection(string fieldNames, string delimiter, string escapeToDelimiter, string strUserInfoListUrl)
        {
            // Each call resolves the list and reads all of its fields afresh; nothing is cached
            // between calls.
            SPList userInfolist = Common.Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPFieldCollection allProperties = ListOperations.GetAllProperties(userInfolist);
            FieldCollection fields = null;
            if (allProperties != null)
            {
                fields = new FieldCollection();
                // Every character of the delimiter acts as a separator on its own, and empty
                // pieces are dropped, so "Title,,Department" split on "," gives two names.
                string[] names = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in names)
                {
                    string lowFName;
                    // The escape sequence is turned back into the delimiter after splitting, which
                    // lets a name contain the delimiter; with delimiter "," and escape "#c#", the
                    // piece "a#c#b" is looked up as "a,b".
                    if (!string.IsNullOrEmpty(escapeToDelimiter))
                    {
                        lowFName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    }
                    else
                    {
                        lowFName = fieldName.ToLowerInvariant();
                    }
                    SPField fld = null;
                    // Linear scan comparing lower-cased internal names; the first match wins, and
                    // a requested name with no match is silently left out of the result.
                    foreach (SPField prop in allProperties)
                    {
                        if (prop != null && !string.IsNullOrEmpty(prop.InternalName) && prop.InternalName.ToLowerInvariant().Equals(lowFName))
                        {
                            fld = prop;
                            break;
                        }
                    }

                    if (fld != null)
                    {
                        Field field;
                        // The check uses the raw requested name, yet it is only reached when the
                        // list has a field whose internal name matches, so PublicUrl must exist in
                        // the list to get the path field.
                        if (fieldName.Equals("PublicUrl", StringComparison.InvariantCultureIgnoreCase))
                        {
                            field = new Field(BraleTo.SharePoint.CysaVik.Common.Constants.PropertyNamePath, BraleTo.SharePoint.CysaVik.Common.Constants.PropertyNamePath, true, false, "url");
                        }
                        else
                        {
                            // The multi-value flag comes from the field's value type being an
                            // array, and the type text is the SPFieldType name.
                            field = new Field(fld.InternalName, fld.Title, true, fld.FieldValueType != null && fld.FieldValueType.IsArray, fld.Type.ToString());
                        }

                        // Output order follows the requested names, and a name requested twice is
                        // added twice.
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection CreateListFieldCollection(string fieldNames, string delimiter, string escapeToDelimiter)
        {
            // Same matching as the URL overload, against the list named by
            // Constants.ChartUserInfoListName.
            SPFieldCollection allProperties = ListOperations.GetAllProperties(Constants.ChartUserInfoListName);
            FieldCollection fields = null;
            if (allProperties != null)
            {
                fields = new FieldCollection();
                string[] names = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in names)
                {
                    string lowFName;
                    if (!string.IsNullOrEmpty(escapeToDelimiter))
                    {
                        lowFName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    }
                    else
                    {
                        lowFName = fieldName.ToLowerInvariant();
                    }
                    SPField fld = null;
                    foreach (SPField prop in allProperties)
                    {
                        if (prop != null && !string.IsNullOrEmpty(prop.InternalName) && prop.InternalName.ToLowerInvariant().Equals(lowFName))
                        {
                            fld = prop;
                            break;
                        }
                    }

                    if (fld != null)
                    {
                        Field field;
                        if (fieldName.Equals("PublicUrl", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Unlike the URL overload, the PublicUrl entry here is built with a
                            // four-argument constructor and type text "string".
                            field = new Field(BraleTo.SharePoint.CysaVik.Common.Constants.PropertyNamePath, BraleTo.SharePoint.CysaVik.Common.Constants.PropertyNamePath, true, "string");
                        }
                        else
                        {
                            field = new Field(fld.InternalName, fld.Title, true, fld.FieldValueType != null && fld.FieldValueType.IsArray, fld.Type.ToString());
                        }

                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection CreateProfileFieldCollection(string fieldNames, string delimiter, string escapeToDelimiter)
        {
            FieldCollection fields = null;
            // The whole profile property set is loaded once per call and scanned for each
            // requested name.
            PropertyCollection pc = UserProfileData.GetAllProperties();
            if (pc != null)
            {
                fields = new FieldCollection();
                string[] names = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in names)
                {
                    string lowFName;
                    if (!string.IsNullOrEmpty(escapeToDelimiter))
                    {
                        lowFName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    }
                    else
                    {
                        lowFName = fieldName.ToLowerInvariant();
                    }
                    Property userProp = null;
                    foreach (Property prop in pc)
                    {
                        // Profile names are matched on ManagedPropertyName, compared lower-cased,
                        // so the requested names must be managed property names rather than
                        // profile property names.
                        if (prop != null && !string.IsNullOrEmpty(prop.ManagedPropertyName) && prop.ManagedPropertyName.ToLowerInvariant().Equals(lowFName))
                        {
                            userProp = prop;
                            break;
                        }
                    }

                    if (userProp != null)
                    {
                        Field field;
                        // Prefers the display name localized for the current thread culture's LCID
                        // and falls back to the default display name when that is empty.
                        if (!string.IsNullOrEmpty(userProp.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID]))
                        {
                            field = new Field(userProp.ManagedPropertyName, userProp.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID], true, userProp.IsMultivalued, userProp.Type);
                        }
                        else
                        {
                            field = new Field(userProp.ManagedPropertyName, userProp.DisplayName, true, userProp.IsMultivalued, userProp.Type);
                        }
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Looks up a single name with a comma delimiter and no escape; if it resolves, the first
        /// matching field's display name is returned, otherwise the input comes back unchanged.
        /// With input "a,b", the display name of the first of these that resolves is returned.
        /// </summary>
        public static string GetFieldDisplayName(string fieldName, UserDataSource dataSource, string userInfoListUrl)
        {
            FieldCollection fields = CreateFieldCollectionFromPropertyNameList(fieldName, ",", null, dataSource, userInfoListUrl);
            if(fields!=null && fields.Count>0){fieldName=fields[0].DisplayName;}
            return fieldName;

        }


        private static FieldCollection GetListIndexedFields(FieldCollection fields, string strUserInfoListUrl)
        {
            SPList userInfolist = Common.Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPFieldCollection allProperties = ListOperations.GetAllProperties(userInfolist);
            if (allProperties != null)
            {
                fields = new FieldCollection();
                foreach (SPField prop in allProperties)
                {
                    // Only fields that can be deleted and are not hidden are offered, which keeps
                    // the list's own built-in fields out of the result.
                    if (prop.CanBeDeleted && prop.Hidden==false)
                    {
                        Field field = new Field(prop.InternalName, prop.Title, true, prop.Type.ToString());
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Same filter as the URL overload, against the list named by
        /// Constants.ChartUserInfoListName.
        /// </summary>
        private static FieldCollection GetListIndexedFields(FieldCollection fields)
        {

            SPFieldCollection allProperties = ListOperations.GetAllProperties(Constants.ChartUserInfoListName);
            if (allProperties != null)
            {
                fields = new FieldCollection();
                foreach (SPField prop in allProperties)
                {
                    if (prop.CanBeDeleted && prop.Hidden == false)
                    {
                        Field field = new Field(prop.InternalName, prop.Title, true, prop.Type.ToString());
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection GetListIndexedFieldsWithoutName(FieldCollection fields, string strUserInfoListUrl)
        {
            SPList userInfolist = Common.Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPFieldCollection allProperties = ListOperations.GetAllProperties(userInfolist);
            if (allProperties != null)
            {
                fields = new FieldCollection();
                foreach (SPField prop in allProperties)
                {
                    // Also excludes the field whose internal name equals
                    // PropertyNamePreferredName, compared without case.
                    if (prop.CanBeDeleted && prop.Hidden == false && string.Compare(prop.InternalName, Constants.PropertyNamePreferredName, true) != 0)
                    {
                        Field field = new Field(prop.InternalName, prop.Title, true, prop.Type.ToString());
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection GetListIndexedFieldsWithoutName(FieldCollection fields)
        {
            SPFieldCollection allProperties = ListOperations.GetAllProperties(Constants.ChartUserInfoListName);
            if (allProperties != null)
            {
                fields = new FieldCollection();
                foreach (SPField prop in allProperties)
                {
                    if (prop.CanBeDeleted && prop.Hidden == false && string.Compare(prop.InternalName, Constants.PropertyNamePreferredName, true) != 0)
                    {
                        Field field = new Field(prop.InternalName, prop.Title, true, prop.Type.ToString());
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection GetProfileIndexedFields(FieldCollection fields)
        {
            PropertyCollection pc = UserProfileData.GetAllProperties();
            if (pc != null)
            {
                fields = new FieldCollection();
                foreach (Property prop in pc)
                {
                    // Only searchable profile properties with a managed property name are
                    // included, since those are the names the search-based lookups can use.
                    if (prop != null && prop.IsSearchable && !string.IsNullOrEmpty(prop.ManagedPropertyName))
                    {
                        Field field;
                        if (!string.IsNullOrEmpty(prop.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID]))
                        {
                            field = new Field(prop.ManagedPropertyName, prop.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID], true, prop.IsMultivalued, prop.Type);
                        }
                        else
                        {
                            field = new Field(prop.ManagedPropertyName, prop.DisplayName, true, prop.IsMultivalued, prop.Type);
                        }
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static FieldCollection GetProfileIndexedFieldsWithOutName(FieldCollection fields)
        {
            PropertyCollection pc = UserProfileData.GetAllProperties();
            if (pc != null)
            {
                fields = new FieldCollection();
                foreach (Property prop in pc)
                {
                    // The preferred-name exclusion compares the profile property Name, not
                    // ManagedPropertyName, against PropertyNamePreferredName.
                    if (prop != null && prop.IsSearchable && !string.IsNullOrEmpty(prop.ManagedPropertyName) && string.Compare(prop.Name, Constants.PropertyNamePreferredName, true) != 0)
                    {
                        Field field;
                        if (!string.IsNullOrEmpty(prop.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID]))
                        {
                            field = new Field(prop.ManagedPropertyName, prop.DisplayNameLocalized[System.Globalization.CultureInfo.CurrentCulture.LCID], true, prop.IsMultivalued, prop.Type);
                        }
                        else
                        {
                            field = new Field(prop.ManagedPropertyName, prop.DisplayName, true, prop.IsMultivalued, prop.Type);
                        }
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        public FieldCollection()
            : base()
        {
        }

        /// <summary>
        /// Copies the given fields in their enumeration order.
        /// </summary>
        public FieldCollection(IEnumerable<Field> fields)
            : base()
        {
            this.AddRange(fields);
        }

        /// <summary>
        /// Case-insensitive invariant match on Name; an empty name or an empty collection gives
        /// false without scanning.
        /// </summary>
        internal bool Contains(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }
            if (this.Count <= 0)
            {
                return false;
            }
            foreach (Field field in this)
            {
                if (field.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool Remove(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }
            if (this.Count <= 0)
            {
                return false;
            }
            bool removed = false;
            // Deletes every case-insensitive match. Stepping the index back after a removal is
            // needed because later items shift down by one; for names [A, a, B] and "a", both A
            // and a are removed and B stays.
            for (int i = 0; i < this.Count; i++)
            {
                Field field = this[i];
                if (field.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // This calls the List<Field>.Remove(Field) overload, not this method, because
                    // the argument is a Field.
                    this.Remove(field);
                    i--;
                    removed = true;
                }
            }
            return removed;
        }

        /// <summary>
        /// Returns the first field whose name matches case-insensitively, or null when none does or
        /// the collection is empty.
        /// </summary>
        internal Field GetFieldByName(string fieldName)
        {
            if (this.Count <= 0)
            {
                return null;
            }
            foreach (Field field in this)
            {
                if (field.Name.ToLowerInvariant().Equals(fieldName.ToLowerInvariant()))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Names come out in the collection's current order, duplicates included.
        /// </summary>
        internal List<string> ToFieldNameList()
        {
            List<string> fieldNames = new List<string>();
            foreach (Field field in this)
            {
                fieldNames.Add(field.Name);
            }
            return fieldNames;
        }

         /// <summary>
         /// Joins names with "~", replacing any "~" inside a name with a marker string first so the
         /// separator stays unambiguous. An empty collection gives null, and an empty name at the
         /// start leaves nothing to join onto, so it is dropped from the output.
         /// </summary>
         public override string ToString()
        {
            string fieldNames = null;
            foreach (Field field in this)
            {
                if(string.IsNullOrEmpty(fieldNames))
                {
                    fieldNames=field.Name.Replace("~","!@#EscapeQM#@!");
                }
                else
                {
                    fieldNames=fieldNames+"~"+field.Name.Replace("~","!@#EscapeQM#@!");
                }
            }
            return fieldNames;
        }

        /// <summary>
        /// Checks the search schema of the current site for a managed property named
        /// "OrgChartManager". Needs a current SharePoint request context, since it reads
        /// SPContext.Current.Site.
        /// </summary>
        public static bool CheckOrgChartManagerPropertyExists()
        {
            // Starts as true and is set to false only inside the elevated delegate, which runs
            // before the method returns.
            bool Exists = true;
            // Runs the search schema lookup under elevated privileges so the check works
            // regardless of the current user's own rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                SearchContext context = SearchContext.GetContext(SPContext.Current.Site);
                Schema schema = new Schema(context);
                if (!(schema.AllManagedProperties.Contains("OrgChartManager")))
                {
                    Exists = false;
                }

            });
            return Exists;

        }
        
    }

}
