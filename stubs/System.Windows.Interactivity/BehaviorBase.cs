// Stands in for System.Windows.Interactivity's Behavior (Blend's behaviors, which no registry serves): the untyped
// base that a BehaviorCollection holds; it attaches to one WPF object of its type, and detaches from it.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        protected virtual Type AssociatedType => typeof(DependencyObject);

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }
            if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"The behavior attaches only to a {AssociatedType.Name}.");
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

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
