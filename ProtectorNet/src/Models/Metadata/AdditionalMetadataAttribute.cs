// Stands in for System.Web.Mvc.AdditionalMetadataAttribute of ASP.NET MVC, which no registry here
// serves: it only carries a name and a value for a view template to read.
using System;

namespace ProtectorNet.Models.Metadata
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class AdditionalMetadataAttribute : Attribute
    {
        public AdditionalMetadataAttribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
