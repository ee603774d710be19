using System;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    /// <summary>
    /// This attribute indicates if the decorated element can be darg and dropped or not
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CanDragDropDeviceAttribute : Attribute
    {
        private readonly bool canDragDrop;
        public CanDragDropDeviceAttribute(bool canDragDrop)
        {
            this.canDragDrop = canDragDrop;
        }
        public bool CanDragDrop { get { return this.canDragDrop; } }
        public int NamedInt { get; set; }
    }
}
