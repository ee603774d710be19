/*
 * Typed base for behaviors: passes typeof(T) to the non-generic Behavior and exposes its
 * AssociatedObject cast to T.
 */
using System.Windows;


namespace Valnebex.Web.Silverlight.Core.Interactivity
{
  public abstract class Behavior<T> : Behavior where T : FrameworkElement
  {
    protected Behavior()
      : base(typeof(T))
    {
    }

    protected T AssociatedObject
    {
      get
      {
        return (T)base.AssociatedObject;
      }
    }
  }
}
