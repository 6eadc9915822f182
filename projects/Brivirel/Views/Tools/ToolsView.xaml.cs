/*
 * Builds item controls in code for the crystallography tool view: a trimmed single line bound to
 * DisplayText, a grid pairing a formatted line number with a wrapping message, and a wrap panel
 * for laying out items.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace Brivirel.Views.Tools
{
    public partial class CrystallographyToolView : UserControl
    {
        private static Control BuildTrimmedTextItem()
        {
            var textBlock = new TextBlock();
            // The binding names no source, so it resolves against whatever DataContext the text
            // block receives.
            textBlock.Bind(TextBlock.TextProperty, new Binding("DisplayText"));
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            return textBlock;
        }

        private static Control BuildNumberedLineItem()
        {
            // "Auto,*" sizes the header to its text and gives the remaining width to the message,
            // which is why wrapping happens only there.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            };

            var lineHeader = new TextBlock();
            grid.Children.Add(lineHeader);
            lineHeader.Margin = new Thickness(0d, 0d, 4d, 0d);
            lineHeader.Classes.Add("head");
            lineHeader.Bind(TextBlock.TextProperty, new Binding("LineNumber") { StringFormat = "Line {0}:" });

            var lineText = new TextBlock();
            grid.Children.Add(lineText);
            // The header needs no column setting because column 0 is the default.
            Grid.SetColumn(lineText, 1);
            lineText.Bind(TextBlock.TextProperty, new Binding("Message"));
            lineText.TextWrapping = TextWrapping.Wrap;

            return grid;
        }

        private static Panel BuildWrapItemsPanel()
        {
            return new WrapPanel();
        }
    }
}
