namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;

    /// <summary>
    /// Defines custom evaluation rule keywords.
    /// </summary>
    public static class Keywords
    {
        /// <summary>
        /// Starting symbol for a variable (&#38;var;).
        /// </summary>
        public const string Variable = "&var;";

        /// <summary>
        /// Starting symbol for a number (&#38;number;).
        /// </summary>
        public const string Number = "&number;";

        /// <summary>
        /// Starting symbol for a boolean (&#38;boolean;).
        /// </summary>
        public const string Boolean = "&boolean;";

        /// <summary>
        /// Starting symbol for a string (&#38;string;).
        /// </summary>
        public const string String = "&string;";

        /// <summary>
        /// Starting symbol for a date and time (&#38;datetime;).
        /// </summary>
        public const string DateTime = "&datetime;";

        /// <summary>
        /// Separator (&#38;nbsp;).
        /// </summary>
        public const string Separator = "&nbsp;";

        /// <summary>
        /// Ampersand (&#38;amp;).
        /// </summary>
        public const string Ampersand = "&amp;";
    }

    /// <summary>
    /// Defines variable data types.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// Floating-point number.
        /// </summary>
        Number,

        /// <summary>
        /// True/False.
        /// </summary>
        Boolean,

        /// <summary>
        /// String.
        /// </summary>
        String,

        /// <summary>
        /// Date and/or time.
        /// </summary>
        DateTime
    }
}
