using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DebuggerShared.Helpers
{
    /// <summary>Walks WPF's visual tree (used to find Visual Studio's own elements, such as its status bar).</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>A node met in a breadth-first walk, with its depth (the root's depth is the one the walk starts with).</summary>
        public class TreeNode<T>
        {
            public TreeNode(T node, int depth)
            {
                Node = node;
                Depth = depth;
            }

            public T Node { get; }

            public int Depth { get; }
        }

        /// <returns>The root and its descendants, level by level, down to <paramref name="maxDepth"/> and at most
        /// <paramref name="maxNodes"/> of them.</returns>
        public static IEnumerable<TreeNode<T>> GetBreadthFirstEnumerable<T>(this T root, int rootDepth, Func<T, IEnumerable<T>> getChildren,
            int maxDepth, int maxNodes)
        {
            var pending = new Queue<TreeNode<T>>();
            pending.Enqueue(new TreeNode<T>(root, rootDepth));
            int met = 0;
            while (pending.Count > 0 && met < maxNodes)
            {
                TreeNode<T> current = pending.Dequeue();
                met++;
                yield return current;
                if (current.Depth >= maxDepth)
                {
                    continue;
                }
                foreach (T child in getChildren(current.Node))
                {
                    pending.Enqueue(new TreeNode<T>(child, current.Depth + 1));
                }
            }
        }

        /// <returns>The element's visual children of type T; with <paramref name="directOnly"/> false, all its descendants of that type.</returns>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element, bool directOnly) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T typed)
                {
                    yield return typed;
                }
                if (!directOnly)
                {
                    foreach (T descendant in child.FindVisualChildren<T>(false))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <returns>The nearest ancestor of type T, or null (<see cref="SolvaVex.Infrastructure.Common.UI.Utils.VisualTreeHelpers.TryFindParent{T}"/>).</returns>
        public static T TryFindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            return SolvaVex.Infrastructure.Common.UI.Utils.VisualTreeHelpers.TryFindParent<T>(element);
        }
    }
}
