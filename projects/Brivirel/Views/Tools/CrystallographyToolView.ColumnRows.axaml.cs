/*
 * Builds the crystallography tool view and supplies helpers for table rows whose cells show bound
 * values. The constructor loads the markup and then adds a new CrystallographyToolViewModel only
 * if no data context is set yet. Each row builder lays out equal-width columns and hands every
 * cell to AddCell, which adds a TextBlock, places it, sets its alignment and binds its text.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Tools;

namespace Brivirel.Views.Tools;

/***********************************************************************************************************************/
public partial class CrystallographyToolView : UserControl
{
    public CrystallographyToolView()
    {
        // Loading comes first so that a data context set by the markup is kept instead of
        // replaced.
        InitializeComponent();
        DataContext ??= new CrystallographyToolViewModel();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>Row with four equal columns; the first value is left as is, the others are right-aligned.</summary>
    private static Grid BuildFourColumnRow(string firstPath, string secondPath, string thirdPath, string fourthPath)
    {
        // Star widths split the row evenly, so a 400-pixel row gives each column 100 pixels.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*") };
        AddCell(grid, 0, firstPath, false);
        AddCell(grid, 1, secondPath, true);
        AddCell(grid, 2, thirdPath, true);
        AddCell(grid, 3, fourthPath, true);
        return grid;
    }

    /// <summary>Row with five equal columns; the first two values are left as is, the others are right-aligned.</summary>
    private static Grid BuildFiveColumnRow(string firstPath, string secondPath, string thirdPath, string fourthPath, string fifthPath)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*") };
        AddCell(grid, 0, firstPath, false);
        AddCell(grid, 1, secondPath, false);
        AddCell(grid, 2, thirdPath, true);
        AddCell(grid, 3, fourthPath, true);
        AddCell(grid, 4, fifthPath, true);
        return grid;
    }

    private static void AddCell(Grid grid, int column, string bindingPath, bool alignRight)
    {
        var textBlock = new TextBlock();
        grid.Children.Add(textBlock);
        // Column 0 is the default, so only the other columns need setting.
        if (column != 0)
            Grid.SetColumn(textBlock, column);
        if (alignRight)
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        // The path is resolved against the data context the TextBlock inherits from the row.
        textBlock.Bind(TextBlock.TextProperty, new Binding(bindingPath));
    }
}
