using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Linking.DocGenerator
{
    /// <summary>
    /// Defines the results from a given action
    /// </summary>
    public class ActionResultDefinition
    {
        /// <summary>
        /// The underlying result type
        /// </summary>
        public Type Type { get; set; }
        /// <summary>
        /// The variables that are returned, and can be parsed with javascript
        /// </summary>
        public List<ActionResultVariableDefinition> Variables { get; set; }
        /// <summary>
        /// Create the definition
        /// </summary>
        public ActionResultDefinition()
        {
            // Variables starts as an empty list so callers can add to it without checking for
            // null.
            this.Variables = new List<ActionResultVariableDefinition>();
        }
    }
}
