/*
 * Shows a crystal's atoms and its reflections in two read-only grids bound to the view model's
 * collections, and keeps the atom selection in step with the view model. Once a view model is
 * associated, the grid sources are built a single time and attached. Atom row changes are pushed
 * to the view model, and the view model can in turn ask the view to select a row through an 'S'
 * interaction carrying an index. Pressing Escape in a grid clears the atom selection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Crystals;
using Pelrenia.CIF;
using System;
using System.Threading.Tasks;

namespace Brivirel.Views.Library;

public partial class LibraryMyCrystalsPropertiesView : UserControlViewModelInterface<LibraryMyCrystalsPropertiesViewModel>
{
	public LibraryMyCrystalsPropertiesView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Built from vm.Crystal.Atoms in InitialOperations and null until a view model is present,
	/// which the handlers below check for.
	/// </summary>
	FlatTreeDataGridSource<AtomToShow> sourceAtom;

	FlatTreeDataGridSource<DBReflection> sourceReflection;

	/// <summary>
	/// InitialOperations runs before the assignments so the grids receive freshly built sources;
	/// with no view model set, both sources are still null here.
	/// </summary>
	protected override void AssociatedVM()
	{
		InitialOperations();
		atomList.Source = sourceAtom;
		reflectionList.Source = sourceReflection;
	}

	private void InitialOperations()
	{
		// This check makes the method run its body once, so a later association reuses the sources
		// and does not subscribe the selection handler a second time.
		if (sourceAtom is not null)
			return;
		if (vm is null)
			return;

		// Coordinates, occupation and Uiso are rounded to six decimals for display only, so
		// 0.12345678 shows as 0.123457; the anisotropic U columns are nullable and passed through
		// unrounded.
		sourceAtom = new FlatTreeDataGridSource<AtomToShow>(vm.Crystal.Atoms)
		{
			Columns =
			{
				new TextColumn<AtomToShow,string>(TreeDataGridColumnHeaders.MyCrystalAtoms.Atom, x => x.AtomUI),
				new TextColumn<AtomToShow,string>(TreeDataGridColumnHeaders.MyCrystalAtoms.Label, x => x.LabelUI),
				new TextColumn<AtomToShow,string>(TreeDataGridColumnHeaders.MyCrystalAtoms.Wyckoff, x => x.WyckUI),
				new TextColumn<AtomToShow,int>(TreeDataGridColumnHeaders.MyCrystalAtoms.Multiplicity, x => x.MultUI),
				new TextColumn<AtomToShow,string>(TreeDataGridColumnHeaders.MyCrystalAtoms.Symmetry, x => x.SymmetryUI),
				new TextColumn<AtomToShow,double>(TreeDataGridColumnHeaders.MyCrystalAtoms.X, x => Math.Round(x.XUI,6)),
				new TextColumn<AtomToShow,double>(TreeDataGridColumnHeaders.MyCrystalAtoms.Y, x => Math.Round(x.YUI,6)),
				new TextColumn<AtomToShow,double>(TreeDataGridColumnHeaders.MyCrystalAtoms.Z, x => Math.Round(x.ZUI,6)),
				new TextColumn<AtomToShow,double>(TreeDataGridColumnHeaders.MyCrystalAtoms.Occupation, x => Math.Round(x.OccupationUI,6)),
				new TextColumn<AtomToShow,double>(TreeDataGridColumnHeaders.MyCrystalAtoms.Uiso, x => Math.Round(x.UisoUI,6)),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U11, x => x.U11Cell),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U22, x => x.U22Cell),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U33, x => x.U33Cell),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U12, x => x.U12Cell),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U13, x => x.U13Cell),
				new TextColumn<AtomToShow,double?>(TreeDataGridColumnHeaders.MyCrystalAtoms.U23, x => x.U23Cell)
			}
		};

		// With single selection, the SelectedItems handed to the view model holds at most one
		// atom.
		sourceAtom.RowSelection.SingleSelect = true;
		sourceAtom.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
		sourceAtom.RowSelection.AnchorIndex = 0;


		// The F2 column displays the Intensity value; D and intensity are rounded to six decimals
		// like the atom columns.
		sourceReflection = new FlatTreeDataGridSource<DBReflection>(vm.Reflections)
		{
			Columns =
			{
				new TextColumn<DBReflection,int>(TreeDataGridColumnHeaders.MyCrystalReflections.H, x=>x.H),
				new TextColumn<DBReflection,int>(TreeDataGridColumnHeaders.MyCrystalReflections.K, x=>x.K),
				new TextColumn<DBReflection,int>(TreeDataGridColumnHeaders.MyCrystalReflections.L, x=>x.L),
				new TextColumn<DBReflection,double>(TreeDataGridColumnHeaders.MyCrystalReflections.D, x=>Math.Round(x.D,6)),
				new TextColumn<DBReflection,double>(TreeDataGridColumnHeaders.MyCrystalReflections.F2, x=>Math.Round(x.Intensity,6))
			}
		};

		sourceReflection.RowSelection.SingleSelect = true;
		sourceReflection.RowSelection.AnchorIndex = 0;
	}

	/// <summary>
	/// The base handler gets the first chance, and any non-null result it produces is returned
	/// unchanged. Otherwise an 'S' request with an int payload selects that atom row, and null is
	/// returned.
	/// </summary>
	protected async override Task<object?> InteractionInvoke(char type, object? parameters)
	{
		object? toReturn;
		try
		{
			toReturn = await base.InteractionInvoke(type, parameters);
		}
		catch (Exception)
		{
			throw;
		}
		if (toReturn is not null)
			return toReturn;


		if (type == 'S' && parameters is int)
		{
			int par = (int)parameters;
			SelectFromIndex(par);
		}

		return null;
	}

	/// <summary>
	/// Forwards the current atom selection, which may be empty, to the view model on every change,
	/// including changes made by SelectFromIndex or Escape.
	/// </summary>
	private void RowSelection_SelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<AtomToShow> e)
	{
		if (vm is null)
			return;

		vm.SetSelectedAtoms(sourceAtom!.RowSelection!.SelectedItems);
	}

	private void SelectFromIndex(int ind)
	{
		if (sourceAtom is null)
			return;
		// Setting the index raises SelectionChanged, so the view model learns of the new selection
		// through RowSelection_SelectionChanged.
		sourceAtom.RowSelection!.SelectedIndex = ind;
	}

	private void TreeDataGrid_KeyUp(object? sender, KeyEventArgs e)
	{
		// Only the bubbling pass is handled, so each Escape press is acted on once.
		if (e.Route != Avalonia.Interactivity.RoutingStrategies.Bubble)
			return;
		if (e.Key != Key.Escape)
			return;

		if (sourceAtom?.RowSelection!.SelectedItems.Count > 0)
		{
			// An index of -1 clears the selection and pushes an empty set to the view model;
			// Handled is set only when there was something to clear, so otherwise Escape reaches
			// other handlers.
			sourceAtom.RowSelection.SelectedIndex = -1;
			e.Handled = true;
		}
	}
}
