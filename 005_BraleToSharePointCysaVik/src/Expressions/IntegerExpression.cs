namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;

    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// A class that represents an integer value or integer variable.
    /// </summary>
    public class IntegerExpression : ExpressionBase
    {
        /// <summary>
        /// Despite the class name the value is a double, so fractions pass through.
        /// </summary>
        private double _value;
        private Context _context;
        private string _variableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerExpression" /> class.
        /// </summary>
        /// <param name="value">The value to assign to the expression.</param>
        /// <param name="context">The context for the expression evaluation.</param>
        public IntegerExpression(double value, Context context)
        {
            this._value = value;
            this._dataType = DataType.Number;
            this._context = context;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerExpression" /> class.
        /// </summary>
        /// <param name="variableName">The table field name for the expression.</param>
        /// <param name="context">The context for the expression evaluation.</param>
        public IntegerExpression(string variableName, Context context)
        {
            this._variableName = variableName;
            this._context = context;
            this._dataType = DataType.Number;
        }

        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <returns>The value of the expression.</returns>
        public override object Evaluate()
        {
            // A variable is read from the context on every call and overwrites the stored value;
            // non-numeric text throws.
            if (!string.IsNullOrEmpty(this._variableName) && !double.TryParse(this._context.FieldValues[this._variableName], out _value))
            {
                throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToInteger"));
            }

            return this._value;
        }

        /// <summary>
        /// Gets a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// The value of the expression or the name of the variable.
        /// </returns>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this._variableName))
            {
                // Variables print as the field's display name, not the raw internal name.
                return FieldCollection.GetFieldDisplayName(this._variableName, _context.DataSource, _context.UserInfoListUrl);
            }

            return this._value.ToString();
        }
    }
}
