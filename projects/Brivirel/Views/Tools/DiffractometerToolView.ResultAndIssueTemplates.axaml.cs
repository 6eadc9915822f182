/*
 * Builds, in code, the Avalonia controls that show diffractometer issues and grouped results, each
 * bound by property name to whatever data context it receives. A result group is a titled stack
 * whose ItemsControl renders each row with BuildResultRow, and each row is a four-column grid
 * filled by BuildResultCell.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Brivirel.ViewModels.Tools.Diffractometer;

namespace Brivirel.Views.Tools;

public partial class DiffractometerToolView : UserControl
{
    /// <summary>
    /// Items panel template that lays items left to right and wraps them onto a new line when the
    /// width runs out.
    /// </summary>
    private static readonly FuncTemplate<Panel?> WrapItemsPanel = new(() => new WrapPanel());

    private static Control BuildIssueText()
    {
        var text = new TextBlock();
        text.Classes.Add("issue");
        // The error and warning classes follow the bound IsError and IsWarning values, so styles
        // can tell the two apart.
        text.BindClass("error", new Binding("IsError"), null);
        text.BindClass("warning", new Binding("IsWarning"), null);
        text.Bind(TextBlock.TextProperty, new Binding("Message"));
        return text;
    }

    private static Control BuildLabelText()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        text.Bind(ToolTip.TipProperty, new Binding("Description"));
        return text;
    }

    private static Control BuildResultGroup()
    {
        var panel = new StackPanel();

        var title = new TextBlock();
        panel.Children.Add(title);
        title.Classes.Add("resultGroup");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        var rows = new ItemsControl();
        panel.Children.Add(rows);
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        rows.ItemTemplate = new FuncDataTemplate<ResultRowViewModel>((_, _) => BuildResultRow());

        return panel;
    }

    private static Control BuildResultRow()
    {
        var grid = new Grid();
        // The shared size groups line up these auto columns across all rows, but only under an
        // ancestor with Grid.IsSharedSizeScope set.
        grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Auto) { SharedSizeGroup = "resultName" });
        grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Auto) { SharedSizeGroup = "resultValue" });
        grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Auto) { SharedSizeGroup = "resultUnit" });
        // The remark column takes the remaining width instead of being sized to its text.
        grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

        grid.Children.Add(BuildResultCell(0, "resultName", "Name"));
        grid.Children.Add(BuildResultCell(1, "resultValue", "Value"));
        grid.Children.Add(BuildResultCell(2, "resultUnit", "Unit"));
        grid.Children.Add(BuildResultCell(3, "resultRemark", "Remark"));

        return grid;
    }

    private static TextBlock BuildResultCell(int column, string className, string path)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Classes.Add(className);
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        return cell;
    }
}
