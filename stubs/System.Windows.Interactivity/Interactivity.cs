// Stands in for System.Windows.Interactivity (Blend SDK): TriggerAction, TriggerAction<T> and
// Behavior, attached to one object (of the type they are constrained to) and detached again.
namespace System.Windows.Interactivity
{
    /// <summary>What trigger actions and behaviors share: the object they are attached to.</summary>
    public abstract class AttachedObjectBase : DependencyObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        protected AttachedObjectBase(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        protected virtual Type AssociatedObjectTypeConstraint
        {
            get { return _associatedType; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject) return;
            if (_associatedObject != null)
                throw new InvalidOperationException(this.GetType().Name + " is already attached to another object.");
            if (dependencyObject != null && !this.AssociatedObjectTypeConstraint.IsAssignableFrom(dependencyObject.GetType()))
                throw new InvalidOperationException(this.GetType().Name + " can only be attached to " + this.AssociatedObjectTypeConstraint.Name + ".");
            _associatedObject = dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class TriggerAction : AttachedObjectBase
    {
        protected TriggerAction(Type associatedObjectTypeConstraint)
            : base(associatedObjectTypeConstraint)
        {
        }

        /// <summary>Runs the action, as its trigger does when it fires.</summary>
        public void CallInvoke(object parameter)
        {
            // Blend's TriggerAction also checks IsEnabled; there is no such flag here, so an
            // attached action always runs.
            if (this.AssociatedObject != null)
                this.Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class Behavior : AttachedObjectBase
    {
        protected Behavior(Type associatedType)
            : base(associatedType)
        {
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
