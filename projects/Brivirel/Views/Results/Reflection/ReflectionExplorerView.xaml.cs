/*
 * Builds, in code, the visual trees for items in this view's lists. Each builder returns a new
 * control whose bindings name no source, so they read from the DataContext of the item it
 * displays. The coloured-dot rows share the brush converter found in the view's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace Brivirel.Views.Results.Reflection;

public partial class ReflectionExplorerView : UserControl
{
    /// <summary>
    /// The resource is looked up again on every access, so the builders need the view to be able to
    /// reach it when they run.
    /// </summary>
    private IValueConverter? RgbaBrushConverter => (IValueConverter?)this.FindResource("RgbaBrushConverter");

    private Control BuildPlaneSetMemberItem()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 4, 8, 4)
        };

        var marker = new Ellipse
        {
            Width = 12,
            Height = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The converter turns the item's Color into the brush that fills the 12-pixel dot.
        marker.Bind(Shape.FillProperty, new Binding("Color") { Converter = RgbaBrushConverter });
        panel.Children.Add(marker);

        var toggle = new CheckBox();
        toggle.Bind(ContentControl.ContentProperty, new Binding("Name"));
        // IsChecked binds two-way by default, so ticking the box writes back to IsShownWithAll.
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsShownWithAll"));
        ToolTip.SetTip(toggle, "Show this member when all plane sets are shown");
        panel.Children.Add(toggle);

        return panel;
    }

    private Control BuildMemberNameItem()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    /// <summary>
    /// A new WrapPanel is returned on each call, so items flow onto new lines when the width runs
    /// out.
    /// </summary>
    private Panel CreateWrapItemsPanel()
    {
        return new WrapPanel();
    }

    /// <summary>
    /// Uses the same dot-and-name layout as the member row, but with a read-only label centred to
    /// line up with the dot.
    /// </summary>
    private Control BuildPlaneSetItem()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 4, 8, 4)
        };

        var marker = new Ellipse
        {
            Width = 12,
            Height = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        marker.Bind(Shape.FillProperty, new Binding("Color") { Converter = RgbaBrushConverter });
        panel.Children.Add(marker);

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Name"));
        label.VerticalAlignment = VerticalAlignment.Center;
        panel.Children.Add(label);

        return panel;
    }

    private Control BuildDisplayTextItem()
    {
        var text = new TextBlock();
        // Only DisplayText is shown, with no converter or extra layout.
        text.Bind(TextBlock.TextProperty, new Binding("DisplayText"));
        return text;
    }
}
