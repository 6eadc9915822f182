/*
 * A list box that wraps each generated item in a ListBoxItemLeftClickOnly container, so only
 * left-button presses change the selection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Brivirel.CustomControls
{
    /// <summary>
    /// 子节点支持左键选中的列表框
    /// </summary>
    public class ListBoxLeftClickOnly : ListBox
    {
        /// <summary>
        /// 构造
        /// </summary>
        public ListBoxLeftClickOnly()
        {

        }
        /// <summary>
        /// 创建列表项容器
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        /// <param name="recycleKey"></param>
        /// <returns></returns>
        protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey)
        {
            return new ListBoxItemLeftClickOnly();
        }

        /// <summary>
        /// NeedsContainer returns false when the item is already a ListBoxItemLeftClickOnly, so
        /// that item serves as its own container; otherwise CreateContainerForItemOverride supplies
        /// a new one.
        /// </summary>
        protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
        {
            return this.NeedsContainer<ListBoxItemLeftClickOnly>(item, out recycleKey);
        }
    }
}
