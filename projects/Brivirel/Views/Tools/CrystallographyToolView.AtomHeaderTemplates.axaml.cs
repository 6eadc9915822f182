/*
 * Builds small read-only display controls in code, each made of text blocks whose content or
 * visibility is bound by property name to whatever DataContext the control inherits. Every method
 * is static and returns a new control tree on each call, so the controls they produce share no
 * state. Layout comes from grid column definitions and a horizontal stack panel, while the look of
 * the smaller text is left to the "caption" style class and margins.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Brivirel.Views.Tools
{
    public partial class CrystallographyToolView : UserControl
    {
        private static Control BuildCenterRow()
        {
            // The first column gets two star shares and each other column one, so at 500 pixels
            // wide the columns come out 200, 100, 100 and 100.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,*,*,*")
            };

            // With no column set, this text block stays in column 0.
            var centerX = new TextBlock();
            centerX.Bind(TextBlock.TextProperty, new Binding("CenterX"));
            grid.Children.Add(centerX);

            var centerY = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(centerY, 1);
            centerY.Bind(TextBlock.TextProperty, new Binding("CenterY"));
            grid.Children.Add(centerY);

            // The left margin keeps the radius from touching the right-aligned Y value in the
            // column before it.
            var radius = new TextBlock
            {
                Margin = new Thickness(8, 0, 0, 0)
            };
            Grid.SetColumn(radius, 2);
            radius.Bind(TextBlock.TextProperty, new Binding("Radius"));
            grid.Children.Add(radius);

            var members = new TextBlock();
            Grid.SetColumn(members, 3);
            members.Bind(TextBlock.TextProperty, new Binding("Members"));
            grid.Children.Add(members);

            return grid;
        }

        private static Control BuildHeaderLabel()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };

            var label = new TextBlock();
            label.Bind(TextBlock.TextProperty, new Binding("HeaderLabel"));
            panel.Children.Add(label);

            var unit = new TextBlock();
            // The "caption" class lets a style set the unit's look apart from the label beside it.
            unit.Classes.Add("caption");
            unit.Bind(TextBlock.TextProperty, new Binding("HeaderUnit"));
            panel.Children.Add(unit);

            return panel;
        }

        private static Control BuildAtomHeader()
        {
            // The star column takes whatever width the three Auto columns leave, so a long name is
            // cut short with an ellipsis instead of pushing the captions out of view.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
            };
            // The tooltip is set on the whole grid, so hovering anywhere over the header shows the
            // Summary text.
            grid.Bind(ToolTip.TipProperty, new Binding("Summary"));

            var name = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            name.Bind(TextBlock.TextProperty, new Binding("Semaphore"));
            grid.Children.Add(name);

            var members = new TextBlock
            {
                Margin = new Thickness(4, 0, 0, 0)
            };
            Grid.SetColumn(members, 1);
            members.Classes.Add("caption");
            members.Bind(TextBlock.TextProperty, new Binding("HeaderMembers"));
            grid.Children.Add(members);

            // The caption text is fixed here; only its visibility follows HeaderUaniso, so that
            // property has to yield a bool.
            var uaniso = new TextBlock
            {
                Margin = new Thickness(8, 0, 0, 0),
                Text = "Uanis",
                TextWrapping = TextWrapping.NoWrap
            };
            Grid.SetColumn(uaniso, 2);
            uaniso.Classes.Add("caption");
            uaniso.Bind(Visual.IsVisibleProperty, new Binding("HeaderUaniso"));
            grid.Children.Add(uaniso);

            var upek = new TextBlock
            {
                Margin = new Thickness(8, 0, 0, 0),
                Text = "U thermal + static",
                TextWrapping = TextWrapping.NoWrap
            };
            Grid.SetColumn(upek, 3);
            upek.Classes.Add("caption");
            upek.Bind(Visual.IsVisibleProperty, new Binding("HeaderUpek"));
            grid.Children.Add(upek);

            return grid;
        }

        private static Control BuildRecordsText()
        {
            // The ellipsis appears only when the parent gives the block less width than its text
            // needs.
            var textBlock = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding("RecordsText"));
            return textBlock;
        }

        private static Control BuildMembersText()
        {
            // This matches BuildRecordsText except for the bound path, which is MembersText.
            var textBlock = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding("MembersText"));
            return textBlock;
        }
    }
}
