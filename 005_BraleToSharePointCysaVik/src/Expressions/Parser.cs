/*
 * Turns a prefix-notation token string into a tree of expressions. The split tokens form one list
 * that the recursive parse methods consume from the front. An operator takes the next two complete
 * subexpressions as its operands, and any other token becomes a typed constant or variable leaf.
 * Static helpers read the data type or the variable names back out of token text without building
 * a tree.
 */
using BraleTo.SharePoint.CysaVik.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class Parser
    {
        private Context _context;

        public Parser(Context context)
        {
            _context = context;
        }

        public ExpressionBase Parse(string polish)
        {
            List<string> symbols = ExpressionBase.SplitSymbols(polish);
            return this.ParseNextExpression(symbols);
        }

        /// <summary>
        /// Removes the tokens it uses from the shared list, so after a call the list starts at the
        /// next sibling expression; an empty list throws from the indexer.
        /// </summary>
        public ExpressionBase ParseNextExpression(List<string> symbols)
        {
            if (Operators.IsOperator(symbols[0]))
            {
                return this.ParseNonTerminalExpression(symbols);
            }
            else
            {
                string val;
                string dataTypeString;
                var result = this.IsVariable(symbols[0]);
                int index;

                // A variable token carries an extra "&var;" header, so that part is cut off first
                // to leave the same "&type;value" shape as a constant.
                if (result)
                {
                    index = symbols[0].IndexOf(";");
                    dataTypeString = symbols[0].Substring(index + 1);
                }
                else
                {
                    dataTypeString = symbols[0];
                }

                // For "&Number;5" the semicolon is at index 7, giving data type "Number" and value
                // "5"; for a variable the value is the field name.
                index = dataTypeString.IndexOf(";");
                string dataType = dataTypeString.Substring(1, index - 1);
                val = dataTypeString.Substring(index + 1);
                
                symbols.RemoveAt(0);
                return ExpressionFactory.CreateExpression(val, dataType, result, _context);
            }           
        }

        private bool IsVariable(string value)
        {
            int index = value.IndexOf(";");
            string header = value.Substring(0, index + 1);

            if (header.Equals(ExpressionBuilder.VariableTokenHeader, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private ExpressionBase ParseNonTerminalExpression(List<string> symbols)
        {
            string op = symbols[0];
            symbols.RemoveAt(0);
            // Left is parsed before right and consumes its whole subtree, so right starts at the
            // correct token.
            ExpressionBase left = this.ParseNextExpression(symbols);
            ExpressionBase right = this.ParseNextExpression(symbols);
            return ExpressionFactory.CreateExpression(op, left, right, _context);
        }

        internal static DataType ExtractDataTypeFromVariable(string property)
        {
            // Skips to the second ampersand, so "&var;&DateTime;Created" yields "DateTime"; fewer
            // than two ampersands, or no semicolon after the second, gives None.
            int startIndex = property.IndexOf("&");
            if (startIndex > -1)
            {
                startIndex = property.IndexOf("&", startIndex + 1);
                if (startIndex > -1)
                {
                    int endIndex = property.IndexOf(";", startIndex);
                    if (endIndex > -1)
                    {
                        string dataType = property.Substring(startIndex + 1, endIndex - startIndex - 1);
                        return dataType.ToDataType();
                    }
                }
            }

            return DataType.None;
        }

        internal static IEnumerable<string> ExtractVariableNames(string polishExpr)
        {
            List<string> symbols = ExpressionBase.SplitSymbols(polishExpr);
            var variableNames = from token in symbols
                   where token.StartsWith(ExpressionBuilder.VariableTokenHeader)
                   select ExtractVariableNameFromToken(token);

            return variableNames;
        }

        private static string ExtractVariableNameFromToken(string token)
        {
            // Returns the text after the second semicolon, e.g. "Manager" from
            // "&var;&Number;Manager", or an empty string when there are fewer than two semicolons.
            int index = token.IndexOf(";");
            if (index > -1)
            {
                index = token.IndexOf(";", index + 1);
                if (index > -1)
                {
                    return token.Substring(index + 1);
                }
            }

            return string.Empty;
        }
    }
}
