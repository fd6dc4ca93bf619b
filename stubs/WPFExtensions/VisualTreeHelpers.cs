// Stands in for WPFExtensions (a WPF helper library): the visual tree helper that 010's embedded editor calls.
using System.Windows;
using System.Windows.Media;

namespace WPFExtensions.Helpers
{
    public static class VisualTreeHelpers
    {
        /// <returns>The nearest ancestor of the element (in the visual tree, else the logical one) of type T, or null.</returns>
        public static T GetAncestorOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return (T)parent;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(element);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
