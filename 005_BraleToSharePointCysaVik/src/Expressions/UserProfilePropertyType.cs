namespace BraleTo.SharePoint.CysaVik.Expressions
{
    /// <summary>
    /// Data type names.
    /// </summary>
    public static class UserProfilePropertyType
    {
        /// <summary>
        /// Property data type is BigInteger.
        /// </summary>
        public const string BigInteger = "biginteger";

        /// <summary>
        /// Property data type is byte array.
        /// </summary>
        public const string Binary = "binary";

        /// <summary>
        /// Property data type is boolean.
        /// </summary>
        public const string Boolean = "boolean";

        /// <summary>
        /// Property data type is date only.
        /// </summary>
        public const string Date = "date";

        /// <summary>
        /// Property data type is date and time.
        /// </summary>
        public const string DateTime = "datetime";

        /// <summary>
        /// Property data type is date but excludes year.
        /// </summary>
        public const string DateNoYear = "datenoyear";

        /// <summary>
        /// Property data type is an email address.
        /// </summary>
        public const string Email = "email";

        /// <summary>
        /// Property data type is a floating point.
        /// </summary>
        public const string Float = "float";

        /// <summary>
        /// Property data type is HTML.
        /// </summary>
        public const string HTML = "html";

        /// <summary>
        /// Property data type is integer.
        /// </summary>
        public const string Integer = "integer";

        /// <summary>
        /// Property data type is Person.
        /// </summary>
        public const string Person = "person";

        /// <summary>
        /// Property data type is string.
        /// </summary>
        public const string String = "string";

        /// <summary>
        /// Property data type is GUID.
        /// </summary>
        public const string UniqueIdentifier = "uniqueidentifier";

        /// <summary>
        /// Property data type is URL.
        /// </summary>
        public const string URL = "url";
    }
}
