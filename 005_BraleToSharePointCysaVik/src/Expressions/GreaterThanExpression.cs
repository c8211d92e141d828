/*
 * Compares two sub-expressions with greater-than as a Boolean expression node. Evaluate runs both
 * operands, requires their declared data types to match, treats a null operand as false, and
 * compares DateTime or Number values. ToString places a localized operator label between the
 * operands.
 */
using System;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class GreaterThanExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;

        private Context _context;

        public GreaterThanExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            _dataType = DataType.Boolean;
        }

        public override object Evaluate()
        {
            Object val1 = _expr1.Evaluate();
            Object val2 = _expr2.Evaluate();

            // Both operands are evaluated before this check, so their work is done even when the
            // types differ and the exception is thrown.
            if (_expr1.DataType != _expr2.DataType)
                throw new System.InvalidCastException();

            if (val1 == null || val2 == null)
            {
                return (bool)false;
            }

            switch (_expr1.DataType)
            {
                case DataType.DateTime:
                    return (DateTime)val1 > (DateTime)val2;
                case DataType.Number:
                    return (double)val1 > (double)val2;
                // Data types other than DateTime and Number yield null rather than a Boolean.
                default:
                    return null;
            }
        }

        public override string  ToString()
        {
            return String.Format("({0} {1} {2})", _expr1, Utilities.GetLocalizedString("Expression_Operator_GreaterThan"), _expr2);
        }
    }
}
