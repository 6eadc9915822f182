// Stand-in for Avalonia.Controls.Primitives.TreeDataGridCell of Avalonia.Controls.TreeDataGrid (not served for
// Avalonia 12 under MIT): the cell of the TreeDataGrid stand-in, holding the column's content for the row's model.
using Avalonia.Controls.Models.TreeDataGrid;

namespace Avalonia.Controls.Primitives;

/// <summary>A cell: its DataContext is the grid row, its content's DataContext the row's model.</summary>
public class TreeDataGridCell : Decorator
{
    private readonly IGridSource source;
    private readonly IColumn column;

    internal TreeDataGridCell(IGridSource source, IColumn column)
    {
        this.source = source;
        this.column = column;
    }

    /// <summary>Index of the cell's column in the source's columns.</summary>
    public int ColumnIndex => source.Columns.ToList().IndexOf(column);

    /// <summary>Index of the cell's row in the source's rows (-1 while the cell shows none).</summary>
    public int RowIndex => DataContext is GridRow row ? row.Index : -1;

    // The DataGrid reuses cells for other rows: the content is built again for the new row.
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is not GridRow row)
        {
            Child = null;
            return;
        }
        var content = source.CreateContent(column, row);
        content.DataContext = row.Model;
        Child = content;
    }
}
