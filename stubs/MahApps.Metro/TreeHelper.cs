// Stand-in for MahApps.Metro's TreeHelper: finds a descendant in the visual tree by type and Name.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>
        /// Depth-first search below parent for the first T whose Name is childName (any T when
        /// childName is null or empty). Returns null when nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return (T)child;
                T found = FindChild<T>(child, childName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
