/*
 * Builds, in code, one legend-style toggle per chart series: a checkbox whose content is a colour
 * swatch next to a short label, all bound to the data context it is given.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsChartView : UserControlViewModelInterface<ResultsChartViewModel>
{
    private Control BuildSeriesToggle()
    {
        var checkBox = new CheckBox();
        // Paths without a source resolve against the checkbox's DataContext, which it takes from
        // wherever it is placed; IsChecked binds two-way by default, so clicking writes back to
        // IsSelected.
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        checkBox.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
        checkBox.Bind(ToolTip.TipProperty, new Binding("LongLabel"));

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        checkBox.Content = content;

        var marker = new Border
        {
            Width = 14,
            Height = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        // FindResource runs once here; if the key is missing or not an IValueConverter, the cast
        // gives null and the binding runs unconverted.
        marker.Bind(Border.BackgroundProperty, new Binding("ColorHex")
        {
            Converter = this.FindResource("HexBrushConverter") as IValueConverter
        });
        content.Children.Add(marker);

        var label = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, new Binding("ShortLabel"));
        content.Children.Add(label);

        // The checkbox is returned as the root, holding the panel with marker and label.
        return checkBox;
    }
}
