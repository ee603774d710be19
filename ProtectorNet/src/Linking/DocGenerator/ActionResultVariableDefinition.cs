using System;

namespace ProtectorNet.Linking.DocGenerator
{
    /// <summary>
    /// Defines an Individual Action Result Variable Definition
    /// </summary>
    public class ActionResultVariableDefinition
    {
        /// <summary>
        /// The name of the property
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Long description of the property.
        /// </summary>
        public String Description { get; set; }
        /// <summary>
        /// The Javascript Type - bool, number, string, string[] ...
        /// </summary>
        public String Type { get; set; }
    }
}
