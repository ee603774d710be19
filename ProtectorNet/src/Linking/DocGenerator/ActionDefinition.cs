/*
 * Holds one action's documentation data (texts, its Type, support flags for fail, timeout and
 * success, category, warning, parameters and result) as settable properties.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Linking.DocGenerator
{
    public class ActionDefinition    
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Explanation { get; set; }

        public Type Type { get; set; }

        public bool SupportsFail { get; set; }

        public bool SupportsTimeOut { get; set; }

        public bool SupportsSuccess { get; set; }

        public string Category { get; set; }

        public string Warning { get; set; }

        public List<ActionParameterDefinition> Parameters { get; set; }

        public ActionResultDefinition Result { get; set; }

        public ActionDefinition()
        {
            // Starts as an empty list so callers can add parameters without a null check; Result
            // is not set here and stays null until assigned.
            Parameters = new List<ActionParameterDefinition>();
        }
    }
}
