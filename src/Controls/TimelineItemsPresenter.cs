/*
 * ListBox that uses TimelineItem as each item's container, and takes items that already are a
 * TimelineItem as their own container.
 */
using System.Windows;
using System.Windows.Controls;

namespace VELSAZO.Editor.Controls
{
    public class TimelineItemsPresenter : ListBox
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TimelineItem;
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimelineItem();
        }

        /// <summary>
        /// Returns null when no container has been generated for the item.
        /// </summary>
        internal TimelineItem ContainerFromItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item) as TimelineItem;
        }
    }
}
