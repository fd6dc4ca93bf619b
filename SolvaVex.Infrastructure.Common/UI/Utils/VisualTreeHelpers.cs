using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    /// <summary>Finds elements above or below an element in the WPF tree.</summary>
    public static class VisualTreeHelpers
    {
        /// <summary>The nearest ancestor of type <typeparamref name="T"/>; null when there is none.</summary>
        public static T TryFindParent<T>(object child) where T : DependencyObject
        {
            for (var parent = GetParent(child as DependencyObject); parent != null; parent = GetParent(parent))
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }

        /// <summary>The farthest ancestor of type <typeparamref name="T"/>; null when there is none.</summary>
        public static T TryFindTopParent<T>(object child) where T : DependencyObject
        {
            T top = null;
            for (var parent = GetParent(child as DependencyObject); parent != null; parent = GetParent(parent))
            {
                if (parent is T found)
                    top = found;
            }
            return top;
        }

        /// <summary>The first descendant of type <typeparamref name="T"/>, depth first; null when there is none.</summary>
        public static T FindFirstChild<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in FindVisualChildren<T>(parent, true))
                return child;
            return null;
        }

        /// <summary>The children of type <typeparamref name="T"/>: the whole subtree when <paramref name="recursive"/>, else the direct children.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent, bool recursive) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                if (!recursive)
                    continue;
                foreach (var descendant in FindVisualChildren<T>(child, true))
                    yield return descendant;
            }
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
                return null;
            if (child is Visual || child is Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
