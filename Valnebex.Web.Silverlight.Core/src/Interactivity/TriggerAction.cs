/*
 * Typed base for the actions above. It passes T to the Interactivity TriggerAction constructor, so
 * the base rejects attachment to an element that is not a T, and it exposes AssociatedObject
 * already cast to T.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    public abstract class TriggerAction<T> : TriggerAction where T : FrameworkElement
    {
        #region Constructor

        protected TriggerAction()
            : base(typeof(T))
        { }

        #endregion

        #region Protected Properties

        protected new T AssociatedObject
        {
            // Returns null before the action is attached. After attachment the base type
            // constraint ensures the cast succeeds.
            get { return (T)base.AssociatedObject; }
        }

        /// <summary>
        /// Sealed so that derived actions cannot widen the constraint set from T in the
        /// constructor.
        /// </summary>
        protected sealed override Type AssociatedObjectTypeConstraint
        {
            get
            {
                return base.AssociatedObjectTypeConstraint;
            }
        }
        #endregion
    }
}
