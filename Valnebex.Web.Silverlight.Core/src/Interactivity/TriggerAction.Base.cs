using System;

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    /// <summary>
    /// Untyped base of TriggerAction&lt;T&gt;: the Interactivity trigger action constrained to the given type.
    /// </summary>
    public abstract class TriggerAction : System.Windows.Interactivity.TriggerAction
    {
        protected TriggerAction(Type associatedObjectTypeConstraint)
            : base(associatedObjectTypeConstraint)
        { }
    }
}
