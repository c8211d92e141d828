/*
 * Turns a property type name into the DataType used by expressions, and reads the name according
 * to the data source. For a user profile the name is a profile type name, matched in lower case.
 * For any other source it is converted to an SPFieldType. Types not listed fall back to String.
 */
using System;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;
using SyviTra.Common;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public static class DataTypeMapper
    {
        public static DataType Map(string propertyType, UserDataSource dataSource)
        {
            if (dataSource != UserDataSource.UserProfile)
            {
                // A field type such as Currency or Counter gives Number, while Text, Choice and
                // other unlisted types give String.
                SPFieldType fieldType = propertyType.ToSPFieldType();

                switch (fieldType)
                {
                    case SPFieldType.Counter:
                    case SPFieldType.Currency:
                    case SPFieldType.Integer:
                    case SPFieldType.Number:
                        return DataType.Number;
                    case SPFieldType.Boolean:
                        return DataType.Boolean;
                    case SPFieldType.DateTime:
                        return DataType.DateTime;
                    default:
                        return DataType.String;
                }
            }
            else
            {
                // Lower-casing makes the match case-insensitive, so 'DateNoYear' maps to DateTime
                // and 'Binary' maps to Boolean.
                propertyType = propertyType.ToLowerInvariant();
                switch (propertyType)
                {
                    case "biginteger":
                    case "integer":
                    case "float":
                        return DataType.Number;
                    case "binary":
                    case "boolean":
                        return DataType.Boolean;
                    case "date":
                    case "datetime":
                    case "datenoyear":
                        return DataType.DateTime;
                    default:
                        return DataType.String;
                }
            }
        }        
    }
}
