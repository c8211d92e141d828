/*
 * Builds the text tokens the parser reads: a variable token such as "&var;&Number;Manager" adds a
 * header before the typed form, while a constant is just "&Number;5".
 */
namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class ExpressionBuilder
    {
        internal const string VariableTokenHeader = "&var;";

        public static string BuildVariableToken(DataType dataType, string value)
        {
            return string.Format("{0}&{1};{2}", VariableTokenHeader, dataType.ToString(), value );
        }

        public static string BuildConstantToken(DataType dataType, string value)
        {
            return string.Format("&{0};{1}", dataType, value);
        }
    }
}
