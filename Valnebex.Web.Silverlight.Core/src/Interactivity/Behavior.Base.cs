using System;

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
  /// <summary>
  /// Untyped base of Behavior&lt;T&gt;: the Interactivity behavior constrained to the given type.
  /// </summary>
  public abstract class Behavior : System.Windows.Interactivity.Behavior
  {
    protected Behavior(Type associatedType)
      : base(associatedType)
    {
    }
  }
}
