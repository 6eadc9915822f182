/*
 * Code-behind for a view with two grids of search-match phases, candidates and chosen, bound to
 * collections on a SearchMatchToolViewModel. It keeps row selection and view-model selection
 * properties in step in both directions. Each time a new view model arrives it rebuilds both grid
 * sources and moves its PropertyChanged subscription to the new model. Double-tap and
 * drag-and-drop handlers are attached only once and always read the current vm field. A drag from
 * one grid to the other calls Choose or RemoveChosen. The dragged phase is kept in a field while
 * the drag runs, and the transfer data only carries a marker.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.DiffractogramProcessing;
using Pelrenia.SearchMatch.Contracts;
using System.ComponentModel;
using System.Globalization;

namespace Brivirel.Views.DiffractogramProcessing;

/// <summary>Body of the Search Match tool.</summary>
public partial class SearchMatchToolView : UserControl
{
    /// <summary>
    /// The bound view model; it stays null until a SearchMatchToolViewModel data context arrives.
    /// </summary>
    private SearchMatchToolViewModel? vm;
    private FlatTreeDataGridSource<SearchMatchPhase>? _candSource;
    private FlatTreeDataGridSource<SearchMatchPhase>? _chosenSource;

    public SearchMatchToolView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => OnDataContextChanged();
    }

    private void OnDataContextChanged()
    {
        // A context that is not this view-model type, or is the same instance, changes nothing,
        // and the previous vm and its subscription are kept.
        if (DataContext is not SearchMatchToolViewModel model || model == vm)
        {
            return;
        }
        // Unsubscribing the old model stops its selection changes from moving rows in this view.
        if (vm is not null)
        {
            vm.PropertyChanged -= OnViewModelPropertyChanged;
        }
        vm = model;
        vm.PropertyChanged += OnViewModelPropertyChanged;

        // Candidates grid: phases found, one row each.
        _candSource = new FlatTreeDataGridSource<SearchMatchPhase>(vm.Candidates)
        {
            Columns =
            {
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Database, x => x.DatabaseLabel, new GridLength(96), NoSort()),
                new TextColumn<SearchMatchPhase, int>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Entry, x => x.EntryId, new GridLength(70), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Name, x => x.Name, new GridLength(120), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Formula, x => x.Formula, new GridLength(110), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.SpaceGroup, x => x.SpaceGroup, new GridLength(90), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.FigureOfMerit, x => Fmt1(x.Score.FigureOfMerit), new GridLength(58), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Coverage, x => Fmt2(x.Score.Coverage), new GridLength(55), NoSort()),
            },
        };
        // Single selection makes SelectedItem correspond to the one SelectedCandidate on the view
        // model.
        _candSource.RowSelection!.SingleSelect = true;
        _candSource.RowSelection.SelectionChanged += CandidateSelectionChanged;
        CandidatesTree.Source = _candSource;

        // Chosen grid: phases confirmed present.
        _chosenSource = new FlatTreeDataGridSource<SearchMatchPhase>(vm.Chosen)
        {
            Columns =
            {
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Database, x => x.DatabaseLabel, new GridLength(96), NoSort()),
                new TextColumn<SearchMatchPhase, int>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Entry, x => x.EntryId, new GridLength(70), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Name, x => x.Name, new GridLength(120), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.Formula, x => x.Formula, new GridLength(110), NoSort()),
                new TextColumn<SearchMatchPhase, string>(
                    Brivirel.Services.TreeDataGridColumnHeaders.SearchMatch.FigureOfMerit, x => Fmt1(x.Score.FigureOfMerit), new GridLength(58), NoSort()),
            },
        };
        // Multi-selection is allowed here, so ChosenSelectionChanged copies every selected row to
        // the view model.
        _chosenSource.RowSelection!.SingleSelect = false;
        _chosenSource.RowSelection.SelectionChanged += ChosenSelectionChanged;
        ChosenTree.Source = _chosenSource;
        // This must be read before WireDragDrop sets the flag, or the double-tap handlers below
        // would never be added.
        bool firstWiring = !_dragDropWired;
        WireDragDrop();

        // Double-click a row to open the entry card of the selected phase. These handlers read the
        // vm field, so they are added only once.
        if (firstWiring)
        {
            // The lambda reads the vm field when it fires, so after a rebind it acts on the new
            // view model.
            CandidatesTree.DoubleTapped += (_, _) =>
            {
                if (vm?.SelectedCandidate is { } phase)
                {
                    vm.RequestEntryCard(phase);
                }
            };
            ChosenTree.DoubleTapped += (_, _) =>
            {
                if (vm?.SelectedChosen is { } phase)
                {
                    vm.RequestEntryCard(phase);
                }
            };
        }
    }

    private void CandidateSelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<SearchMatchPhase> e)
    {
        if (vm is not null)
        {
            // When nothing is selected SelectedItem is null, which also clears the view model's
            // selection.
            vm.SelectedCandidate = _candSource?.RowSelection?.SelectedItem;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only SelectedCandidateOrder changes are handled, and SelectedCandidate is then mapped to
        // a row. For example, if it is the third item in Candidates, IndexOf gives 2 and row 2 is
        // selected. A null or absent phase gives -1, and the grid selection is left as it was.
        if (e.PropertyName != nameof(SearchMatchToolViewModel.SelectedCandidateOrder) || vm is null)
        {
            return;
        }
        ITreeDataGridRowSelectionModel<SearchMatchPhase>? selection = _candSource?.RowSelection;
        if (selection is null)
        {
            return;
        }
        SearchMatchPhase? phase = vm.SelectedCandidate;
        int index = phase is not null ? vm.Candidates.IndexOf(phase) : -1;
        if (index >= 0)
        {
            selection.SelectedIndex = index;
        }
    }

    private void ChosenSelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<SearchMatchPhase> e)
    {
        if (vm is null)
        {
            return;
        }
        // SelectedChosen takes the model's single SelectedItem, while SelectedChosenPhases is
        // cleared and refilled with the whole selection.
        vm.SelectedChosen = _chosenSource?.RowSelection?.SelectedItem;
        vm.SelectedChosenPhases.Clear();
        IReadOnlyList<SearchMatchPhase>? selected = _chosenSource?.RowSelection?.SelectedItems;
        if (selected is null)
        {
            return;
        }
        foreach (SearchMatchPhase phase in selected)
        {
            if (phase is not null)
            {
                vm.SelectedChosenPhases.Add(phase);
            }
        }
    }

    // ---- drag-and-drop between the Candidates and Chosen grids ----

    private static readonly DataFormat<string> PhaseDragFormat = DataFormat.CreateStringApplicationFormat("brivirel-searchmatch-phase");
    /// <summary>
    /// Ensures WireDragDrop attaches its handlers only once per view.
    /// </summary>
    private bool _dragDropWired;
    /// <summary>
    /// Set only while DoDragDropAsync is pending; the drag-over and drop handlers use it to find
    /// the phase being moved.
    /// </summary>
    private SearchMatchPhase? _draggedPhase;
    /// <summary>
    /// Drag state is armed by a left press and cleared once a drag starts, the button is found
    /// released, or a non-left press arrives.
    /// </summary>
    private SearchMatchPhase? _dragPhase;
    private Avalonia.Point? _dragStart;
    private PointerPressedEventArgs? _dragPress;

    private void WireDragDrop()
    {
        if (_dragDropWired)
        {
            return;
        }
        _dragDropWired = true;
        foreach (TreeDataGrid grid in new[] { CandidatesTree, ChosenTree })
        {
            // Tunnel routing lets the view see presses and moves before the grid's own row
            // handling.
            grid.AddHandler(InputElement.PointerPressedEvent, OnGridPointerPressed, RoutingStrategies.Tunnel);
            grid.AddHandler(InputElement.PointerMovedEvent, OnGridPointerMoved, RoutingStrategies.Tunnel);
            DragDrop.SetAllowDrop(grid, true);
            // Direct and Bubble routing lets drops over child cells reach the grid-level handlers.
            grid.AddHandler(DragDrop.DragOverEvent, OnGridDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            grid.AddHandler(DragDrop.DropEvent, OnGridDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }
    }

    /// <summary>
    /// The phase comes from the source element's DataContext or the nearest ancestor whose
    /// DataContext is a SearchMatchPhase. A press outside any row gives null, and then no drag is
    /// armed.
    /// </summary>
    private static SearchMatchPhase? PhaseUnderPointer(PointerEventArgs e)
    {
        if (e.Source is not Visual visual)
        {
            return null;
        }
        return (visual as StyledElement)?.DataContext as SearchMatchPhase
            ?? visual.GetVisualAncestors().Select(a => (a as StyledElement)?.DataContext).OfType<SearchMatchPhase>().FirstOrDefault();
    }

    private void OnGridPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left button-down arms a drag.
        if (!e.GetCurrentPoint(sender as Visual).Properties.IsLeftButtonPressed)
        {
            // A press with no left button clears any armed drag.
            _dragPhase = null;
            _dragStart = null;
            _dragPress = null;
            return;
        }
        _dragPhase = PhaseUnderPointer(e);
        _dragStart = e.GetPosition(sender as Visual);
        // The press args are kept because DoDragDropAsync starts the drag from them.
        _dragPress = e;       // press args the drag start needs
    }

    private async void OnGridPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_dragPhase is null || _dragStart is null || _dragPress is null)
        {
            return;
        }
        // If the button is no longer down, the drag is abandoned.
        if (!e.GetCurrentPoint(sender as Visual).Properties.IsLeftButtonPressed)
        {
            _dragPhase = null;      // the button went up without a move event (or was released outside the window)
            _dragStart = null;
            _dragPress = null;
            return;
        }
        var p = e.GetPosition(sender as Visual);
        // A move shorter than 4 pixels on both axes stays a click. From (10,10), a move to (13,12)
        // does nothing, while a move to (14,10) starts a drag because the X difference of 4 is not
        // below 4.
        if (Math.Abs(p.X - _dragStart.Value.X) < 4 && Math.Abs(p.Y - _dragStart.Value.Y) < 4)
        {
            return;
        }
        // State is cleared before the await so that moves during the drag cannot start a second
        // one.
        SearchMatchPhase phase = _dragPhase;
        PointerPressedEventArgs press = _dragPress;
        _dragPhase = null;
        _dragStart = null;
        _dragPress = null;
        var data = new DataTransfer();
        // The payload is only a marker string. The phase itself is taken from _draggedPhase, so
        // data carrying this format without a pending drag is refused.
        data.Add(DataTransferItem.Create(PhaseDragFormat, "phase"));
        _draggedPhase = phase;
        // Any exception from the drag is swallowed. The finally block always clears _draggedPhase,
        // so later drops with this format are rejected.
        try { await DragDrop.DoDragDropAsync(press, data, DragDropEffects.Move); }
        catch { }
        finally { _draggedPhase = null; }
    }

    private void OnGridDragOver(object? sender, DragEventArgs e)
    {
        // Move is shown only when the phase belongs to the other grid's collection; dropping onto
        // its own grid shows None.
        e.DragEffects = IsValidPhaseDrop(sender!, e.DataTransfer) ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnGridDrop(object? sender, DragEventArgs e)
    {
        // The event is marked handled even when the drop is rejected.
        e.Handled = true;
        if (vm is null || !e.DataTransfer.Contains(PhaseDragFormat) || _draggedPhase is null)
        {
            return;
        }
        SearchMatchPhase phase = _draggedPhase;
        // The target grid is identified by comparing the sender with the grid instances, and the
        // phase must still be in the source collection.
        if (sender == ChosenTree && vm.Candidates.Contains(phase))
        {
            vm.Choose(phase);
        }
        else if (sender == CandidatesTree && vm.Chosen.Contains(phase))
        {
            vm.RemoveChosen(phase);
        }
    }

    /// <summary>
    /// This applies the same acceptance rule as OnGridDrop, so a change to one should be made in
    /// both.
    /// </summary>
    private bool IsValidPhaseDrop(object targetGrid, IDataTransfer data)
    {
        if (vm is null || !data.Contains(PhaseDragFormat) || _draggedPhase is null)
        {
            return false;
        }
        SearchMatchPhase phase = _draggedPhase;
        return (targetGrid == ChosenTree && vm.Candidates.Contains(phase))
            || (targetGrid == CandidatesTree && vm.Chosen.Contains(phase));
    }

    /// <summary>
    /// Sorting is turned off for every column so rows stay in collection order. In the score
    /// formatters below, the invariant culture always uses a period separator, so 12.345 becomes
    /// "12.3" with F1 and 0.5 becomes "0.50" with F2.
    /// </summary>
    private static TextColumnOptions<SearchMatchPhase> NoSort() =>
        new() { CanUserSortColumn = false };
    /// <summary>One-decimal number formatting for the score columns.</summary>
    public static string Fmt1(double v) => v.ToString("F1", CultureInfo.InvariantCulture);
    /// <summary>Two-decimal number formatting for the score columns.</summary>
    public static string Fmt2(double v) => v.ToString("F2", CultureInfo.InvariantCulture);
}
