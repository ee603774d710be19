using System;
using System.Collections.Generic;

namespace ProtectorNet.Linking.DocGenerator
{
    /// <summary>
    /// Used for documenting action plan actions
    /// </summary>
    public class ActionParameterDefinition
    {
        /// <summary>
        /// The name of the parameter
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Short description of the parameter
        /// </summary>
        public String Description { get; set; }
        /// <summary>
        /// Long explanation of the parameter
        /// </summary>
        public String Explanation { get; set; }
        /// <summary>
        /// True if required, false otherwise
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Text, integer, decimal, multitext, boolean
        /// </summary>
        public String Type { get; set; }
        /// <summary>
        /// Min length of input, if relevant
        /// </summary>
        public int? Min { get; set; }
        /// <summary>
        /// Max length of input, if relevant
        /// </summary>
        public int? Max { get; set; }
        /// <summary>
        /// UI Hints for rendering optional fields
        /// </summary>
        public List<String> UIHints { get; set; }
        /// <summary>
        /// Default value for the property.
        /// </summary>
        public object DefaultValue { get; set; }
        /// <summary>
        /// Place holder value for the parameter
        /// </summary>
        public String PlaceHolder { get; set; }
        /// <summary>
        /// 0-N priority sorting, lower numbers first
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// True if this is visible, false if not
        /// </summary>
        public bool Visible { get; set; }
    }
}
