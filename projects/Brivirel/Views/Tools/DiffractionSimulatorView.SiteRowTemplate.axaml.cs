/*
 * Builds the visual tree for one site row of the diffraction simulator in code and returns it
 * inside a bordered stack. The top grid holds the element and occupancy labels, three
 * fractional-coordinate boxes and a displacement box. Below it, an items control lists the
 * occupants, and a last row pairs an element picker with an add button. All bindings use relative
 * paths, so they resolve against the row's data context. CreateCoordinateBox builds the three
 * coordinate boxes, which differ only by column, name, path and tooltip.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Brivirel.ViewModels.Tools.DiffractionSimulator;

namespace Brivirel.Views.Tools;

public partial class DiffractionSimulatorView : UserControl
{
    private partial class XamlClosure_76
    {
        /// <summary>
        /// Returns the root border, and serviceProvider is only passed on to the occupant item
        /// template.
        /// </summary>
        public static object Build_4(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(0, 0, 0, 8)
            };
            // A dynamic resource binding, so the underline colour follows resource changes such as
            // a theme switch instead of being fixed when the row is built.
            border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Brivirel.Brush.Accent"));
            border.BorderThickness = new Thickness(0, 0, 0, 1);

            var stackPanel = new StackPanel { Spacing = 4 };
            border.Child = stackPanel;

            // A fixed 64-pixel label column, then four equal star columns; for a 464-pixel-wide
            // row, x, y, z and displacement each get 100 pixels.
            var siteGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("64,*,*,*,*")
            };
            stackPanel.Children.Add(siteGrid);

            var labelPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(labelPanel, 0);
            siteGrid.Children.Add(labelPanel);

            var elementText = new TextBlock();
            elementText.Bind(TextBlock.TextProperty, new Binding(nameof(SimulatorSiteViewModel.Element)));
            labelPanel.Children.Add(elementText);

            var occupancyText = new TextBlock();
            occupancyText.Classes.Add("caption");
            occupancyText.Bind(TextBlock.TextProperty, new Binding(nameof(SimulatorSiteViewModel.OccupancyLabel)));
            labelPanel.Children.Add(occupancyText);

            siteGrid.Children.Add(CreateCoordinateBox(1, "x", nameof(SimulatorSiteViewModel.X),
                "Fractional x. The value goes back to the subspace of the Wyckoff position of the site."));
            siteGrid.Children.Add(CreateCoordinateBox(2, "y", nameof(SimulatorSiteViewModel.Y),
                "Fractional y. The value goes back to the subspace of the Wyckoff position of the site."));
            siteGrid.Children.Add(CreateCoordinateBox(3, "z", nameof(SimulatorSiteViewModel.Z),
                "Fractional z. The value goes back to the subspace of the Wyckoff position of the site."));

            // Column 4 is the last star column, after z; the value is limited to 0 through 80 and
            // shown with three decimals.
            var debyeBox = new NumericUpDown();
            Grid.SetColumn(debyeBox, 4);
            AutomationProperties.SetName(debyeBox, "Atomic displacement (Å²)");
            debyeBox.FormatString = "0.000";
            debyeBox.Increment = 0.1m;
            debyeBox.Maximum = 80m;
            debyeBox.Minimum = 0m;
            debyeBox.ShowButtonSpinner = false;
            ToolTip.SetTip(debyeBox, "Atomic displacement of the site (Å²), in the unit chosen above. An anisotropic tensor scales with it and keeps its shape.");
            debyeBox.Bind(NumericUpDown.ValueProperty, new Binding(nameof(SimulatorSiteViewModel.Debye)));
            siteGrid.Children.Add(debyeBox);

            var occupantsControl = new ItemsControl();
            occupantsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Occupants"));
            // Each occupant item gets a new control from Build_5 with the same service provider;
            // the template's own two arguments are ignored.
            occupantsControl.ItemTemplate = new FuncDataTemplate<SimulatorOccupantViewModel>(
                (_, _) => (Control)Build_5(serviceProvider));
            stackPanel.Children.Add(occupantsControl);

            // The 64-pixel left margin matches the label column above, so the picker starts under
            // the x box; the 4-pixel middle column is the gap before the button.
            var addGrid = new Grid
            {
                Margin = new Thickness(64, 0, 0, 0),
                ColumnDefinitions = new ColumnDefinitions("*,4,Auto")
            };
            stackPanel.Children.Add(addGrid);

            var elementBox = new ComboBox();
            Grid.SetColumn(elementBox, 0);
            elementBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            AutomationProperties.SetName(elementBox, "Element to add");
            elementBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableElements"));
            elementBox.PlaceholderText = "Element to add";
            // Picking an element only updates PendingElement; the button below carries its own
            // separate command binding.
            elementBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("PendingElement"));
            ToolTip.SetTip(elementBox, "An element to share the site with (a mixed site).");
            addGrid.Children.Add(elementBox);

            var addButton = new Button();
            Grid.SetColumn(addButton, 2);
            addButton.Classes.Add("secondary");
            AutomationProperties.SetName(addButton, "Add element");
            addButton.Bind(Button.CommandProperty, new Binding("AddElementCommand"));
            addButton.Content = "Add";
            // Keeps the tooltip readable while the button is disabled, for example when its
            // command cannot execute.
            ToolTip.SetShowOnDisabled(addButton, true);
            ToolTip.SetTip(addButton, "Add the element to the site. The site keeps its total occupancy: the new element takes half of it.");
            addGrid.Children.Add(addButton);

            return border;
        }

        /// <summary>
        /// Builds one coordinate box for the given grid column; the 4-pixel right margin separates
        /// it from its neighbour.
        /// </summary>
        private static NumericUpDown CreateCoordinateBox(int column, string automationName, string valuePath, string tip)
        {
            var box = new NumericUpDown();
            Grid.SetColumn(box, column);
            box.Margin = new Thickness(0, 0, 4, 0);
            AutomationProperties.SetName(box, automationName);
            box.FormatString = "0.0000";
            box.Increment = 0.01m;
            // The enabled state follows the site's Wyckoff property, and ShowOnDisabled below
            // keeps the tooltip available when the box is off.
            box.Bind(InputElement.IsEnabledProperty, new Binding(nameof(SimulatorSiteViewModel.Wyckoff)));
            // The limits allow -1 through 2, and values are shown with four decimals and stepped
            // by 0.01.
            box.Maximum = 2m;
            box.Minimum = -1m;
            box.ShowButtonSpinner = false;
            ToolTip.SetShowOnDisabled(box, true);
            ToolTip.SetTip(box, tip);
            box.Bind(NumericUpDown.ValueProperty, new Binding(valuePath));
            return box;
        }
    }
}
