using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Brivirel.CustomControls;

/// <summary>
/// The one keyboard rule for app-local chart surfaces: the standard context-menu
/// shortcut (Shift+F10) opens this exact chart's context menu. The menu callback is
/// evaluated on demand, at key press time. The chart is made focusable so that the
/// shortcut can reach it.
/// </summary>
public static class ChartKeyboardMenu
{
    /// <param name="target">The chart control to host the shortcut.</param>
    /// <param name="menu">Resolves the chart's flyout at press time (defaults to the
    /// control's own ContextFlyout).</param>
    public static void Attach(Control target, Func<FlyoutBase?>? menu = null)
    {
        ArgumentNullException.ThrowIfNull(target);
        // Without focus the control never receives key events, so the shortcut could not fire.
        target.Focusable = true;
        // The fallback reads ContextFlyout at press time, so a flyout assigned later is still
        // found.
        menu ??= () => target.ContextFlyout;
        target.AddHandler(
            InputElement.KeyDownEvent,
            (_, e) =>
            {
                // Only Shift+F10 with no other modifiers matches; a null flyout leaves the key
                // unhandled so it can go elsewhere.
                if (e.Key == Key.F10 && e.KeyModifiers == KeyModifiers.Shift && menu() is { } flyout)
                {
                    flyout.ShowAt(target);
                    e.Handled = true;
                }
            },
            RoutingStrategies.Bubble);
    }
}
