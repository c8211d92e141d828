using System;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    // Summary: 
    //     Return a value indicating whether a specified substring occurs within this
    //     string.
    // 
    // Parameters: 
    //   value:
    //     The string to seek.
    //
    // Returns: 
    //     true if the value parameter occurs within this string, or if value is the empty
    //     string (""); otherwise, false
    public class ContainsExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        public ContainsExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = DataType.Boolean;
        }

        /// <summary>
        /// Both sides are evaluated before the types are checked. Mismatched types throw
        /// InvalidCastException, a null on either side gives false, and non-string types give null
        /// rather than a bool.
        /// </summary>
        public override object Evaluate()
        {
            object expr1Value = _expr1.Evaluate();
            object expr2Value = _expr2.Evaluate();

            if (_expr1.DataType != _expr2.DataType)
            {
                //not the valid operation for the different kind of expression
                throw new InvalidCastException();
            }

            if (expr1Value == null || expr2Value == null)
                return false;

            switch (_expr1.DataType)
            {
                default:
                case DataType.None:
                case DataType.Number:
                case DataType.Boolean:
                case DataType.DateTime:
                    return null;
                case DataType.String:
                    // The match ignores case, so "Sales Team" contains "team" is true.
                    return ((string)expr1Value).Contains((string)expr2Value, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The operator word is localized, so this text differs between languages.
        /// </summary>
        public override string ToString()
        {
            return String.Format("({0} {1} {2})", _expr1, Utilities.GetLocalizedString("Expression_Operator_Contains"), _expr2);
        }
    }

    // Summary: 
    //     Determines whether the beginning of this string instance matches the specified
    //     string.
    //
    // Parameters: 
    //   value:
    //     The string to compare.
    //
    // Returns: 
    //     true if value matches the beginning of this string; otherwise, false.
    public class BeginsWithExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        public BeginsWithExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = DataType.Boolean;
        }

        /// <summary>
        /// The same order and outcomes apply as in ContainsExpression: evaluate first, then check
        /// types and nulls.
        /// </summary>
        public override object Evaluate()
        {
            object expr1Value = _expr1.Evaluate();
            object expr2Value = _expr2.Evaluate();
            if (_expr1.DataType != _expr2.DataType)
            {
                //not the valid operation for the different kind of expression
                throw new InvalidCastException();
            }
            if (expr1Value == null || expr2Value == null)
                return false;
            switch (_expr1.DataType)
            {
                default:
                case DataType.None:
                case DataType.Number:
                case DataType.Boolean:
                case DataType.DateTime:
                    return null;
                case DataType.String:
                    // The match ignores case, so "Manager" begins with "man" is true.
                    return ((string)expr1Value).StartsWith((string)expr2Value, StringComparison.OrdinalIgnoreCase);
            }
        }

        public override string ToString()
        {
            return String.Format("({0} {1} {2})", _expr1, Utilities.GetLocalizedString("Expression_Operator_BeginsWith"), _expr2);
        }
    }

}
