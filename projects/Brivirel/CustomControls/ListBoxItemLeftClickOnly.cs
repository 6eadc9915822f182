/*
 * A list box item that passes only left-button presses to the base selection handling and leaves
 * other presses unhandled.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Brivirel.CustomControls
{
    /// <summary>
    /// 左键选择ListBox的ListBox
    /// </summary>
    public class ListBoxItemLeftClickOnly : ListBoxItem
    {
        /// <summary>
        /// 限制左键点击
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // A press whose source is not a Visual reaches no branch, so the base handler is
            // skipped and nothing is selected.
            if (e.Source is Avalonia.Visual visual)
            {
                var pointerPoint = e.GetCurrentPoint(visual);
                if (pointerPoint.Properties.IsLeftButtonPressed)
                {
                    base.OnPointerPressed(e);
                }
                else if (pointerPoint.Properties.IsRightButtonPressed)
                {
                    // A right press never calls the base handler and stays unhandled, so it can
                    // keep routing to ancestors.
                    e.Handled = false;
                }
            }
        }
    }

}
