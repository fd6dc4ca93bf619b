// Stands in for System.Windows.Interactivity (Blend's behaviors), which no registry serves:
// a behavior attaches to one WPF object, and detaches from it, calling OnAttached and OnDetaching.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;

        protected override Type AssociatedType => typeof(T);
    }
}
