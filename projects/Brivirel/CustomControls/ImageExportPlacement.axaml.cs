using Avalonia;
using Avalonia.Controls;

namespace Brivirel.CustomControls
{
    /// <summary>
    /// Attached behavior for marking the off-page placement overlay.
    /// The value is inherited by descendants.
    /// </summary>
    public sealed class ImageExportPlacement
    {
        /// <summary>
        /// Only the static members are used; no instance is ever made.
        /// </summary>
        private ImageExportPlacement() {}

        public static readonly AttachedProperty<bool> IsOffPageProperty =
            AvaloniaProperty.RegisterAttached<ImageExportPlacement, Control, bool>(
                "IsOffPage", false, true);

        public static bool GetIsOffPage(Control element)
            => element.GetValue(IsOffPageProperty);

        public static void SetIsOffPage(Control element, bool value)
            => element.SetValue(IsOffPageProperty, value);
    }
}
