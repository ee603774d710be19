/*
 * Contract for an object that is attached to a DependencyObject, exposed through AssociatedObject,
 * and later detached.
 */
using System.Windows;

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    public interface IAttachedObject
    {
        void Attach(DependencyObject dependencyObject);
        void Detach();
        DependencyObject AssociatedObject { get; }
    }
}
