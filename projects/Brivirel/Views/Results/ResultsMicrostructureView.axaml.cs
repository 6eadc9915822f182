/*
 * Shows microstructure results in a hierarchical tree grid. Its value columns appear only when
 * some row has data for them. When a view model is associated, the grid source is built once from
 * its Microstructures collection, with a row-count expander and H, K, L columns, and is then
 * attached to the listMicrostructure control. Each change to the source's rows re-runs a pass that
 * adds or removes the Size, apparent size and two strain columns, so the visible columns follow
 * the current data.
 */
using Avalonia.Controls;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Results;

using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using BaseLibrary.Numbers;
using Brivirel.Models.Results;
using Brivirel.Services;

namespace Brivirel.Views.Results;

public partial class ResultsMicrostructureView : UserControlViewModelInterface<ResultsMicrostructureViewModel>
{
    HierarchicalTreeDataGridSource<MicrostructureResultsToShow>? _source;
    private string[] headers = new List<string>() { "Size", "App size", "Strain RMS", "Strain max" }.ToArray();
    private double[] defaultValue = new double[4] {0.0,0.0,0.0,0.0};
    private Func<MicrostructureResultsToShow, NumberESD>[] getters = new List<Func<MicrostructureResultsToShow, NumberESD>>()
    {
        x => x.Size, x => x.ApparentSize, x => x.StrainRMS, x => x.StrainMax,
    }.ToArray();
    
    public ResultsMicrostructureView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the source if needed before handing it to the grid. If no view model is present yet,
    /// the grid receives whatever _source already holds, possibly null.
    /// </summary>
    protected override void AssociatedVM()
    {
        InitialOperations();

        listMicrostructure.Source = _source;
    }

    private void InitialOperations()
    {
        // Construction happens once. Later associations reuse the existing source and its row
        // subscription instead of adding a second handler.
        if (this._source is not null || vm is null) return;

        this._source = new HierarchicalTreeDataGridSource<MicrostructureResultsToShow>(vm.Microstructures)
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<MicrostructureResultsToShow>(
                        new TextColumn<MicrostructureResultsToShow, int>(TreeDataGridColumnHeaders.Microstructure.Number,
                            x => x.Count),
                        x => x.SubMicrostructures),
                    new TextColumn<MicrostructureResultsToShow, int?>(TreeDataGridColumnHeaders.Microstructure.H,
                        x => x.H),
                    new TextColumn<MicrostructureResultsToShow, int?>(TreeDataGridColumnHeaders.Microstructure.K,
                        x => x.K),
                    new TextColumn<MicrostructureResultsToShow, int?>(TreeDataGridColumnHeaders.Microstructure.L,
                        x => x.L),
                }
            };
        // Runs the column pass by hand so the optional columns match the initial data before any
        // row change is raised.
        Rows_CollectionChanged(null, null);
        this._source.RowSelection!.SingleSelect = false;
        this._source.RowSelection!.AnchorIndex = 0;
        // Subscribed after the first pass. The handler reads vm without a null check, so it relies
        // on the guard above having seen a view model.
        this._source.Rows.CollectionChanged += Rows_CollectionChanged;
    }

    private void Rows_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs? e)
    {
        var ind = indexColumn(TreeDataGridColumnHeaders.Microstructure.Size);
        // Only top-level rows are checked, not SubMicrostructures. A value counts as present if it
        // is neither NaN nor 0.0. For example, rows whose Size values are NaN and 0.0 remove the
        // column, while a single row with 2.5 keeps it.
        if (vm.Microstructures.Any(x => !x.Size.Value.IsNaN() && x.Size.Value != 0.0))
        {
            // Added columns go to the end of the list. A column that reappears therefore lands
            // after any optional columns already shown, not in its first position.
            if (ind < 0)
                _source!.Columns.Add(new TextColumn<MicrostructureResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Microstructure.Size,
                    x => x.Size));
        }
        else
        {
            if (ind >= 0)
                _source!.Columns.RemoveAt(ind);
        }
        
        ind = indexColumn(TreeDataGridColumnHeaders.Microstructure.ApparentSize);
        if (vm.Microstructures.Any(x => !x.ApparentSize.Value.IsNaN() && x.ApparentSize.Value != 0.0))
        {
            if (ind < 0)
                _source!.Columns.Add(new TextColumn<MicrostructureResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Microstructure.ApparentSize,
                    x => x.ApparentSize));
        }
        else
        {
            if (ind >= 0)
                _source!.Columns.RemoveAt(ind);
        }

        ind = indexColumn(TreeDataGridColumnHeaders.Microstructure.StrainRms);
        if (vm.Microstructures.Any(x => !x.StrainRMS.Value.IsNaN() && x.StrainRMS.Value != 0.0))
        {
            if (ind < 0)
                _source!.Columns.Add(new TextColumn<MicrostructureResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Microstructure.StrainRms,
                    x => x.StrainRMS));
        }
        else
        {
            if (ind >= 0)
                _source!.Columns.RemoveAt(ind);
        }
        
        ind = indexColumn(TreeDataGridColumnHeaders.Microstructure.StrainMax);
        if (vm.Microstructures.Any(x => !x.StrainMax.Value.IsNaN() && x.StrainMax.Value != 0.0))
        {
            if (ind < 0)
                _source!.Columns.Add(new TextColumn<MicrostructureResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Microstructure.StrainMax,
                    x => x.StrainMax));
        }
        else
        {
            if (ind >= 0)
                _source!.Columns.RemoveAt(ind);
        }
    }

    /// <summary>
    /// Finds a column by its header in the current column list. Callers treat a negative result as
    /// absent, and this must run only after _source is built.
    /// </summary>
    private int indexColumn(ColumnHeaderInfo? header)
    {
        return TreeDataGridColumnLookup.IndexOf(_source!.Columns, header);
    }
}
