using System;
using System.Collections.Generic;
using SyleLio.NCE.Expressions;
using Xunit;

namespace SyleLio.NCE.Expressions.Tests
{
    public class ExpressionParserTests
    {
        private static ExpressionParser NewParser()
        {
            return new ExpressionParser(new List<VariableMapping>
            {
                new VariableMapping("EID", "EventId", v => int.TryParse(v, out _), typeof(int)),
                new VariableMapping("CID", "Code", v => v.Length > 0, typeof(string))
            });
        }

        [Fact]
        public void Parse_TwoKeysWithSeveralValues_JoinsClauses()
        {
            string result = NewParser().Parse("EID=1,2&CID=A,B");

            Assert.Equal("(EventId == 1 || EventId == 2) && (Code.StartsWith(\"A\") || Code.StartsWith(\"B\"))", result);
        }

        [Theory]
        [InlineData("XID=1")]
        [InlineData("EID")]
        [InlineData("EID=1,x")]
        public void Parse_UnknownKeyMissingEqualsOrRefusedValue_Throws(string expression)
        {
            Assert.Throws<ArgumentException>(() => NewParser().Parse(expression));
        }
    }
}
