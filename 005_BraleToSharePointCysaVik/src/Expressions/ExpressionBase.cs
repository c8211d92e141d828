namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;
    using System.Collections.Generic;
    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// Provides abstract expression base
    /// </summary>
    public abstract class ExpressionBase
    {
        #region Public Methods

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <returns>The value of the expression</returns>
        public abstract object Evaluate();

        /// <summary>
        /// Gets the data type of this expression
        /// </summary>
        public DataType DataType
        {
            get { return _dataType; }

            set { _dataType = value; }
        }
        #endregion

        #region Public Static methods

        /// <summary>
        /// Encodes ampersands in the value
        /// </summary>
        /// <param name="value">The value to encode</param>
        /// <returns>Encoded value</returns>
        public static string Encode(string value)
        {
            // Only ampersands are encoded. Decode reverses exactly this step, so Decode(Encode(s))
            // returns s.
            return value.Replace("&", "&amp;");
        }

        /// <summary>
        /// Decodes ampersands in the value
        /// </summary>
        /// <param name="value">The value to decode</param>
        /// <returns>Decoded value</returns>
        public static string Decode(string value)
        {
            return value.Replace("&amp;", "&");
        }

        /// <summary>
        /// Gets a list of symbols in the expression
        /// </summary>
        /// <param name="polish">Polish string</param>
        /// <returns>List of symbols</returns>
        public static List<string> SplitSymbols(string polish)
        {
            List<string> result = new List<string>();

            string temp = polish;

            int index = temp.IndexOf("&nbsp;", StringComparison.OrdinalIgnoreCase);
            while (index >= 0)
            {
                string symbol = temp.Substring(0, index);
                result.Add(symbol);
                temp = temp.Substring(index + "&nbsp;".Length);
                index = temp.IndexOf("&nbsp;", StringComparison.OrdinalIgnoreCase);
            }

            result.Add(temp);

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the operation is compatible with the specified data type
        /// </summary>
        /// <param name="dataType">The data type</param>
        /// <param name="op">The operation</param>
        /// <returns>true if compatible; false otherwise</returns>
        public static bool IsOperationCompatible(DataType dataType, string op)
        {
            // Operator tokens are matched in lower case, so "&EQ;" is accepted too.
            op = op.ToLowerInvariant();
            switch (op)
            {
                case "&and;":
                case "&or;":
                    switch (dataType)
                    {
                        case DataType.Boolean:
                            return true;
                        default:
                            return false;
                    }

                case "&bw;":
                case "&cn;":
                    switch (dataType)
                    {
                        case DataType.String:
                            return true;
                        default:
                            return false;
                    }

                case "&eq;":
                case "&ne;":
                    // Equality tests are allowed for every data type.
                    return true;

                case "&gt;":
                case "&ge;":
                case "&lt;":
                case "&le;":
                    switch (dataType)
                    {
                        case DataType.DateTime:
                        case DataType.Number:
                            return true;
                        default:
                            return false;
                    }
            }

            // Unknown operators are never compatible.
            return false;
        }
        #endregion

        #region Protected Field

        protected DataType _dataType;

        #endregion
    }

    /// <summary>
    /// Represensts GreaterThanOrEquals To expression
    /// </summary>
    public class GreaterThanOrEqualsToExpression : ExpressionBase
    {
        #region Constructor

        /// <summary>
        /// Initializes an instance of <see cref="GreaterThanOrEqualsToExpression"/> class
        /// </summary>
        /// <param name="expr1">Left expression</param>
        /// <param name="expr2">Right expression</param>
        public GreaterThanOrEqualsToExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = DataType.Boolean;
        }
        #endregion

        #region Override methods

        /// <summary>
        /// Evaluates greater than equals to expression
        /// </summary>
        /// <returns>Boolean true or false</returns>
        public override object Evaluate()
        {
            object value1 = _expr1.Evaluate();
            object value2 = _expr2.Evaluate();

            // Both sides must have the same data type, otherwise InvalidCastException is thrown.
            // This check runs after both sides have been evaluated.
            if (_expr1.DataType != _expr2.DataType)
            {
                throw new InvalidCastException();
            }

            // A null on either side makes the comparison false, not an error.
            if (value1 == null || value2 == null) return false;

            switch (_expr1.DataType)
            {
                case DataType.DateTime:
                    return (DateTime)value1 >= (DateTime)value2;
                case DataType.Number:
                    // Number values are unboxed as double, so a Number expression has to yield a
                    // boxed double. Any other boxed numeric type throws here.
                    return (double)value1 >= (double)value2;
            }

            // Types other than DateTime and Number give null rather than a Boolean, even though
            // DataType says Boolean.
            return null;
        }

        /// <summary>
        /// Gets the expression string
        /// </summary>
        /// <returns>Expression</returns>
        public override string ToString()
        {
            // The operator text is localised, so the string is for display and is not parsed back.
            return string.Format("({0} {1} {2})",_expr1,Utilities.GetLocalizedString("Expression_Operator_GreaterThanOrEqual"), _expr2);
        }
        #endregion

        #region Private Fields

        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        #endregion
    }
}
