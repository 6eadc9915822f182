/*
 * Builds, in code, the settings block for one atom group in the crystal structure view. The block
 * has a header row with a show/hide check box and a color drop-down, a row with opacity and
 * radius-scale fields, and a row with a maximal bond length field. Every binding except the color
 * command reads and writes the atom group object that the returned panel inherits as its data
 * context. The color command is looked up on the data context of the enclosing user control.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Styling;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results.Structure;

namespace Brivirel.Views.Results;

/// <summary>
/// View of a crystal structure.
/// </summary>
public partial class CrystalStructureView : UserControlViewModelInterface<CrystalStructureViewModel>
{
    /// <summary>
    /// Builds the settings of one atom group: visibility, color, opacity, radius scale and maximal bond length.
    /// </summary>
    private Control BuildAtomGroupSettings()
    {
        // The bottom margin of 8 separates consecutive atom groups when several of these panels
        // are stacked.
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8), Spacing = 4 };

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        panel.Children.Add(header);

        var visibleBox = new CheckBox();
        // Binding paths have no explicit source, so they resolve against whatever data context the
        // returned panel receives.
        visibleBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsShown"));
        visibleBox.Bind(ContentControl.ContentProperty, new Binding("Label"));
        ToolTip.SetTip(visibleBox, "Show or hide");
        header.Children.Add(visibleBox);

        var colorButton = new DropDownButton
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(4, 4, 4, 4)
        };
        ToolTip.SetTip(colorButton, "Color");
        AutomationProperties.SetName(colorButton, "Color");

        // Derives from the MenuItem theme found in resources so menu entries keep the normal look;
        // if no such theme is found, BasedOn is null.
        var colorItemTheme = new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource(typeof(MenuItem)) as ControlTheme
        };
        colorItemTheme.Setters.Add(new Setter(HeaderedSelectingItemsControl.HeaderProperty, new Binding("Name")));
        // Each menu item's data context is a color choice, so the command is taken from the
        // ancestor user control's data context.
        colorItemTheme.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding("DataContext.SetAtomColorCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        }));
        // An empty binding passes the whole color choice object as the command parameter.
        colorItemTheme.Setters.Add(new Setter(MenuItem.CommandParameterProperty, new Binding()));

        var colorMenu = new MenuFlyout { ItemContainerTheme = colorItemTheme };
        colorMenu.Bind(MenuFlyout.ItemsSourceProperty, new Binding("ColorChoices"));
        colorButton.Flyout = colorMenu;

        var colorDot = new Ellipse { Width = 12, Height = 12 };
        // If the RgbaBrushConverter resource is not found, the converter is null and the raw Color
        // value reaches Fill unconverted.
        colorDot.Bind(Shape.FillProperty, new Binding("Color")
        {
            Converter = this.FindResource("RgbaBrushConverter") as IValueConverter
        });
        colorButton.Content = colorDot;
        header.Children.Add(colorButton);

        // Columns are label, 4-pixel gap, box, 8-pixel gap, label, 4-pixel gap, box; the 24-pixel
        // left margin indents the fields under the check box.
        var sizeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,4,*,8,Auto,4,*"),
            Margin = new Thickness(24, 0, 0, 0)
        };
        panel.Children.Add(sizeGrid);

        var opacityLabel = new TextBlock { Text = "Opacity", VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(opacityLabel, 0);
        sizeGrid.Children.Add(opacityLabel);

        // The spinner is hidden, so values are typed and then clamped to the Minimum–Maximum
        // range.
        var opacityBox = new NumericUpDown
        {
            Minimum = 0.1m,
            Maximum = 1m,
            Increment = 0.05m,
            FormatString = "0.00",
            ShowButtonSpinner = false
        };
        Grid.SetColumn(opacityBox, 2);
        opacityBox.Bind(NumericUpDown.ValueProperty, new Binding("Opacity"));
        ToolTip.SetTip(opacityBox, "Opacity, from 0.1 to 1 (default 1)");
        sizeGrid.Children.Add(opacityBox);

        var radiusLabel = new TextBlock { Text = "Radius", VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(radiusLabel, 4);
        sizeGrid.Children.Add(radiusLabel);

        // A radius scale of 1 keeps the base radius, while 0.2 and 3 are the clamping limits.
        var radiusBox = new NumericUpDown
        {
            Minimum = 0.2m,
            Maximum = 3m,
            Increment = 0.1m,
            FormatString = "0.0",
            ShowButtonSpinner = false
        };
        Grid.SetColumn(radiusBox, 6);
        radiusBox.Bind(NumericUpDown.ValueProperty, new Binding("RadiusScale"));
        ToolTip.SetTip(radiusBox, "Radius scale, from 0.2 to 3 (default 1)");
        sizeGrid.Children.Add(radiusBox);

        var bondGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,4,*"),
            Margin = new Thickness(24, 0, 0, 0)
        };
        panel.Children.Add(bondGrid);

        var bondLabel = new TextBlock { Text = "Max bond (Å)", VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(bondLabel, 0);
        bondGrid.Children.Add(bondLabel);

        // Zero is allowed here, unlike the other two fields, because 0 draws no bonds; an empty
        // field leaves the bound value null.
        var bondBox = new NumericUpDown
        {
            Minimum = 0m,
            Maximum = 3.5m,
            Increment = 0.05m,
            FormatString = "0.00",
            ShowButtonSpinner = false
        };
        Grid.SetColumn(bondBox, 2);
        bondBox.Bind(NumericUpDown.ValueProperty, new Binding("MaxBondLength"));
        ToolTip.SetTip(bondBox, "Longest bond of these atoms, from 0 to 3.5 Å. Empty follows the general setting; 0 draws no bonds.");
        bondGrid.Children.Add(bondBox);

        return panel;
    }
}
