using System.Collections.Generic;
using Avalonia.Controls.Models.TreeDataGrid;

namespace Brivirel.CustomControls;

/// <summary>
/// Finds a column of a TreeDataGrid source by the header it was built with.
/// </summary>
public static class TreeDataGridColumnLookup
{
    /// <summary>The index of the column whose header is <paramref name="header"/>; -1 when none is.</summary>
    public static int IndexOf(IReadOnlyList<IColumn> columns, object? header)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            if (Equals(columns[i].Header, header)) return i;
        }
        return -1;
    }
}
