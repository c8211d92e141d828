namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;

    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// A class to handle boolean 'or' operations.
    /// </summary>
    public class OrExpression : ExpressionBase
    {
        private ExpressionBase _expr1;
        private ExpressionBase _expr2;
        private Context _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrExpression"/> class.
        /// </summary>
        /// <param name="expr1">The first subexpression to check.</param>
        /// <param name="expr2">The second subexpression to check.</param>
        /// <param name="context">The context used to evaluate whether the criteria are met.</param>
        public OrExpression(ExpressionBase expr1, ExpressionBase expr2, Context context)
        {
            this._expr1 = expr1;
            this._expr2 = expr2;
            this._context = context;
            this._dataType = DataType.Boolean;
        }

        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <returns>The boolean disjunction of the subexpressions.</returns>
        /// <exception cref="InvalidCastException">Raised if the datatypes cannot be handled.</exception>
        public override object Evaluate()
        {
            // Both sides are always evaluated, with no short circuit, so errors from the second
            // side still surface.
            object eval1 = this._expr1.Evaluate();
            object eval2 = this._expr2.Evaluate();

            // Mismatched operand types throw before any null check.
            if (this._expr1.DataType != this._expr2.DataType)
            {
                throw new InvalidCastException();
            }

            // A null operand makes the result false instead of null.
            if (eval1 == null || eval2 == null)
            {
                return false;
            }

            switch (this._expr1.DataType)
            {
                case DataType.None:
                case DataType.Number:
                case DataType.String:
                case DataType.DateTime:
                    {
                        // Non-boolean operands give null, which callers must treat as neither true
                        // nor false.
                        return null;
                    }

                case DataType.Boolean:
                    {
                        return (bool)eval1 || (bool)eval2;
                    }
            }

            return null;
        }

        /// <summary>
        /// Gets a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The operator word is localized and lowered, for example (A or B).
            return string.Format("({0} {1} {2})", this._expr1, Utilities.GetLocalizedString("Expression_Operator_Or").ToLower(), this._expr2);
        }
    }
}
