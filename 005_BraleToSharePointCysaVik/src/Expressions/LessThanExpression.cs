/*
 * Compares two child expressions and yields a boolean by evaluating both operands first and then
 * comparing their DateTime or Number values with less-than.
 */
using BraleTo.SharePoint.CysaVik.Common;
using System;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class LessThanExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        public LessThanExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = Expressions.DataType.Boolean;
        }

        public override object Evaluate()
        {
            object result1 = _expr1.Evaluate();
            object result2 = _expr2.Evaluate();

            // Both operands must have the same data type, and a mismatch throws only after both
            // have been evaluated, so any error raised by an operand comes first.
            if (_expr1.DataType != _expr2.DataType)
            {
                throw new InvalidCastException();
            }

            // A missing value on either side counts as not less than, so a null date gives false
            // instead of an exception.
            if (result1 == null || result2 == null)
            {
                return false;
            }

            switch(_expr1.DataType)
            {
                case Expressions.DataType.DateTime:
                    return (DateTime)result1 < (DateTime)result2;
                case Expressions.DataType.Number:
                    return (double)result1 < (double)result2;
                // Types with no ordering here, such as Boolean, give null instead of true or
                // false.
                case Expressions.DataType.None:
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            return string.Format("({0} {1} {2})", _expr1, Utilities.GetLocalizedString("Expression_Operator_LessThan"), _expr2);
        }
    }
}
