using BraleTo.SharePoint.CysaVik.Common;
using System;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class BooleanExpression : ExpressionBase
    {
        private bool _value;
        private Context _context;
        private string _variableName;

        public BooleanExpression(bool value, Context context)
        {
            _value = value;
            _dataType = Expressions.DataType.Boolean;
        }

        /// <summary>
        /// The value is resolved from the field values at evaluation time, not now.
        /// </summary>
        public BooleanExpression(string variableName, Context context)
        {
            _variableName = variableName;
            _context = context;
            _dataType = Expressions.DataType.Boolean;
        }
  
        public override object Evaluate()
        {
            //we didn't pass in a boolean in the constructor but rather the string name
            //of a field (such as Manager), so now we'd need to get the value of that field
            //dynamically
            if (!string.IsNullOrEmpty(_variableName))
            {
                // The field value must parse as "True" or "False", ignoring case. Any other value
                // throws. A successful parse overwrites _value, so the last evaluation is kept.
                if (!Boolean.TryParse(_context.FieldValues[_variableName], out _value))
                {
                    throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToBoolean"));
                }
            }

            return _value;
        }

        public override string ToString()
        {
            // A variable shows as its field's display name. A literal shows as True or False.
            if (!string.IsNullOrEmpty(_variableName))
            {
                return FieldCollection.GetFieldDisplayName(_variableName, _context.DataSource, _context.UserInfoListUrl);
            }
            else
            {
                return _value.ToString();
            }
        } 
    }
}
