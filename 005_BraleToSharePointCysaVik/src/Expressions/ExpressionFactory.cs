/*
 * Builds the nodes of a condition expression tree. One overload makes a leaf from a value and its
 * type name, either as a variable or as a parsed literal. The other joins two nodes that are
 * already built under an operator token. Every node receives the Context passed in. An
 * unrecognized type, an unparsable literal or an unknown token raises an exception instead of
 * returning null.
 */
using System;
using BraleTo.SharePoint.CysaVik.Common;
using System.Globalization;


namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public static class ExpressionFactory
    {
        /// <summary>
        /// When isVariable is true, the raw text is passed to the expression unparsed. Otherwise it
        /// is parsed here into a typed literal of the mapped DataType.
        /// </summary>
        public static ExpressionBase CreateExpression(string realValue, string type, bool isVariable, Context _context)
        {
            // Convert the specified type into DataType enumeration
            DataType dataType = type.ToDataType();

            // If there is a problem in DataType conversion, raise an exception
            if (dataType == DataType.None)
                throw new InvalidOperationException(
                    String.Format(CultureInfo.CurrentCulture, Utilities.GetLocalizedString("Expression_CouldNotRecognizeDataType"), type));

            switch (dataType)
            {
                // The value is denoting an integer
                case DataType.Number:
                    if (isVariable)
                        return new IntegerExpression(realValue, _context);
                    double intValue;
                    // Numbers are parsed with the invariant culture and the Float style, so '3.5'
                    // and '1e3' succeed whatever the server culture is. '1,000' fails and throws
                    // InvalidCastException. The parsed double is passed to IntegerExpression
                    // without rounding.
                    if (double.TryParse(realValue, NumberStyles.Float, CultureInfo.InvariantCulture, out intValue))                    
                        return new IntegerExpression(intValue, _context);                    
                    else
                        throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToInteger"));                    
                // The value is denoting boolean
                case DataType.Boolean:
                    if (isVariable)
                        return new BooleanExpression(realValue, _context);
                    bool boolValue;
                    // bool.TryParse accepts only 'true' or 'false' in any letter case, so '1' or
                    // 'yes' throws InvalidCastException.
                    if (bool.TryParse(realValue, out boolValue))                    
                        return new BooleanExpression(boolValue, _context);                    
                    else
                        throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToBoolean"));
                // The value is denoting string
                case DataType.String:
                    // Variable and literal strings pass the same two arguments in swapped order,
                    // and the order selects a different constructor.
                    if (isVariable)
                        return new StringExpression(_context, realValue);
                    else
                        return new StringExpression(realValue, _context);
                // The value is denoting date    
                case DataType.DateTime:
                    if (isVariable)
                        return new DateTimeExpression(realValue, _context);
                    DateTime dateValue;
                    // Unlike numbers, dates are parsed with the current culture, so the day and
                    // month order of the text follows the server's culture.
                    if (DateTime.TryParse(realValue, out dateValue))                    
                        return new DateTimeExpression(dateValue, _context);                    
                    else
                        throw new InvalidCastException(Utilities.GetLocalizedString("Expression_Msg_CouldNotConvertToDateTime"));

                // If the type is not defined, report error.
                case DataType.None:
                default:
                    string message = string.Format(CultureInfo.CurrentCulture, Utilities.GetLocalizedString("Expression_Msg_CouldNotParseDataType"), type, realValue);

                    throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Lower-cases the token first, so '&amp;GT;' selects GreaterThanExpression just as
        /// '&amp;gt;' does. expr1 and expr2 are passed to the node in that order, and an unknown
        /// token is reported in its lower-cased form.
        /// </summary>
        public static ExpressionBase CreateExpression(string symbol, ExpressionBase expr1, ExpressionBase expr2, Context _context)
        {
            symbol = symbol.ToLower();
            switch (symbol)
            {
                case "&and;": return new AndExpression(expr1, expr2, _context);
                case "&bw;": return new BeginsWithExpression(expr1, expr2, _context);
                case "&cn;": return new ContainsExpression(expr1, expr2, _context);
                case "&eq;": return new EqualToExpression(expr1, expr2, _context);
                case "&gt;": return new GreaterThanExpression(expr1, expr2, _context);
                case "&ge;": return new GreaterThanOrEqualsToExpression(expr1, expr2, _context);
                case "&lt;": return new LessThanExpression(expr1, expr2, _context);
                case "&le;": return new LessThanOrEqualsToExpression(expr1, expr2, _context);
                case "&ne;": return new NotEqualToExpression(expr1, expr2, _context);
                case "&or;": return new OrExpression(expr1, expr2, _context);
                default:
                    string message = string.Format("Invalid Symbol ({0})", symbol);
                    throw new InvalidOperationException(message);
            }
        }
    }
}
