namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using System;
    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// A DateTime literal.
    /// </summary>
    public class DateTimeExpression : ExpressionBase
    {
        private DateTime _value;
        /// <summary>
        /// Keeps the field values and data-source details needed to resolve and display a named
        /// variable.
        /// </summary>
        private Context _context;
        private string _variableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeExpression"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        public DateTimeExpression(DateTime value, Context context)
        {
            _value = value;
            _dataType = DataType.DateTime;
            _context = context;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeExpression"/> class.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="context">The context.</param>
        public DateTimeExpression(string variableName, Context context)
        {
            _variableName = variableName;
            _context = context;
            _dataType = DataType.DateTime;
        }

        /// <summary>
        /// Evaluates this expression and returns its <code>DateTime</code> value.
        /// </summary>
        /// <returns></returns>
        public override object Evaluate()
        {
            // A variable-bound expression parses the field on each call and overwrites _value, so
            // the last evaluation is what ToString shows afterwards only for literals.
            if (!string.IsNullOrEmpty(_variableName))
            {
                // Parsing uses the current culture; a missing or unparsable value raises
                // InvalidCastException with a localized message.
                if (!DateTime.TryParse(_context.FieldValues[_variableName], out _value))
                {
                    throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToDateTime"));
                }
            }

            return _value;
        }

        /// <summary>
        /// Displays a textual representation of this node in the expression tree.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_variableName))
            {
                // Variables are shown by their field display name rather than the internal name.
                return FieldCollection.GetFieldDisplayName(_variableName, _context.DataSource, _context.UserInfoListUrl);
            }

            return "\"" + _value.ToString() + "\"";
        }
    }
}
