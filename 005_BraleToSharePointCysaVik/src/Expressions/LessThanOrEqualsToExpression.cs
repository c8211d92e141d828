/*
 * Compares two sub-expressions with <= and reports a Boolean data type. Both sides are evaluated
 * first, and differing declared data types throw InvalidCastException. A null side yields false,
 * DateTime and Number values are compared directly, and any other shared type returns null instead
 * of a bool.
 */
using System;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    /// <summary>
    /// Less than or equals expression evaluator.
    /// </summary>
    public class LessThanOrEqualsToExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expr1">Expression 1 that this expression evaluates.</param>
        /// <param name="expr2">Expression 2 that this expression evaluates.</param>
        /// <param name="Context">Ancestor context of this expression.</param>
        public LessThanOrEqualsToExpression(ExpressionBase expr1,
                                            ExpressionBase expr2,
                                            Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;

            _dataType = DataType.Boolean;
        }

        /// <summary>
        /// Evaluates the expression at runtime.
        /// </summary>
        /// <returns></returns>
        public override object Evaluate()
        {
            // Both operands are evaluated before the type check, so any side effects of evaluating
            // happen even when the check then throws.
            object subexpr1 = _expr1.Evaluate();
            object subexpr2 = _expr2.Evaluate();

            if (_expr1.DataType != _expr2.DataType)
            {
                throw new InvalidCastException();
            }

            if (subexpr1 == null || subexpr2 == null)
            {
                return false;
            }

            switch (_expr1.DataType)
            {
                case DataType.DateTime:
                    return (DateTime)subexpr1 <= (DateTime)subexpr2;

                case DataType.Number:
                    // The unboxing casts require the evaluated objects to be exactly DateTime or
                    // double matching the declared type.
                    return (double)subexpr1 <= (double)subexpr2;
            }

            return null;
        }

        public override string ToString()
        {
            // Produces text such as "(a <= b)", with the operator taken from the localized
            // resource string.
            return string.Format("({0} {1} {2})",
                _expr1,
                Utilities.GetLocalizedString("Expression_Operator_LessThanOrEqual"),
                _expr2);
        }

    }
}
