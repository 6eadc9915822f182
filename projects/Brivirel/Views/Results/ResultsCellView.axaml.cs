/*
 * Shows a view model's atom results and atom positions in two flat tree grids, with the atom
 * grid's selection passed back to the view model. AssociatedVM runs InitialOperations and then
 * binds both grids. InitialOperations builds the two sources from the view model's collections,
 * but only on the first call that has a view model. Optional displacement columns sit right after
 * the Uiso column, and they are resynced from the view model's Show flags each time the atom
 * collection changes. Enter clears the current atom selection.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Brivirel.CustomControls;
using Brivirel.Models.Results;
using Brivirel.Services;
using Brivirel.ViewModels.Results;
using Pelrenia.Objects.Atoms;

namespace Brivirel.Views.Results;

public partial class ResultsCellView : UserControlViewModelInterface<ResultsCellViewModel>
{
    public ResultsCellView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both stay null until InitialOperations runs with a view model, and later associations reuse
    /// them.
    /// </summary>
    private FlatTreeDataGridSource<AtomResultsToShow>? _sourceAtoms;
    private FlatTreeDataGridSource<double[]>? _sourceAtomPositions;

    /// <summary>
    /// If no view model is attached yet, both grids get a null Source. A later call builds the
    /// sources and binds them.
    /// </summary>
    protected override void AssociatedVM() {
        InitialOperations();

        listAtom.Source = _sourceAtoms;
        listAtomPosition.Source = _sourceAtomPositions;
    }

    private void InitialOperations() {
        // Sources are built once, so they stay bound to the collections of the first view model
        // they saw.
        if (_sourceAtoms is not null || vm is null) return;

        // A coordinate with a real, non-zero ESD shows its NumberText. Otherwise the value is
        // rounded to four decimals, passed through DoubleCloseToStringFraction, and has its spaces
        // removed.
        _sourceAtoms = new FlatTreeDataGridSource<AtomResultsToShow>(vm.Atoms) {
            Columns = {
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.Type, x => x.Type.FirstLetterToUpperStric()),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.Label, x => x.Label),
                new TextColumn<AtomResultsToShow, int>(TreeDataGridColumnHeaders.Atoms.Multiplicity, x => x.Multiplicity),
                new TextColumn<AtomResultsToShow, char>(TreeDataGridColumnHeaders.Atoms.Wyckoff, x => x.Wyckoff),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.Symmetry, x => x.Symmetry),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.X, x => x.X.ESD.IsNotNaN() && x.X.ESD != 0 ? x.X.NumberText : x.X.Value.RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.Y, x => x.Y.ESD.IsNotNaN() && x.Y.ESD != 0 ? x.Y.NumberText : x.Y.Value.RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.Z, x => x.Z.ESD.IsNotNaN() && x.Z.ESD != 0 ? x.Z.NumberText : x.Z.Value.RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
                new TextColumn<AtomResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Atoms.Occupation, x => x.Occupation),
                new TextColumn<AtomResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Atoms.Uiso, x => x.Uiso),
                new TextColumn<AtomResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Atoms.FPrime, x => x.FPrime),
                new TextColumn<AtomResultsToShow, NumberESD>(TreeDataGridColumnHeaders.Atoms.FDoublePrime, x => x.FDoublePrime),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.PatternShare, x => x.PatternShareText),
                new TextColumn<AtomResultsToShow, string>(TreeDataGridColumnHeaders.Atoms.ElectronShare, x => x.ElectronShareText),
                SeverityColumn.Create<AtomResultsToShow>(TreeDataGridColumnHeaders.Atoms.Flag, x => x.Level),
            }
        };
        // Single selection keeps SetSelectedAtoms to at most one atom. The anchor starts at the
        // first row.
        _sourceAtoms.RowSelection!.SingleSelect = true;
        _sourceAtoms.RowSelection.AnchorIndex = 0;
        _sourceAtoms.RowSelection.SelectionChanged += RowSelection_SelectionChanged;

        // Columns are first set here. After that they are resynced only when vm.Atoms raises
        // CollectionChanged, not when a Show flag alone changes.
        SyncDisplacementColumns();
        vm.Atoms.CollectionChanged += (_, _) => SyncDisplacementColumns();

        // Each row is an array read at indexes 0, 1 and 2 as X, Y and Z, so it needs at least
        // three elements.
        _sourceAtomPositions = new FlatTreeDataGridSource<double[]>(vm.AllAtomPositions) {
            Columns = {
                new TextColumn<double[], string>(TreeDataGridColumnHeaders.AtomPositions.X, x => x[0].RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
                new TextColumn<double[], string>(TreeDataGridColumnHeaders.AtomPositions.Y, x => x[1].RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
                new TextColumn<double[], string>(TreeDataGridColumnHeaders.AtomPositions.Z, x => x[2].RoundDecimal(4).DoubleCloseToStringFraction(true).Replace(" ", string.Empty)),
            }
        };
        _sourceAtomPositions.RowSelection!.SingleSelect = true;
        _sourceAtomPositions.RowSelection.AnchorIndex = 0;
    }

    /// <summary>
    /// Adds or removes the four displacement columns so that the visible ones sit in a fixed order
    /// right after Uiso.
    /// </summary>
    private void SyncDisplacementColumns() {
        if (vm is null || _sourceAtoms is null) return;

        // Casting the first lambda to an Expression fixes the tuple element type, so the other
        // lambdas are typed the same way.
        var displacementColumns = new[] {
            (TreeDataGridColumnHeaders.AtomDisplacement.UTotal, vm.ShowUTotalColumn, (System.Linq.Expressions.Expression<Func<AtomResultsToShow, string>>)(x => x.UTotalText)),
            (TreeDataGridColumnHeaders.AtomDisplacement.UStatic, vm.ShowUStaticColumn, x => x.UStaticText),
            (TreeDataGridColumnHeaders.AtomDisplacement.UStaticCorrelated, vm.ShowUStaticCorrelatedColumn, x => x.UStaticCorrelatedText),
            (TreeDataGridColumnHeaders.AtomDisplacement.DebyeTemperature, vm.ShowDebyeTemperatureColumn, x => x.DebyeTemperatureText),
        };

        // Example: with Uiso at index 9, visible UTotal is inserted at 10. Hidden UStatic and
        // UStaticCorrelated leave insertIndex at 11, so a visible DebyeTemperature goes in at 11.
        var insertIndex = TreeDataGridColumnLookup.IndexOf(_sourceAtoms.Columns, TreeDataGridColumnHeaders.Atoms.Uiso) + 1;

        foreach (var displacement in displacementColumns) {
            var identifier = displacement.Item1;
            var visible = displacement.Item2;
            var selector = displacement.Item3;
            var currentIndex = TreeDataGridColumnLookup.IndexOf(_sourceAtoms.Columns, identifier);

            // A column is inserted only when it is absent and removed only when it is present, so
            // repeated syncs change nothing.
            if (visible && currentIndex < 0) {
                _sourceAtoms.Columns.Insert(
                    insertIndex,
                    new TextColumn<AtomResultsToShow, string>(identifier, selector)
                );
            } else if (!visible && currentIndex >= 0) {
                _sourceAtoms.Columns.RemoveAt(currentIndex);
            }

            // Only a visible column takes a slot. A removed one frees its position for the next
            // column.
            if (visible) {
                insertIndex++;
            }
        }
    }

    private void RowSelection_SelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<AtomResultsToShow> e) {
        if (vm is null) return;

        // If the atom source is missing, the view model gets an empty selection.
        vm.SetSelectedAtoms(_sourceAtoms?.RowSelection!.SelectedItems ?? []);
    }

    private void KeyDown_(object? sender, KeyEventArgs e) {
        if (e.Key == Key.Enter) {
            if (_sourceAtoms?.RowSelection!.SelectedItems.Count > 0) {
                // Setting the index to -1 clears the selection. That raises SelectionChanged,
                // which then passes the empty selection on to the view model.
                _sourceAtoms.RowSelection.SelectedIndex = -1;
            }
        }
    }
}
