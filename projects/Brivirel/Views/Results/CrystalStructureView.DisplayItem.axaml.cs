/*
 * Builds, in code, the controls for one display item of a crystal structure view, plus the panel
 * that lays such items out. The controls are bound to named properties of the display item:
 * IsShown, Label, Color, ColorChoices, ShowFaces, ShowEdges and FaceOpacity. The color menu's
 * items reach past the item to the view's own DataContext to run SetColorCommand. They pass the
 * chosen color as the parameter.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Data.Converters;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using FluentAvalonia.Core;
using Brivirel.CustomControls;
using Brivirel.Pelrenia.Base;
using System;

namespace Brivirel.Views.Results;

public partial class CrystalStructureView : UserControlViewModelInterface<ViewModels.Results.Structure.CrystalStructureViewModel>
{
    public CrystalStructureView()
    {
        InitializeComponent();
    }

    private Control BuildDisplayItem()
    {
        var root = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 8),
            Spacing = 4
        };

        var headerRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        var visibleBox = new CheckBox();
        // None of these bindings names a source, so each one resolves against the DataContext that
        // the returned control inherits.
        visibleBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsShown"));
        visibleBox.Bind(ContentControl.ContentProperty, new Binding("Label"));
        ToolTip.SetTip(visibleBox, "Show or hide");
        headerRow.Children.Add(visibleBox);

        // The theme derives from the MenuItem theme found in resources, so menu entries keep the
        // default look. If that lookup yields no ControlTheme, BasedOn stays null.
        var itemTheme = new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource(typeof(MenuItem)) as ControlTheme
        };
        itemTheme.Setters.Add(new Setter(MenuItem.HeaderProperty, new Binding("Name")));
        // Each menu item's DataContext is one color choice, not the display item. The command is
        // therefore read from the DataContext of the nearest UserControl ancestor.
        itemTheme.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding("DataContext.SetColorCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        }));
        // A Binding with no path binds to the DataContext itself, so the command receives the
        // clicked color choice.
        itemTheme.Setters.Add(new Setter(MenuItem.CommandParameterProperty, new Binding()));

        var colorFlyout = new MenuFlyout
        {
            ItemContainerTheme = itemTheme
        };
        colorFlyout.Bind(MenuFlyout.ItemsSourceProperty, new Binding("ColorChoices"));

        var swatch = new Ellipse
        {
            Width = 12,
            Height = 12
        };
        // The converter is looked up by key. If none is found, the Color value is bound without
        // conversion.
        swatch.Bind(Shape.FillProperty, new Binding("Color")
        {
            Converter = this.FindResource("RgbaBrushConverter") as IValueConverter
        });

        var colorButton = new DropDownButton
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(4),
            Flyout = colorFlyout,
            Content = swatch
        };
        ToolTip.SetTip(colorButton, "Color");
        AutomationProperties.SetName(colorButton, "Color");
        headerRow.Children.Add(colorButton);

        root.Children.Add(headerRow);

        // The left margin of 24 indents the face and edge options under the header row.
        var surfaceRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(24, 0, 0, 0)
        };

        var facesBox = new CheckBox { Content = "Faces" };
        facesBox.Bind(ToggleButton.IsCheckedProperty, new Binding("ShowFaces"));
        surfaceRow.Children.Add(facesBox);

        var edgesBox = new CheckBox { Content = "Edges" };
        edgesBox.Bind(ToggleButton.IsCheckedProperty, new Binding("ShowEdges"));
        surfaceRow.Children.Add(edgesBox);

        root.Children.Add(surfaceRow);

        // The three columns hold the label at its natural width, a fixed 4-pixel gap and the
        // input, which takes the rest of the width.
        var opacityGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,4,*"),
            Margin = new Thickness(24, 0, 0, 0)
        };

        var opacityLabel = new TextBlock
        {
            Text = "Face opacity",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(opacityLabel, 0);
        opacityGrid.Children.Add(opacityLabel);

        // The input accepts values from 0.05 to 1 in steps of 0.05, and values show with two
        // decimals; for example, 0.5 shows as "0.50". Its spinner buttons are hidden.
        var opacityInput = new NumericUpDown
        {
            Minimum = 0.05m,
            Maximum = 1m,
            Increment = 0.05m,
            FormatString = "0.00",
            ShowButtonSpinner = false
        };
        Grid.SetColumn(opacityInput, 2);
        opacityInput.Bind(NumericUpDown.ValueProperty, new Binding("FaceOpacity"));
        ToolTip.SetTip(opacityInput, "Face opacity, from 0.05 to 1");
        opacityGrid.Children.Add(opacityInput);

        root.Children.Add(opacityGrid);

        return root;
    }

    /// <summary>
    /// Items are placed left to right and wrap onto a new line when the width runs out.
    /// </summary>
    private Panel BuildDisplayItemsPanel()
    {
        return new WrapPanel();
    }
}
