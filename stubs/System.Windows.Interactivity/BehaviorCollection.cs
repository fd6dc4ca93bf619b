// Stands in for System.Windows.Interactivity's BehaviorCollection (Blend's behaviors, which no registry serves):
// the behaviors of one WPF object; each behavior added is attached to that object, each one removed is detached.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            if (Contains(item))
            {
                throw new InvalidOperationException("The behavior is already in the collection.");
            }
            item.Attach(owner);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            item.Attach(owner);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
            {
                behavior.Detach();
            }
            base.ClearItems();
        }
    }
}
