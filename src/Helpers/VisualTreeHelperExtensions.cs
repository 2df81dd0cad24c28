/*
 * Depth-first search of the WPF visual tree for the first element of type T below a parent. Each
 * child is tested before its own descendants, so a match deep under the first child wins over a
 * direct match at the second child. The parent itself is never tested.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObvoTix.Helpers
{
    public static class VisualTreeHelperExtensions
    {
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Returns null for a null parent and also when no descendant matches.
            if (parent == null)
                return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    return typedChild;
                }

                var foundInDescendant = FindChild<T>(child);
                if (foundInDescendant != null)
                {
                    return foundInDescendant;
                }
            }

            return null;
        }
    }
}
