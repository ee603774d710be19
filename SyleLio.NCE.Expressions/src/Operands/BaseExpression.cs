using System;
using System.Collections.Generic;

namespace SyleLio.NCE.Expressions.Operands
{
    /// <summary>
    /// Base expression. All expression data structures extend this class
    /// </summary>
    public abstract class BaseExpression : IExpression
    {
        public VariableMapping Variable { get; protected set; }
        public List<string> Values { get; protected set; }
        public abstract string ToLinqExpression();

        /// <summary>
        /// Stores the mapping and the values list as passed; the list is not copied.
        /// </summary>
        public BaseExpression(VariableMapping variable, List<string> values)
        {
            Variable = variable;
            Values = values;
        }

        /// <summary>
        /// Factory method to parse a line for corresponding linq expressions
        /// </summary>
        public static IExpression Parse(VariableMapping variable, string operand, List<string> values)
        {
            // Only "=" yields an expression; any other operand throws ArgumentException naming the
            // key.
            if (operand == "=")
            {
                return new EqualExpression(variable, values);
            }

            // Only = operand is supported for now
            throw new ArgumentException("Invalid operand $" + operand + " given for " + variable.IntermediateKey);
        }
    }
}
