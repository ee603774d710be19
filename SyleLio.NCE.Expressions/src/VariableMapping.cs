using System;

namespace SyleLio.NCE.Expressions
{
    /// <summary>
    /// Ties a client key to a database field, its value type and the check that gates its values.
    /// </summary>
    public class VariableMapping
    {
        /// <summary>
        /// Key used in the intermediate expression
        /// </summary>
        public string IntermediateKey { get; set; }

        /// <summary>
        /// Key used in the database
        /// </summary>
        public string DatabaseKey { get; set; }

        /// <summary>
        /// Variable type to be used in the where. Only Primitives are supported
        /// </summary>
        public Type VariableType { get; set; }

        /// <summary>
        /// Validate if the client value can be accepted.
        /// </summary>
        private readonly Func<string, bool> validate;

        public VariableMapping(string intermediateKey, string databaseKey, Func<string, bool> validate, Type variableType)
        {
            IntermediateKey = intermediateKey;
            DatabaseKey = databaseKey;
            this.validate = validate;
            VariableType = variableType;
        }

        /// <summary>
        /// Int32 values are emitted bare and strings are wrapped in double quotes; any other type
        /// code throws NotSupportedException.
        /// </summary>
        public string EncodeValue(string value)
        {
            TypeCode variableType = Type.GetTypeCode(VariableType);
            switch (variableType)
            {
                case TypeCode.Int32:
                    return value;

                case TypeCode.String:
                    // The value is quoted as given, so a quote character inside it is not escaped
                    // here.
                    return "\"" + value + "\"";

                default:
                    throw new NotSupportedException(string.Format("Value type {0} is not supported", Type.GetTypeCode(VariableType)));
            }
        }

        /// <summary>
        /// Throws if the mapping was built with a null check.
        /// </summary>
        public bool ValidateValue(string value)
        {
            return validate(value);
        }
    }
}
