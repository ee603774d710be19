using System;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Alarms
{
    /// <summary>
    /// The text shown to the user for an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
