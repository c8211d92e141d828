namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;
    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// NotEqualsTo (&#38;ne;) relational expression.
    /// </summary>
    /// <example>(right &#38;ne; wrong)</example>    
    /// <example>("right" &#38;ne; "wrong")</example>    
    /// <example>(&#38;var;a &#38;ne; &#38;var;b)</example>    
    /// <example>(3.1 &#38;ne; 3.14)</example>    
    public class NotEqualToExpression : ExpressionBase
    {
        /// <summary>
        /// Both operands are fixed at construction, and each call to Evaluate evaluates them again.
        /// </summary>
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotEqualToExpression"/> class.
        /// </summary>
        /// <param name="expr1">Left-hand expression.</param>
        /// <param name="expr2">Right-hand expression.</param>
        /// <param name="Context">Information used for evaluation.</param>
        public NotEqualToExpression(ExpressionBase expr1, ExpressionBase expr2, Context Context)
        {
            _expr1 = expr1;
            _expr2 = expr2;
            _context = Context;
            // The result of this comparison is always typed as Boolean, whatever the operand types
            // are.
            _dataType = DataType.Boolean;
        }

        /// <summary>
        /// Performs an evaluation and gets the result.
        /// </summary>
        /// <returns>The result of the evaluation.</returns>
        public override object Evaluate()
        {
            // Both sides are evaluated before the types are checked, so any side effects or
            // exceptions from the operands happen even when the types differ.
            object l = _expr1.Evaluate();
            object r = _expr2.Evaluate();

            // No conversion is made between types, so comparing a Number with a String throws
            // InvalidCastException instead of returning true.
            if (_expr1.DataType != _expr2.DataType)
            {
                throw new InvalidCastException();
            }
            else if (l == null && r == null)
            {
                // Two nulls count as equal, so the result is "not unequal".
                return false;
            }
            else if (l == null || r == null)
            {
                // Exactly one null means the operands differ.
                return true;
            }
            else
            {
                switch (_expr1.DataType)
                {
                    case DataType.DateTime:
                        return !((DateTime)l).Equals((DateTime)r);

                    case DataType.Number:
                        // Doubles are compared exactly, so 3.1 and 3.14 are unequal, and tiny
                        // rounding differences also count as unequal.
                        return !((double)l).Equals((double)r);

                    case DataType.String:
                        // Strings compare without regard to case, so "Right" and "right" are equal
                        // and give false.
                        return !((string)l).Equals((string)r, StringComparison.OrdinalIgnoreCase);

                    case DataType.Boolean:
                        return !((bool)l).Equals((bool)r);

                    // DataType.None gives null, not a bool, so callers must allow for a null
                    // result.
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        /// <returns>The expression.</returns>
        public override string ToString()
        {
            return String.Format("({0} {1} {2})", _expr1, Utilities.GetLocalizedString("Expression_Operator_IsNotEqulTo"), _expr2);
        }
    }
}
