/*
 * Turns a client filter string such as EID=1,2&CID=A into one where-clause text. The constructor
 * indexes the mappings by intermediate key. Parse splits the input on '&' and then on '='. For
 * each part it finds the key's mapping, checks every comma-separated value with that mapping's
 * validator, and builds an equality expression through BaseExpression.Parse. The rendered
 * expressions are joined with " && " in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleLio.NCE.Expressions.Operands;

namespace SyleLio.NCE.Expressions
{
    public class ExpressionParser
    {
        private readonly Dictionary<string, VariableMapping> mappings;

        private readonly char EXPRESSION_SEPERATOR = '&';
        private readonly char KEY_SEPERATOR = '=';
        private readonly char VALUE_SEPERATOR = ',';

        public ExpressionParser(List<VariableMapping> mappings)
        {
            // ToDictionary throws ArgumentException if two mappings share an IntermediateKey, and
            // lookups are case-sensitive.
            this.mappings = mappings.ToDictionary(e => e.IntermediateKey, e => e);
        }

        /// <summary>
        /// Parses an intermediate expression and returns a LinqExpression 
        /// </summary>
        /// <param name="intermediateExpression">
        /// An intermediate expression sent by the client. 
        /// Format: key={comma seperated values}{&key={comma seperated values}}
        /// Example: EID=1242,12524,1354&CID=A,B,C
        /// </param>
        public string Parse(string intermediateExpression)
        {
            // Null or empty input gives an empty string, meaning no condition, rather than an
            // error.
            if (string.IsNullOrEmpty(intermediateExpression))
            {
                return string.Empty;
            }

            // Split expression by '&'
            var expressions = new List<IExpression>();
            var tokens = intermediateExpression.Split(EXPRESSION_SEPERATOR);
            foreach (var token in tokens)
            {
                string[] eTokens = token.Split(KEY_SEPERATOR);
                // "a=b=c" splits into 3 parts and "a" into 1, so both are rejected; a trailing '&'
                // also gives an empty token that fails here.
                if (eTokens.Length != 2)
                {
                    throw new ArgumentException(string.Format("Expecting {0} to contain 2 values, recieved {1}", token, eTokens.Length));
                }

                // Get the variable mapping from intermediate key
                if (!mappings.TryGetValue(eTokens[0], out VariableMapping variable))
                {
                    throw new ArgumentException("Invalid variable key '" + eTokens[0] + "'");
                }

                // Check if the values are correct
                var values = eTokens[1].Split(VALUE_SEPERATOR);
                // Empty items, as in "EID=1,,2", reach the validator as "".
                foreach (string value in values)
                {
                    if (!variable.ValidateValue(value))
                    {
                        throw new ArgumentException("Invalid value given for variable " + variable.IntermediateKey);
                    }
                }

                expressions.Add(BaseExpression.Parse(variable, "=", values.ToList()));
            }

            // With EID mapped to Id, EID=1,2&CID=A becomes "(Id == 1 || Id == 2) && (...)".
            return string.Join(" && ", expressions.Select(e => e.ToLinqExpression()));
        }
    }
}
