// Stands in for System.Windows.Interactivity.Behavior (Blend SDK, not served): a behavior attached to one element.
using System;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        /// <summary>The element the behavior is attached to, or null.</summary>
        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
            {
                return;
            }
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is attached to another element already.");
            }
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException("A " + GetType().Name + " attaches to a " + _associatedType.Name + " only.");
            }
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>Called once attached: the behavior hooks into <see cref="AssociatedObject"/>.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before detaching: the behavior unhooks from <see cref="AssociatedObject"/>.</summary>
        protected virtual void OnDetaching()
        {
        }
    }
}
