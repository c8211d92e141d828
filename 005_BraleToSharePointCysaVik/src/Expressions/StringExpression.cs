namespace BraleTo.SharePoint.CysaVik.Expressions
{
    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// A string leaf: either a variable read from the context's field values or a literal.
    /// </summary>
    public class StringExpression : ExpressionBase
    {
        private string _value;
        private Context _context;
        private string _variableName;

        /// <summary>
        /// A string literal; the value arrives with '&amp;' encoded as "&amp;amp;".
        /// </summary>
        public StringExpression(string value, Context context)
        {
            this._value = Decode(value);
            this._context = context;
            this._dataType = DataType.String;
        }

        /// <summary>
        /// A variable holding the value of the named field.
        /// </summary>
        public StringExpression(Context context, string variableName)
        {
            this._variableName = variableName;
            this._context = context;
            this._dataType = DataType.String;
        }

        /// <summary>
        /// The field's value (null when the node has none) or the literal.
        /// </summary>
        public override object Evaluate()
        {
            if (!string.IsNullOrEmpty(this._variableName))
            {
                return this._context.FieldValues == null ? null : this._context.FieldValues[this._variableName];
            }

            return this._value;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this._variableName))
            {
                return FieldCollection.GetFieldDisplayName(this._variableName, _context.DataSource, _context.UserInfoListUrl);
            }

            return "\"" + this._value + "\"";
        }
    }
}
