namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;

    /// <summary>
    /// Defines logical operators.
    /// </summary>
    public static class Operators
    {
        /// <summary>
        /// Logical 'And' operator (&#38;and;).
        /// </summary>
        public const string And = "&and;";

        /// <summary>
        /// Logical 'BeginsWith' operator (&#38;bw;).
        /// </summary>
        public const string BeginsWith = "&bw;";

        /// <summary>
        /// Logical 'Contains' operator (&#38;cn;).
        /// </summary>
        public const string Contains = "&cn;";

        /// <summary>
        /// Logical 'EqualsTo' operator (&#38;eq;).
        /// </summary>
        public const string EqualsTo = "&eq;";

        /// <summary>
        /// Logical 'GreaterThan' operator (&#38;gt;).
        /// </summary>
        public const string GreaterThan = "&gt;";

        /// <summary>
        /// Logical 'GreaterThanOrEqualsTo' operator (&#38;ge;).
        /// </summary>
        public const string GreaterThanOrEqualsTo = "&ge;";

        /// <summary>
        /// Logical 'LessThan' operator (&#38;lt;).
        /// </summary>
        public const string LessThan = "&lt;";

        /// <summary>
        /// Logical 'LessThanOrEqualsTo' operator (&#38;le;).
        /// </summary>
        public const string LessThanOrEqualsTo = "&le;";

        /// <summary>
        /// Logical 'NotEqualsTo' operator (&#38;ne;).
        /// </summary>
        public const string NotEqualsTo = "&ne;";

        /// <summary>
        /// Logical 'Or' operator (&#38;or;).
        /// </summary>
        public const string Or = "&or;";

        /// <summary>
        /// Checks if a given string is an operator.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <returns>True, if the input string is an operator; otherwise false.</returns>
        public static bool IsOperator(string value)
        {
            // Matching ignores case, so "&AND;" and "&Bw;" count as operators. A null value throws
            // a NullReferenceException here rather than returning false, so callers must check for
            // null first. A string with padding, such as " &eq; ", is not trimmed and so is not
            // recognised. Any new constant added to this class must also be added to this chain,
            // or it will never be treated as an operator.
            if (value.Equals(And, StringComparison.OrdinalIgnoreCase)
                || value.Equals(BeginsWith, StringComparison.OrdinalIgnoreCase)
                || value.Equals(Contains, StringComparison.OrdinalIgnoreCase)
                || value.Equals(EqualsTo, StringComparison.OrdinalIgnoreCase)
                || value.Equals(GreaterThan, StringComparison.OrdinalIgnoreCase)
                || value.Equals(GreaterThanOrEqualsTo, StringComparison.OrdinalIgnoreCase)
                || value.Equals(LessThan, StringComparison.OrdinalIgnoreCase)
                || value.Equals(LessThanOrEqualsTo, StringComparison.OrdinalIgnoreCase)
                || value.Equals(NotEqualsTo, StringComparison.OrdinalIgnoreCase)
                || value.Equals(Or, StringComparison.OrdinalIgnoreCase))
            {
                // The tokens are whole entity-style strings, so a prefix such as "&eq" without the
                // semicolon does not match.
                return true;
            }

            // Keywords such as &var; or &nbsp; are not operators and fall through to here.
            return false;
        }
    }
}
