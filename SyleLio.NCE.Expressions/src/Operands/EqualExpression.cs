/*
 * Renders one key's values as a parenthesised OR of comparisons: integer types use ==, and strings
 * use StartsWith with a quoted value.
 */
using System.Collections.Generic;

namespace SyleLio.NCE.Expressions.Operands
{
    public class EqualExpression : BaseExpression
    {
        public EqualExpression(VariableMapping variable, List<string> values) : base(variable, values)
        {
        }

        public override string ToLinqExpression()
        {
            var expressions = new List<string>();
            foreach (string value in Values)
            {
                // Types other than these four integer types and String add no term, so the result
                // can be "()".
                switch (System.Type.GetTypeCode(Variable.VariableType))
                {
                    case System.TypeCode.Int32:
                    case System.TypeCode.UInt32:
                    case System.TypeCode.Int64:
                    case System.TypeCode.UInt64:
                        // The raw client value is written unquoted.
                        expressions.Add(Variable.DatabaseKey + " == " + value);
                        break;

                    case System.TypeCode.String:
                        expressions.Add(Variable.DatabaseKey + ".StartsWith(" + Variable.EncodeValue(value) + ")");
                        break;
                }
                
            }

            // With Values [1,2] and DatabaseKey Id, this gives "(Id == 1 || Id == 2)".
            return "(" + string.Join(" || ", expressions) + ")";
        }
    }
}
