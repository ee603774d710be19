using System;

namespace Valnebex.Web.Silverlight.Core.Presentation
{
    /// <summary>
    /// Names the resource key of the DataTemplate that shows the marked view model or device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DataTemplateAttribute : Attribute
    {
        public DataTemplateAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }

    /// <summary>
    /// Names the resource key of the DataTemplate of the controller (PTZ, playback) shown over the marked device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ControllerDataTemplateAttribute : Attribute
    {
        public ControllerDataTemplateAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
