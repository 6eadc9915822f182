/*
 * Code-behind for the background tool's point grid: it connects the grid's sort event and the
 * delete button to the view model, which does the actual sorting and removal. The direction chosen
 * for each sort member is remembered here in the view.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Brivirel.ViewModels.DiffractogramProcessing;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class BackgroundToolView : UserControl
{
    /// <summary>
    /// Last direction used for each sort member; a member not yet stored sorts ascending on its
    /// first click.
    /// </summary>
    private readonly Dictionary<string, bool> _pointSortAscending = new();

    public BackgroundToolView()
    {
        InitializeComponent();
        pointsDataGrid.Sorting += PointsDataGrid_Sorting;
        deletePointsButton.Click += DeletePointsButton_Click;
    }

    // Sorts the point list by the clicked column, alternating the direction on each click.
    private void PointsDataGrid_Sorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is not BackgroundToolViewModel viewModel)
        {
            return;
        }

        var member = e.Column.SortMemberPath ?? nameof(BackgroundPointItemViewModel.Position);
        // A missing key or a previous descending sort gives ascending, so repeated clicks on
        // Position go true, false, true.
        var ascending = !_pointSortAscending.TryGetValue(member, out var wasAscending) || !wasAscending;
        _pointSortAscending[member] = ascending;
        viewModel.SortPointList(member, ascending);
        // Marks the event handled so the grid skips its own sorting.
        e.Handled = true;
    }

    // Removes the selected points.
    private void DeletePointsButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not BackgroundToolViewModel viewModel)
        {
            return;
        }

        // Copies the selection into a list first, so the deletion does not change the collection
        // while it is being read.
        var selected = pointsDataGrid.SelectedItems
            .OfType<BackgroundPointItemViewModel>()
            .ToList();
        viewModel.DeletePoints(selected);
    }
}
