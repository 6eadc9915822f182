/*
 * Builds two templates for a results history view. Build_4 lays out one RunHistoryRefinedRow as a
 * grid row: the parameter name, then After, Change and ChangeOverEsd, with Before shown as a
 * tooltip. Build_5 shows a wrapping caution-styled text. Cell wraps a string getter as a read-only
 * property, and CreateBinding turns it into a single-step compiled binding that follows
 * property-change notifications.
 */
namespace Brivirel.Views.Results;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;

public partial class ResultsHistoryView : UserControl
{
    private partial class XamlClosure_61
    {
        public static object Build_4(IServiceProvider serviceProvider)
        {
            // Column 0 takes the remaining width, and the three value columns size to their
            // content.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            };

            var tipBinding = CreateBinding(Cell("Before", r => r.Before));
            // If Before is "1.23", the tooltip reads "Before: 1.23".
            tipBinding.StringFormat = "Before: {0}";
            grid.Bind(ToolTip.TipProperty, tipBinding);

            var nameText = new TextBlock();
            grid.Children.Add(nameText);
            Grid.SetColumn(nameText, 0);
            nameText.Bind(TextBlock.TextProperty, CreateBinding(Cell("Parameter", r => r.Parameter)));
            // The name column is the one that shrinks, so long names are trimmed with an ellipsis
            // instead of pushing the values out.
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;

            AddValueText(grid, 1, Cell("After", r => r.After));
            AddValueText(grid, 2, Cell("Change", r => r.Change));
            AddValueText(grid, 3, Cell("ChangeOverEsd", r => r.ChangeOverEsd));

            return grid;
        }

        public static object Build_5(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            textBlock.Classes.Add("caution");
            // A binding with no path binds Text to the data context itself.
            textBlock.Bind(TextBlock.TextProperty, new CompiledBinding());
            textBlock.TextWrapping = TextWrapping.Wrap;
            return textBlock;
        }

        private static void AddValueText(Grid grid, int column, IPropertyInfo property)
        {
            var valueText = new TextBlock();
            grid.Children.Add(valueText);
            Grid.SetColumn(valueText, column);
            // The left margin of 8 keeps each right-aligned value apart from the column before it.
            valueText.Margin = new Thickness(8, 0, 0, 0);
            valueText.Bind(TextBlock.TextProperty, CreateBinding(property));
            valueText.TextAlignment = TextAlignment.Right;
        }

        // The row's text properties, read through the compiled-binding path like the generated accessors were.
        private static IPropertyInfo Cell(string name, Func<Brivirel.ViewModels.Results.RunHistoryRefinedRow, string> read) =>
            new ClrPropertyInfo(name, o => read((Brivirel.ViewModels.Results.RunHistoryRefinedRow)o), null, typeof(string));

        /// <summary>
        /// The accessor factory lets the text update when the row raises a change notification for
        /// that property name.
        /// </summary>
        private static CompiledBinding CreateBinding(IPropertyInfo property) =>
            new(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
    }
}
