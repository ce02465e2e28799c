/*
 * A ListBox whose item containers are WordItems: an item that is already a WordItem serves as its
 * own container, and any other item gets a new WordItem.
 */
using System.Windows.Controls;

namespace VELSAZO.Editor.Controls
{
    public class WordItemsPresenter : ListBox
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is WordItem);
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new WordItem();
        }

        /// <summary>
        /// Returns null when no WordItem container exists for the item.
        /// </summary>
        internal WordItem ContainerFromItem(object item)
        {
            return this.ItemContainerGenerator.ContainerFromItem(item) as WordItem;
        }
    }
}
