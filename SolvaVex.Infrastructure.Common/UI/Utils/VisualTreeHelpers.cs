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
    }
}
