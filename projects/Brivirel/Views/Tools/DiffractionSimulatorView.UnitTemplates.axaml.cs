/*
 * Builds in code the controls for the diffraction simulator's unit view: a header, a three-column
 * grid to lay out units, and one editor panel per unit. Every binding is a path on the control's
 * data context, so that context must expose Display, Order, Hint, CanEdit, Value and Unit with
 * Name, Minimum and Maximum.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;

namespace Brivirel.Views.Tools;

public partial class DiffractionSimulatorView : UserControl
{
    private static partial class SimulatorTemplates
    {
        /// <summary>
        /// Shows Display and Order side by side, 8 apart, with Order styled through the "caption"
        /// class.
        /// </summary>
        public static Control BuildHeader()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d
            };

            var display = new TextBlock();
            panel.Children.Add(display);
            display.Bind(TextBlock.TextProperty, new Binding("Display"));

            var order = new TextBlock();
            panel.Children.Add(order);
            order.Classes.Add("caption");
            order.Bind(TextBlock.TextProperty, new Binding("Order"));

            return panel;
        }

        public static Control BuildUnitGrid()
        {
            var grid = new UniformGrid();
            // Template priority lets a local value override these three columns.
            grid.SetValue(UniformGrid.ColumnsProperty, 3, BindingPriority.Template);
            return grid;
        }

        public static Control BuildUnitEditor()
        {
            var panel = new StackPanel
            {
                Margin = new Thickness(0d, 0d, 4d, 4d)
            };
            // Keeps the Hint tooltip available when CanEdit disables the editor.
            ToolTip.SetShowOnDisabled(panel, true);
            panel.Bind(ToolTip.TipProperty, new Binding("Hint"));

            var caption = new TextBlock();
            panel.Children.Add(caption);
            caption.Classes.Add("caption");
            caption.Bind(TextBlock.TextProperty, new Binding("Unit.Name"));

            var editor = new NumericUpDown();
            panel.Children.Add(editor);
            // Gives the editor the caption's unit name as its accessible name.
            editor.Bind(AutomationProperties.NameProperty, new Binding("Unit.Name"));
            // Shows four decimals and steps by 0.01.
            editor.FormatString = "0.0000";
            editor.Increment = 0.01m;
            editor.Bind(InputElement.IsEnabledProperty, new Binding("CanEdit"));
            editor.Bind(NumericUpDown.MaximumProperty, new Binding("Unit.Maximum"));
            editor.Bind(NumericUpDown.MinimumProperty, new Binding("Unit.Minimum"));
            // Hides the spin buttons, leaving the value to be typed.
            editor.ShowButtonSpinner = false;
            editor.Bind(NumericUpDown.ValueProperty, new Binding("Value"));

            return panel;
        }
    }
}
