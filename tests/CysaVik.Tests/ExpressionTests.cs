/*
 * Checks the prefix-notation filter language by joining operator, variable and constant tokens
 * with a separator, parsing the string with a Parser bound to a Context that holds one node's
 * field values, and asserting what evaluation returns. Operands come from ExpressionBuilder's
 * token helpers, so the tests follow whatever token format the product builds. Field names are
 * looked up case-insensitively because the value collection uses OrdinalIgnoreCase, so
 * "department" finds "Department". The cases cover chained and/or conditions, case-insensitive
 * string operators, decimal numbers, missing values, type checks per operator, and the exceptions
 * raised when types or values don't match.
 */
using System;
using System.Collections.Specialized;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Expressions;
using Xunit;

namespace CysaVik.Tests
{
    /// <summary>The filter expression language: prefix notation parsed and evaluated against a node's values.</summary>
    public class ExpressionTests
    {
        /// <summary>
        /// Tokens in a polish string are separated by this HTML entity, not by spaces.
        /// </summary>
        private const string Sep = "&nbsp;";

        /// <summary>
        /// nameValues is read as name, value pairs, so ("Level", "3") adds one field; with no
        /// arguments the node has no values at all.
        /// </summary>
        private static object Evaluate(string polish, params string[] nameValues)
        {
            NameValueCollection values = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                values.Add(nameValues[i], nameValues[i + 1]);
            }
            Context context = new Context { DataType = DataType.Boolean, DataSource = UserDataSource.UserProfile, FieldValues = values };
            return new Parser(context).Parse(polish).Evaluate();
        }

        /// <summary>
        /// These two helpers build tokens through ExpressionBuilder, the same way the product does,
        /// instead of hand-writing the token syntax.
        /// </summary>
        private static string Var(DataType type, string name) { return ExpressionBuilder.BuildVariableToken(type, name); }

        private static string Const(DataType type, string value) { return ExpressionBuilder.BuildConstantToken(type, value); }

        [Fact]
        public void ChainedConditionEvaluatesAgainstTheNodesValues()
        {
            // (department = "IT") and (level > 2), as the manage-people page chains them
            string polish = "&and;" + Sep + "&eq;" + Sep + Var(DataType.String, "department") + Sep + Const(DataType.String, "it")
                + Sep + "&gt;" + Sep + Var(DataType.Number, "level") + Sep + Const(DataType.Number, "2");

            // Department "IT" equals "it" regardless of case and 3 > 2, so the result is true; a
            // level of 2 fails the strict greater-than, and HR fails the equality even though 5 >
            // 2.
            Assert.Equal(true, Evaluate(polish, "Department", "IT", "Level", "3"));
            Assert.Equal(false, Evaluate(polish, "Department", "IT", "Level", "2"));
            Assert.Equal(false, Evaluate(polish, "Department", "HR", "Level", "5"));
        }

        [Theory]
        [InlineData("&bw;", "Chief Executive", "chief", true)]
        [InlineData("&bw;", "Chief Executive", "exec", false)]
        [InlineData("&cn;", "Chief Executive", "EXEC", true)]
        [InlineData("&ne;", "Chief Executive", "chief executive", false)]
        public void StringOperatorsIgnoreCase(string op, string value, string literal, bool expected)
        {
            // "chief" begins "Chief Executive" regardless of case, but "exec" only occurs inside
            // it, so &bw; fails; &cn; finds "EXEC"; &ne; is false because the two strings are
            // equal once case is ignored.
            string polish = op + Sep + Var(DataType.String, "title") + Sep + Const(DataType.String, literal);
            Assert.Equal(expected, Evaluate(polish, "Title", value));
        }

        [Fact]
        public void OrIsTrueWhenEitherSideIs()
        {
            string polish = "&or;" + Sep + "&eq;" + Sep + Var(DataType.String, "department") + Sep + Const(DataType.String, "HR")
                + Sep + "&eq;" + Sep + Var(DataType.String, "department") + Sep + Const(DataType.String, "IT");

            // IT matches the second equality, so &or; gives true; Board matches neither side.
            Assert.Equal(true, Evaluate(polish, "Department", "IT"));
            Assert.Equal(false, Evaluate(polish, "Department", "Board"));
        }

        [Fact]
        public void LiteralAmpersandIsDecoded()
        {
            // The literal goes through ExpressionBase.Encode before it is joined, and the test
            // asserts that the parsed constant equals the raw "R&D" value.
            string polish = "&eq;" + Sep + Var(DataType.String, "department") + Sep + Const(DataType.String, ExpressionBase.Encode("R&D"));
            Assert.Equal(true, Evaluate(polish, "Department", "R&D"));
        }

        [Fact]
        public void NumberLiteralsMayHaveDecimals()
        {
            string polish = "&ge;" + Sep + Var(DataType.Number, "score") + Sep + Const(DataType.Number, "3.5");
            // 3.75 >= 3.5 holds; 3.25 is below 3.5, so the result is false.
            Assert.Equal(true, Evaluate(polish, "Score", "3.75"));
            Assert.Equal(false, Evaluate(polish, "Score", "3.25"));
        }

        [Fact]
        public void MissingStringValueMatchesNothing()
        {
            string polish = "&cn;" + Sep + Var(DataType.String, "office") + Sep + Const(DataType.String, "x");
            // No field values are passed, and the test pins that a missing office value makes &cn;
            // false rather than throwing.
            Assert.Equal(false, Evaluate(polish));
        }

        [Fact]
        public void ComparingDifferentTypesIsRefused()
        {
            string polish = "&eq;" + Sep + Var(DataType.Number, "level") + Sep + Const(DataType.String, "3");
            // A Number variable compared with a String constant must throw InvalidCastException,
            // even though both hold "3".
            Assert.Throws<InvalidCastException>(() => Evaluate(polish, "Level", "3"));
        }

        [Fact]
        public void LiteralThatIsNotOfItsTypeIsRefused()
        {
            string polish = "&gt;" + Sep + Var(DataType.Number, "level") + Sep + Const(DataType.Number, "three");
            Assert.Throws<InvalidCastException>(() => Evaluate(polish, "Level", "3"));
        }

        [Fact]
        public void VariableThatIsNotOfItsTypeIsRefusedAtEvaluation()
        {
            string polish = "&gt;" + Sep + Var(DataType.Number, "level") + Sep + Const(DataType.Number, "2");
            // The constant 2 is a valid number, so only the field value "senior" can fail the
            // conversion.
            Assert.Throws<InvalidCastException>(() => Evaluate(polish, "Level", "senior"));
        }

        [Fact]
        public void UnknownOperatorIsRefused()
        {
            string polish = "&xx;" + Sep + Var(DataType.Number, "level") + Sep + Const(DataType.Number, "2");
            // ThrowsAny accepts any exception type, so this test pins only that "&xx;" is refused.
            Assert.ThrowsAny<Exception>(() => Evaluate(polish, "Level", "3"));
        }

        [Theory]
        [InlineData("&gt;", DataType.String, false)]
        [InlineData("&gt;", DataType.DateTime, true)]
        [InlineData("&cn;", DataType.Number, false)]
        [InlineData("&or;", DataType.Boolean, true)]
        [InlineData("&eq;", DataType.Boolean, true)]
        public void OperatorsAllowOnlyTheirTypes(string op, DataType type, bool expected)
        {
            // Asks the compatibility check directly, without parsing: &gt; is accepted for
            // DateTime but not for String, &cn; is refused for Number, and &or; and &eq; are
            // accepted for Boolean.
            Assert.Equal(expected, ExpressionBase.IsOperationCompatible(type, op));
        }
    }
}
