using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Brivirel.ViewModels.DiffractogramProcessing;

namespace Brivirel.Views.DiffractogramProcessing;

/// <summary>
/// Interaction logic for PeakDetectionToolView.axaml.
/// </summary>
public partial class PeakDetectionToolView : UserControl
{
    /// <summary>
    /// Initializes a new view instance.
    /// </summary>
    public PeakDetectionToolView()
    {
        InitializeComponent();

        peakDataGrid.Sorting += PeakDataGrid_Sorting;
        deletePeaksButton.Click += DeletePeaksButton_Click;
    }

    /// <summary>Tracks the current sort direction per column.</summary>
    private readonly Dictionary<string, bool> _peakSortAscending = new Dictionary<string, bool>();

    /// <summary>
    /// Toggles the sort direction of the clicked column and sorts the peak list.
    /// </summary>
    /// <param name="sender">DataGrid.</param>
    /// <param name="e">Column event; <c>SortMemberPath</c> is the property to sort by.</param>
    private void PeakDataGrid_Sorting(
        object? sender,
        DataGridColumnEventArgs e)
    {
        // Without this view model the event stays unhandled, so the grid falls back to its
        // built-in sort.
        if (!(DataContext is PeakDetectionToolViewModel viewModel))
        {
            return;
        }

        String memberPath = e.Column.SortMemberPath ?? "Position";
        // A column with no recorded state sorts ascending first; each later click on that column
        // flips its own direction.
        Boolean ascending = !_peakSortAscending.TryGetValue(memberPath, out Boolean current) || !current;
        _peakSortAscending[memberPath] = ascending;

        viewModel.SortPeakList(memberPath, ascending);
        // Marking the event handled stops the grid from applying its own sort on top of the view
        // model's order.
        e.Handled = true;
    }

    /// <summary>
    /// Hands the selected rows over to the view model for deletion.
    /// </summary>
    /// <param name="sender">Button.</param>
    /// <param name="e">Event arguments.</param>
    private void DeletePeaksButton_Click(
        object? sender,
        RoutedEventArgs e)
    {
        if (!(DataContext is PeakDetectionToolViewModel viewModel))
        {
            return;
        }

        // The selection is copied first, so removing peaks cannot change it mid-enumeration.
        List<PeakListItemViewModel> selected = peakDataGrid.SelectedItems
            .OfType<PeakListItemViewModel>()
            .ToList();

        viewModel.DeletePeaks(selected);
    }
}
