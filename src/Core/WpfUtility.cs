using System.Windows;
using System.Windows.Media;

namespace VELSAZO.Editor.Core
{
    public static class WpfUtility
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual tree, or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
