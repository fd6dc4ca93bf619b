using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    public static class VisualTreeHelpers
    {
        /// <summary>The first element of type <typeparamref name="T"/> below <paramref name="parent"/> in the visual tree, nearest first.</summary>
        public static T FindFirstChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }

                    queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>The nearest ancestor of type <typeparamref name="T"/> of an element (visual or content element), or null.</summary>
        public static T TryFindParent<T>(this object child) where T : class
        {
            for (var current = GetParent(child as DependencyObject); current != null; current = GetParent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>The outermost ancestor of type <typeparamref name="T"/> of an element (visual or content element), or null.</summary>
        public static T TryFindTopParent<T>(this object child) where T : class
        {
            T top = null;
            for (var current = GetParent(child as DependencyObject); current != null; current = GetParent(current))
            {
                if (current is T found)
                {
                    top = found;
                }
            }

            return top;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            if (element is ContentElement contentElement)
            {
                return ContentOperations.GetParent(contentElement) ?? LogicalTreeHelper.GetParent(contentElement);
            }

            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// The elements of type <typeparamref name="T"/> among <paramref name="parent"/>'s visual children, or, when
        /// <paramref name="recursive"/>, in its whole visual subtree (depth first, in child order).
        /// </summary>
        public static List<T> FindVisualChildren<T>(DependencyObject parent, bool recursive) where T : DependencyObject
        {
            var found = new List<T>();
            AddVisualChildren(parent, recursive, found);
            return found;
        }

        private static void AddVisualChildren<T>(DependencyObject parent, bool recursive, List<T> found) where T : DependencyObject
        {
            if (parent == null)
            {
                return;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    found.Add(match);
                }

                if (recursive)
                {
                    AddVisualChildren(child, true, found);
                }
            }
        }
    }
}
