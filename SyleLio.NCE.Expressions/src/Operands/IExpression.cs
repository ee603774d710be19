/*
 * Contract for one parsed key's condition: mapping, raw values, rendered clause text.
 */
using System.Collections.Generic;

namespace SyleLio.NCE.Expressions.Operands
{
    public interface IExpression
    {
        VariableMapping Variable { get; }
        List<string> Values { get; }
        string ToLinqExpression();
    }
}
