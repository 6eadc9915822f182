/*
 * Shows the view model's comparison rows in a flat grid with label, first, second and note
 * columns, allowing multiple selection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Brivirel.CustomControls;
using Brivirel.Models.Results;
using Brivirel.Services;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsCompareView : UserControlViewModelInterface<ResultsCompareViewModel>
{
    private FlatTreeDataGridSource<CompareRowToShow>? _rowsSource;

    public ResultsCompareView()
    {
        InitializeComponent();
    }

    protected override void AssociatedVM()
    {
        InitialOperations();

        // With no view model, the field stays null on the first call, so the grid gets no source.
        listRows.Source = _rowsSource;
    }

    private void InitialOperations()
    {
        if (vm == null)
        {
            return;
        }

        // Built only once: later calls reuse it, still bound to the Rows collection from the first
        // call.
        _rowsSource ??= new FlatTreeDataGridSource<CompareRowToShow>(vm.Rows)
        {
            Columns =
            {
                new TextColumn<CompareRowToShow,string>(TreeDataGridColumnHeaders.CompareModels.Label,
                x => x.Label),
                new TextColumn<CompareRowToShow,string>(TreeDataGridColumnHeaders.CompareModels.First,
                x => x.First),
                new TextColumn<CompareRowToShow,string>(TreeDataGridColumnHeaders.CompareModels.Second,
                x => x.Second),
                new TextColumn<CompareRowToShow,string>(TreeDataGridColumnHeaders.CompareModels.Note,
                x => x.Note)
            }
        };

        // Applied on every call, so several rows can be selected at once.
        _rowsSource.RowSelection!.SingleSelect = false;
    }
}
