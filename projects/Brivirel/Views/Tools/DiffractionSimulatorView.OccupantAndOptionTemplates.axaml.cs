/*
 * Builds, in code, the controls for several data templates: a row for editing one occupant of a
 * site (element, occupancy and a remove button), and text labels for option items. Each builder
 * ignores its service provider and returns a new control tree whose bindings resolve against the
 * template's current data item, so that item must expose the bound property names. Build_6,
 * Build_7 and Build_8 are identical and label the item through SimulatorOptionLabelConverter,
 * while Build_9 uses OptionLabelConverter.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Brivirel.Converters;

namespace Brivirel.Views.Tools
{
    public partial class DiffractionSimulatorView : UserControl
    {
        private partial class XamlClosure_76
        {
            public static object Build_5(IServiceProvider serviceProvider)
            {
                // A left margin of 64 indents the row. The columns are element, a 4-pixel gap,
                // occupancy, a 4-pixel gap and the button, which is sized to its content. The two
                // star columns share the remaining width equally.
                var grid = new Grid
                {
                    Margin = new Thickness(64, 0, 0, 4),
                    ColumnDefinitions = new ColumnDefinitions("*,4,*,4,Auto")
                };

                var elementBox = new ComboBox();
                grid.Children.Add(elementBox);
                Grid.SetColumn(elementBox, 0);
                elementBox.HorizontalAlignment = HorizontalAlignment.Stretch;
                AutomationProperties.SetName(elementBox, "Element");
                // Both the item list and the selection come from the row's data item. Changing the
                // selection writes SelectedElement back, so the list and the selection must come
                // from the same object.
                elementBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableElements"));
                elementBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedElement"));
                ToolTip.SetTip(elementBox, "The element on the site.");

                var occupancyBox = new NumericUpDown();
                grid.Children.Add(occupancyBox);
                Grid.SetColumn(occupancyBox, 2);
                AutomationProperties.SetName(occupancyBox, "Occupancy");
                // The value is held between 0 and 1 and shown with three decimals, so 0.5 appears
                // as 0.500. The step is 0.05.
                occupancyBox.FormatString = "0.000";
                occupancyBox.Increment = 0.05m;
                occupancyBox.Maximum = 1m;
                occupancyBox.Minimum = 0m;
                occupancyBox.ShowButtonSpinner = false;
                ToolTip.SetTip(occupancyBox, "Occupancy of the element on the site, from 0 to 1.");
                occupancyBox.Bind(NumericUpDown.ValueProperty, new Binding("SelectedOccupancy"));

                var removeButton = new Button();
                grid.Children.Add(removeButton);
                Grid.SetColumn(removeButton, 4);
                removeButton.Classes.Add("secondary");
                AutomationProperties.SetName(removeButton, "Remove element");
                removeButton.Bind(Button.CommandProperty, new Binding("RemoveSelectedElementCommand"));
                removeButton.Content = "Remove";
                // The button appears only while IsMixed is true, so a site with one element shows
                // no remove option.
                removeButton.Bind(Visual.IsVisibleProperty, new Binding("IsMixed"));
                ToolTip.SetTip(removeButton, "Take this element out of the mixed site. Its occupancy goes to the others.");

                return grid;
            }

            public static object Build_6(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                // A binding with no path targets the data item itself, so the converter receives
                // the whole option object rather than one of its properties.
                textBlock.Bind(TextBlock.TextProperty, new Binding { Converter = SimulatorOptionLabelConverter.Instance });
                return textBlock;
            }

            public static object Build_7(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new Binding { Converter = SimulatorOptionLabelConverter.Instance });
                return textBlock;
            }

            public static object Build_8(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new Binding { Converter = SimulatorOptionLabelConverter.Instance });
                return textBlock;
            }

            public static object Build_9(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                // Same pattern as the previous three, but the label text comes from
                // OptionLabelConverter.
                textBlock.Bind(TextBlock.TextProperty, new Binding { Converter = OptionLabelConverter.Instance });
                return textBlock;
            }
        }
    }
}
