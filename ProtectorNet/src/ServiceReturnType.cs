using System;

namespace ProtectorNet
{
    /// <summary>
    /// This attribute is used by the client to determine the return type of a command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public class ServiceReturnType : Attribute
    {
        /// <summary>
        /// Expected type of a successful result.
        /// </summary>
        public Type ReturnType { get; set; }

        /// <summary>
        /// Possible error types; when the two-argument constructor is given none, this is an empty
        /// array, while the parameterless constructor leaves it null.
        /// </summary>
        public Type[] ErrorTypes { get; set; }

        public ServiceReturnType()
        {
        }

        public ServiceReturnType(Type returnType, params Type[] errorTypes)
        {
            ReturnType = returnType;
            ErrorTypes = errorTypes;
        }
    }
}
