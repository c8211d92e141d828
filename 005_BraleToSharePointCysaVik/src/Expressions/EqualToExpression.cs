/*
 * Compares two sub-expressions for equality and yields a Boolean. Both operands are evaluated
 * before their declared data types are checked. Nulls are handled before any cast, and the
 * type-specific comparison is chosen from the left operand's data type.
 */
using System;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    /// <summary>
    /// EqualToExpression for generating the equal expression base on the specified field values then used in defining the security expression in DirectPersonView.
    /// </summary>
    public class EqualToExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        public EqualToExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = DataType.Boolean;
        }

        public override object Evaluate()
        {
            object obj1 = _expr1.Evaluate();
            object obj2 = _expr2.Evaluate();
            // Operands must declare the same data type, so a Number compared with a String throws
            // even when both values are null.
            if (_expr1.DataType != _expr2.DataType)
            {
                throw new InvalidCastException();
            }

            // Two nulls count as equal. A single null counts as unequal.
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null || obj2 == null)
            {
                return false;
            }
            switch (_expr1.DataType)
            {
                case DataType.DateTime:
                    return ((DateTime)obj1).Equals((DateTime)obj2);
                case DataType.Number:
                    return ((Double)obj1).Equals((Double)obj2);
                case DataType.String:
                    // Strings compare ordinally and ignore case, so "Smith" equals "SMITH".
                    return
                        ((String)obj1).Equals((String)obj2, StringComparison.OrdinalIgnoreCase);
                case DataType.Boolean:
                    return ((Boolean)obj1).Equals((Boolean)obj2);
                // With no usable data type the result is null rather than true or false.
                case DataType.None:
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            // Renders as "(left operator right)", with the operator text taken from localized
            // resources.
            return
                string.Format("({0} {1} {2})", _expr1, Common.Utilities.GetLocalizedString("Expression_Operator_IsEuqalTo"),
                              _expr2);
        }
    }
}
