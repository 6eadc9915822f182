/*
 * Shows or collapses a Grid column used as a side pane, keeping the width it last had when open so
 * reopening restores it; the Ctrl+Shift+A gesture is wired to a caller-supplied toggle command.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace Brivirel.Views.Main;

public sealed class SidePaneColumn
{
    public const double DefaultWidth = 320;
    public const double MinimumWidth = 260;

    private readonly ColumnDefinition column;

    public SidePaneColumn(ColumnDefinition column)
    {
        ArgumentNullException.ThrowIfNull(column);
        this.column = column;
    }

    public double RememberedWidth { get; private set; } = DefaultWidth;
    public static KeyGesture Gesture { get; } = new(Key.A, KeyModifiers.Control | KeyModifiers.Shift);

    public void Apply(bool open)
    {
        if (open)
        {
            this.column.MinWidth = MinimumWidth;
            this.column.Width = new GridLength(Math.Max(this.RememberedWidth, MinimumWidth), GridUnitType.Pixel);
            return;
        }

        // A column already collapsed to 0 fails this check, so collapsing twice keeps the earlier
        // width instead of storing 0.
        if (this.column.ActualWidth >= MinimumWidth)
            this.RememberedWidth = this.column.ActualWidth;

        // MinWidth must drop to 0, or the 260 minimum would keep the column visible.
        this.column.MinWidth = 0;
        this.column.Width = new GridLength(0, GridUnitType.Pixel);
    }

    public static KeyBinding CreateKeyBinding(System.Windows.Input.ICommand toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        return new KeyBinding
        {
            Gesture = Gesture,
            Command = toggle
        };
    }
}
