/*
 * Marks a field, at most once, with a color code string that readers fetch from ColorHex.
 */
using System;


namespace ProtectorNet
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited = true)]
    public class MappedToColorAttribute : Attribute
    {
        public string ColorHex { get; set; }

        public MappedToColorAttribute(string colorCode)
        {
            this.ColorHex = colorCode;
        }
    }
}
