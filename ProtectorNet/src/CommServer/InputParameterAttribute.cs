/*
 * Marks a property with a parameter type and a serialization order number. It can be applied to
 * properties only, and both values can be changed after construction.
 */
using System;

namespace ProtectorNet.CommServer
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InputParameterAttribute : Attribute
    {
        public InputParameterAttribute(Type paramaterType, Int32 order)
        {
            this.ParamaterType = paramaterType;
            this.SerializationOrder = order;
        }

        public Type ParamaterType { get; set; }
        public Int32 SerializationOrder { get; set; }
    }
}
