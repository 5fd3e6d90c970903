using System.Windows;
using System.Windows.Media;

namespace RalleRa
{
    public static partial class ScrollViewerHelper
    {
        /// <summary>
        /// The first T in the visual tree below element, searched depth first; null when there is
        /// none.
        /// </summary>
        public static T FindDescendant<T>(DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? FindDescendant<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}
