/*
 * Shows the view model's crystal list in a multi-select grid and reports the selected rows back to
 * it. When a view model is attached, the grid source and its seven non-sortable columns are built
 * once, then rows are loaded from the view model's Crystals, and later changes to that property
 * reload them. Each selection change sends the selected rows with a nonzero database id to the
 * view model. An 'S' interaction selects a row by index on the UI thread, and Escape clears the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using BaseLibrary;
using BaseLibrary.Text;
using Brivirel.Business.Crystals;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Crystals;
using Brivirel.ViewModels.Library;

namespace Brivirel.Views.Library;

/// <summary>
///  Show materials with properties in a tree data grid.
/// </summary>
public partial class LibraryMyCrystalsView : UserControlViewModelInterface<LibraryMyCrystalsViewModel> {
    public LibraryMyCrystalsView()
    {
        InitializeComponent();
    }

  private FlatTreeDataGridSource<CrystalToShow>? sourceCrystals;
  private IUIThreadServices? iUIThreadServices;

  /// <summary>
  /// Runs on every view model association: the source is built only the first time a view model
  /// exists, but it is reassigned to the grid and the rows are reloaded on each call.
  /// </summary>
  protected override void AssociatedVM() {
    InitialOperations();
    crystalList.Source = sourceCrystals;
    UpdateItems();
  }

  private void InitialOperations() {
    // This guard stops columns and event handlers from being added twice when a view model is
    // associated again.
    if (sourceCrystals != null) {
      return;
    }

    // Without a view model nothing is built, so sourceCrystals stays null and a later association
    // tries again.
    if (vm == null) {
      return;
    }

    // The source starts empty; UpdateItems fills in the rows.
    sourceCrystals = new FlatTreeDataGridSource<CrystalToShow>(Array.Empty<CrystalToShow>());

    // DB Crystal Id
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, int>(TreeDataGridColumnHeaders.MyCrystals.Id,
      x => x.DBCrystalId,
      width: new GridLength(60.0),
      NoSort()));

    // Database
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.Database,
      x => x.Database,
      width: new GridLength(100.0),
      NoSort()));

    // Code
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.Code,
      x => x.Code,
      width: new GridLength(100.0),
      NoSort()));

    // Name (mineral name)
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.Name,
      x => string.IsNullOrWhiteSpace(x.MineralName) ? x.ChemicalName : x.MineralName,
      width: new GridLength(120.0),
      NoSort()));

    // Composition
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.Composition,
      x => x.ChemicalFormulaDisplay,
      width: new GridLength(120.0),
      NoSort()));

    // Lattice
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.Lattice,
      x => x.Lattice.HasValue ? x.Lattice.Value.ToString() : string.Empty,
      width: new GridLength(100.0),
      NoSort()));

    // Space group
    sourceCrystals.Columns.Add(new TextColumn<CrystalToShow, string>(TreeDataGridColumnHeaders.MyCrystals.SpaceGroup,
      x => x.SpaceGroup == null ? string.Empty : x.SpaceGroup.Value.HermannMauguin!.ToLower().FirstLetterToUpper(),
      width: new GridLength(100.0),
      NoSort()));

    // Several rows can be selected at once, and the anchor starts at the first row.
    sourceCrystals.RowSelection!.SingleSelect = false;
    sourceCrystals.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
    sourceCrystals.RowSelection.AnchorIndex = 0;

    // Because of the guard above, this handler is subscribed only once, to the first view model
    // seen.
    vm.PropertyChanged += OnVmPropertyChanged;
  }

  private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e) {
    if (e.PropertyName == nameof(LibraryMyCrystalsViewModel.Crystals)) {
      UpdateItems();
    }
  }

  private void UpdateItems() {
    if (sourceCrystals == null || vm == null) {
      return;
    }

    // The handler is detached while Items is replaced, so selection changes caused by swapping the
    // rows are not forwarded to the view model; the finally block reattaches it even if the
    // assignment throws.
    sourceCrystals.RowSelection!.SelectionChanged -= RowSelection_SelectionChanged;

    try {
      // A null Crystals collection leaves the grid empty instead of failing.
      sourceCrystals.Items = (IEnumerable<CrystalToShow>?)vm.Crystals ?? Array.Empty<CrystalToShow>();
    } finally {
      sourceCrystals.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
    }
  }

  private static TextColumnOptions<CrystalToShow> NoSort() {
    return new TextColumnOptions<CrystalToShow> {
      CanUserSortColumn = false
    };
  }

  protected override async Task<object?> InteractionInvoke(char type, object parameters) {
    object? res = null;
    try {
      res = await base.InteractionInvoke(type, parameters);
    } catch (Exception) {
      throw;
    }

    // A result from the base handler wins; only when it returns null is type 'S' handled here, and
    // every other case returns null.
    if (res != null) {
      return res;
    }

    // An 'S' with an int selects that row, so 3 selects the fourth row; the work is run on the UI
    // thread.
    if (type == 'S' && parameters is int ind) {
      await iUIThreadServices!.RunOnUIThreadAsync(() => { SelectFromIndex(ind); });
    }

    return null;
  }

  private void RowSelection_SelectionChanged(object? sender,
                                             TreeSelectionModelSelectionChangedEventArgs<CrystalToShow> e) {
    if (vm == null || sourceCrystals == null) {
      return;
    }

    // Null entries and rows with DBCrystalId 0 are dropped, so a selection with ids 12, 0 and 7
    // sends 12 and 7. An empty list is still sent, so the view model also learns when the
    // selection is cleared.
    IReadOnlyList<CrystalToShow> selectedItems = sourceCrystals.RowSelection!.SelectedItems;
    List<CrystalToShow> entries = new(selectedItems.Count);
    foreach (var item in selectedItems) {
      if (item != null && item.DBCrystalId != 0) {
        entries.Add(item);
      }
    }

    vm.SetSelectedEntry(entries);
  }

  private void SelectFromIndex(int ind) {
    if (sourceCrystals == null) {
      return;
    }

    // Setting SelectedIndex replaces the selection with that single row and raises
    // SelectionChanged, which notifies the view model.
    sourceCrystals.RowSelection!.SelectedIndex = ind;
  }

  private void WhenKeyPress(object? sender, KeyEventArgs e) {
    // Clear all selections when press ESC
    if (e.Route == RoutingStrategies.Bubble && e.Key == Key.Escape) {
      // Index -1 clears the selection, and it is set only when something is selected; the handler
      // then sends an empty list.
      if (sourceCrystals?.RowSelection!.SelectedItems?.Count > 0) {
        sourceCrystals.RowSelection.SelectedIndex = -1;
      }
    }
  }
}
