/*
 * Builds lists of Field objects that describe user properties, taken either from the SharePoint
 * list of chart user info or from the User Profile service, depending on a UserDataSource value.
 * The two public factories switch on that value and hand the work to a list-backed or a
 * profile-backed helper. Each helper fetches the full property set, returns null if none came
 * back, and otherwise wraps the matching properties as Fields. The instance helpers look fields up
 * by name without regard to case. ToString joins the names into one '~'-separated string, and its
 * escaping matches what the name-list factory can split back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;

using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace OrgChart_BOL
{
    /// <summary>
    /// A List&lt;Field&gt; marked serializable. Its helpers compare Field.Name case-insensitively
    /// through ToLowerInvariant, while Field's own members and sort order are defined by the Field
    /// type.
    /// </summary>
    [Serializable]
    public class FieldCollection : List<Field>
    {
        /// <summary>
        /// Create Field collection from the given delimiter-separated fieldNames
        /// </summary>
        /// <param name="fieldNames">Delimiter-Sepearated list of FieldNames (PropertyNames which can be used as Pin field display fields)</param>
        /// <param name="delimiter">delimiter for fieldNames field name delimiter</param>
        /// <param name="escapeToDelimiter">ecape to delimiter for the field Name delimiter escape</param>
        public static FieldCollection CreateFieldCollectionFromPropertyNameList(string fieldNames,
            string delimiter, string escapeToDelimiter,
            UserDataSource datasource)
        {

            // Null or empty names or delimiter return null at once, so callers get the same null
            // they get when a helper's property fetch returns nothing.
            if (string.IsNullOrEmpty(fieldNames) ||
                string.IsNullOrEmpty(delimiter))
            {
                return null;
            }

            // Starts as null and is passed to the helper, which replaces it only when the property
            // source returns a collection; otherwise null comes back.
            FieldCollection fields = null;

            //
            // Create Fields (Gets all available properties in People Profiles from the SharePoint server)
            //
            switch (datasource)
            {
                case UserDataSource.UserProfile:

                    fields = CreateProfileFieldCollection(fieldNames,
                                                            delimiter, escapeToDelimiter,
                                                            fields);
                    break;

                // Any value other than UserProfile, including values outside the enum's named
                // members, falls through to the list source.
                case UserDataSource.List:
                default:

                    fields = CreateListFieldCollection(fieldNames,
                                                        delimiter, escapeToDelimiter,
                                                        fields);
                    break;
            }

            return fields;
        }

        /// <summary>
        /// Create Field collection from SPList
        /// </summary>
        /// <param name="fieldNames">Delimiter-Sepearated list of FieldNames (PropertyNames which can be used as Pin field display fields)</param>
        /// <param name="delimiter">delimiter for fieldNames field name delimiter</param>
        /// <param name="escapeToDelimiter">ecape to delimiter for the field Name delimiter escape</param>
        private static FieldCollection CreateListFieldCollection(string fieldNames,
                                                    string delimiter, string escapeToDelimiter,
                                                    FieldCollection fields)
        {
            SPFieldCollection propertyCollection = OrgChartUserInfoList.GetAllProperties(GeneralConstants.ChartUserInfoListName);
            if (propertyCollection != null)
            {
                //
                // Create Field Collection
                //
                fields = new FieldCollection();

                // Each character of delimiter is a separate separator, since ToCharArray gives
                // Split a char set, so a multi-character delimiter splits on any of its
                // characters. Empty pieces, such as the one between the two separators in 'a~~b',
                // are dropped.
                string[] fieldNameList = fieldNames.Split(delimiter.ToCharArray(),
                                                           StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in fieldNameList)
                {
                    // Escaped delimiters are restored after splitting, then the name is lowered
                    // for matching. Example with delimiter '~' and escape token '!@#EscapeQM#@!':
                    // 'Title~Dept!@#EscapeQM#@!Code' splits into 'Title' and
                    // 'Dept!@#EscapeQM#@!Code', and the second becomes 'dept~code'.
                    string propertyName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    SPField property = null;
                    // Linear scan of all list fields for the first InternalName equal to the
                    // lowered name. A name with no match is skipped without error, and a name
                    // given twice yields two Fields, in input order.
                    foreach (SPField p in propertyCollection)
                    {
                        if (p != null &&
                            !string.IsNullOrEmpty(p.InternalName) &&
                            p.InternalName.ToLowerInvariant().Equals(propertyName))
                        {
                            property = p;
                            break;
                        }
                    }

                    if (property != null)
                    {
                        Field field;
                        // This test uses the raw, still-escaped fieldName rather than the matched
                        // field. Once the public URL property is found in the list, it is mapped
                        // to the Path constant for both name and title.
                        if (fieldName.Equals(RemoteMethodConstants.PublicUrlPropertyName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            field = new Field(ProfilePropertiesConstants.Path, ProfilePropertiesConstants.Path, true, false);
                        }
                        else
                        {
                            // The multi-value flag comes from whether the field's .NET value type
                            // is an array, and is false when SharePoint reports no value type.
                            field = new Field(property.InternalName, property.Title, true, property.FieldValueType == null ? false : property.FieldValueType.IsArray);
                        }
                        fields.Add(field);
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Create field Profile from People Profile
        /// </summary>
        /// <param name="fieldNames">Delimiter-Sepearated list of FieldNames (PropertyNames which can be used as Pin field display fields)</param>
        /// <param name="delimiter">delimiter for fieldNames field name delimiter</param>
        /// <param name="escapeToDelimiter">ecape to delimiter for the field Name delimiter escape</param>
        /// <param name="fields">FieldCollection.CreateFieldCollectionFromPropertyNameList</param>
        private static FieldCollection CreateProfileFieldCollection(string fieldNames,
                                                    string delimiter, string escapeToDelimiter,
                                                    FieldCollection fields)
        {
            // Same split, unescape and match flow as the list helper, but matching on each profile
            // property's ManagedPropertyName.
            PropertyCollection propertyCollection = OrgChartUserProfiles.GetAllProperties();
            if (propertyCollection != null)
            {
                //
                // Create Field Collection
                //
                fields = new FieldCollection();

                string[] fieldNameList = fieldNames.Split(delimiter.ToCharArray(),
                                                           StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in fieldNameList)
                {
                    string propertyName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    Property property = null;
                    foreach (Property p in propertyCollection)
                    {
                        if (p != null &&
                            !string.IsNullOrEmpty(p.ManagedPropertyName) &&
                            p.ManagedPropertyName.ToLowerInvariant().Equals(propertyName))
                        {
                            property = p;
                            break;
                        }
                    }

                    if (property != null)
                    {
                        Field field;
                        // The localized name is looked up by the current thread culture's LCID; an
                        // empty entry falls back to the default DisplayName.
                        if (!string.IsNullOrEmpty(property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID]))
                        {
                            //
                            // Use localized display name of the service
                            //
                            field = new Field(property.ManagedPropertyName,
                                                property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID],
                                                true, property.IsMultivalued);
                        }
                        else
                        {
                            //
                            // Use default display name
                            // 
                            field = new Field(property.ManagedPropertyName,
                                               property.DisplayName,
                                               true, property.IsMultivalued);
                        }

                        fields.Add(field);
                    }
                }
            }

            return fields;
        }


        /// <summary>
        /// Get all indexed fields
        /// </summary>
        /// <returns>List of indexed fields</returns>
        public static FieldCollection GetAllIndexedFields(UserDataSource datasource)
        {
            FieldCollection fields = null;

            switch (datasource)
            {                
                case UserDataSource.UserProfile:
                    fields = GetAllProfileIndexedFields(fields);
                    break;

                case UserDataSource.List:
                default:
                    fields = GetAllListIndexedFields(fields);
                    break;
            }
           
            if (fields != null)
            {
                // Sorting uses Field's default comparer, so the result order is whatever Field
                // defines rather than the source's property order.
                fields.Sort();
            }

            return fields;
        }

        /// <summary>
        /// Get all indexed fields for SPList
        /// </summary>
        /// <returns>List of indexed fields</returns>
        private static FieldCollection GetAllListIndexedFields(FieldCollection fields)
        {
            SPFieldCollection propertyCollection = OrgChartUserInfoList.GetAllProperties(GeneralConstants.ChartUserInfoListName);
            if (propertyCollection != null)
            {
                fields = new FieldCollection();

                foreach (SPField property in propertyCollection)
                {
                    // Both conditions must hold, so a deletable but hidden field is left out.
                    // These Fields use the three-argument constructor, which passes no multi-value
                    // flag.
                    if (property.CanBeDeleted	//not system added field
                        && !property.Hidden	// user visible
                    )
                    {
                        Field field = new Field(property.InternalName, property.Title, true);
                        fields.Add(field);
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Get all indexed fields for UserProfile
        /// </summary>
        /// <returns>List of indexed fields</returns>
        private static FieldCollection GetAllProfileIndexedFields(FieldCollection fields)
        {
            PropertyCollection propertyCollection = OrgChartUserProfiles.GetAllProperties();
            if (propertyCollection != null)
            {
                fields = new FieldCollection();

                foreach (Property property in propertyCollection)
                {
                    // Null entries are skipped, and only searchable properties with a managed name
                    // are kept. The display name follows the same localized-then-default rule as
                    // CreateProfileFieldCollection.
                    if (property != null &&
                        property.IsSearchable &&
                        !string.IsNullOrEmpty(property.ManagedPropertyName))
                    {
                        Field field;
                        if (!string.IsNullOrEmpty(property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID]))
                        {
                            //
                            // Use localized display name of the service
                            //
                            field = new Field(property.ManagedPropertyName,
                                                property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID],
                                                true, property.IsMultivalued);
                        }
                        else
                        {
                            //
                            // Use default display name
                            // 
                            field = new Field(property.ManagedPropertyName,
                                               property.DisplayName,
                                               true, property.IsMultivalued);
                        }

                        fields.Add(field);
                    }
                }
            }

            return fields;
        }

        #region Helpers

        /// <summary>
        /// An overload taking a name, alongside List's Contains(Field). Matching compares lowered
        /// invariant strings, and a null or empty name, or an empty collection, gives false.
        /// </summary>
        public bool Contains(String fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            if (Count <= 0)
            {
                return false;
            }

            foreach (Field f in this)
            {
                if (f.Name.ToLowerInvariant().Equals(fieldName.ToLowerInvariant()))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Get Field by the given fieldname
        /// </summary>
        /// <param name="fieldName">field NAME</param>
        /// <returns>Field object or NULL</returns>
        public Field GetFieldByName(String fieldName)
        {
            // Returns the first Field whose Name matches without regard to case, so when names
            // repeat, later entries are never returned. Null means no match or an empty
            // collection.
            if (Count <= 0)
            {
                return null;
            }

            foreach (Field f in this)
            {
                if (f.Name.ToLowerInvariant().Equals(fieldName.ToLowerInvariant()))
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// Create list of field NAME
        /// </summary>
        public List<string> ToFieldNameList()
        {
            // Names are copied in collection order, so after GetAllIndexedFields the list is in
            // Field's sorted order.
            List<string> result = new List<string>();
            foreach (Field field in this)
            {
                result.Add(field.Name);
            }

            return result;
        }

        public override String ToString()
        {
            // Stays null for an empty collection, so callers get null rather than an empty string.
            String result = null;

            foreach (Field f in this)
            {
                if (string.IsNullOrEmpty(result))
                {
                    // Each '~' inside a name is replaced by the escape token, and names are joined
                    // by '~'. For example, names 'a' and 'b~c' give 'a~b!@#EscapeQM#@!c', which
                    // CreateFieldCollectionFromPropertyNameList splits back when given '~' and
                    // that token. If the first name is empty, result stays empty, so the next name
                    // is written without a leading '~'.
                    result = f.Name.Replace("~", "!@#EscapeQM#@!");
                }
                else
                {
                    result += "~" + f.Name.Replace("~", "!@#EscapeQM#@!");
                }
            }

            return result;
        }
        #endregion
    }
}
