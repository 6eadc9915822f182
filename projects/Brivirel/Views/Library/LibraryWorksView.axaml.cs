using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Brivirel.CustomControls;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Works;
using ReactiveUI;

namespace Brivirel.Views.Library
{
    public partial class LibraryWorksView : UserControlViewModelInterface<LibraryWorksViewModel>
    {
        private HierarchicalTreeDataGridSource<LibraryTreeNode> treeSource;
        private LibraryWorksViewModel treeVm;
        private bool syncingTreeSelection;

        public LibraryWorksView()
        {
            InitializeComponent();

            // Tunnel phase, so right and middle presses are swallowed before the list box changes
            // its selection.
            lboxWorks.AddHandler(InputElement.PointerPressedEvent, IgnoreNonLeftPress, RoutingStrategies.Tunnel);

            lboxWorks.DoubleTapped += OnWorkDoubleTapped;
            LibraryTree.DoubleTapped += OnWorkDoubleTapped;

            foreach (Control entries in new Control[] { lboxWorks, LibraryTree })
            {
                entries.AddHandler(InputElement.PointerPressedEvent, OnEntryPointerPressed, RoutingStrategies.Tunnel);
                entries.AddHandler(InputElement.PointerMovedEvent, OnEntryPointerMoved, RoutingStrategies.Tunnel);
                DragDrop.SetAllowDrop(entries, true);
                entries.AddHandler(DragDrop.DragOverEvent, OnEntryDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                entries.AddHandler(DragDrop.DropEvent, OnEntryDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            }

            // Mouse XButton1 (back) and the Backspace key (up) in navigation: the press is handled in the tunnel
            // phase, handled events included, so the entries' own click handling can't take it first.
            AddHandler(InputElement.PointerPressedEvent, OnNavigationPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: true);
            AddHandler(InputElement.KeyDownEvent, OnNavigationKeyDown, RoutingStrategies.Bubble);
        }

        private void OnNavigationPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Only XButton1 is taken; other presses continue to the entries untouched.
            if (!e.GetCurrentPoint(this).Properties.IsXButton1Pressed) return;
            if (DataContext is not LibraryWorksViewModel vm) return;
            e.Handled = true;
            // Errors from the command are swallowed here so a failing navigation doesn't surface
            // as an unobserved exception.
            if (((System.Windows.Input.ICommand)vm.BackCommand).CanExecute(null)) vm.BackCommand.Execute().Subscribe(_ => { }, _ => { });
        }

        private void OnNavigationKeyDown(object sender, KeyEventArgs e)
        {
            // Focus must be in the tiles or the tree, so Backspace in the search box or elsewhere
            // keeps its own meaning.
            if (!IsUpKey(e.Key, e.KeyModifiers, e.Source, LibraryTree.IsKeyboardFocusWithin || lboxWorks.IsKeyboardFocusWithin)) return;
            if (DataContext is not LibraryWorksViewModel vm) return;
            e.Handled = true;
            if (((System.Windows.Input.ICommand)vm.UpCommand).CanExecute(null)) vm.UpCommand.Execute().Subscribe(_ => { }, _ => { });
        }

        /// <summary>
        /// Enter in the tree or the tiles opens the selected work, except in a rename box, where Enter keeps the name
        /// (InlineEditBox). A key binding could not tell: it is matched apart from the key's routed handling.
        /// </summary>
        private void OnOpenKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter || e.KeyModifiers != KeyModifiers.None || e.Source is TextBox || DataContext is not LibraryWorksViewModel vm) return;
            e.Handled = true;
            if (((System.Windows.Input.ICommand)vm.OpenCommand).CanExecute(null)) vm.OpenCommand.Execute().Subscribe(_ => { }, _ => { });
        }

        /// <summary>
        /// Backspace without modifiers - step one level toward the Library roots - while the focus is in the
        /// entries and no TextBox is in the source's path, where Backspace keeps its text editing meaning.
        /// </summary>
        internal static bool IsUpKey(Key key, KeyModifiers modifiers, object source, bool focusInEntries)
        {
            if (key != Key.Back || modifiers != KeyModifiers.None || !focusInEntries || source is TextBox) return false;
            var sourceVisual = source as Visual;
            // A source that isn't a Visual has no ancestors to check and counts as outside any
            // TextBox.
            return sourceVisual?.FindAncestorOfType<TextBox>() is null;
        }

        /// <summary>
        /// Opens the selected entry on double-click and cancels a pending rename, so no rename follows the opening.
        /// </summary>
        private void OnWorkDoubleTapped(object sender, TappedEventArgs e)
        {
            CancelPendingRename();
            if (DataContext is LibraryWorksViewModel vm && ((System.Windows.Input.ICommand)vm.OpenCommand).CanExecute(null)) vm.OpenCommand.Execute().Subscribe(_ => { }, _ => { });
        }

        // Rename gesture timing: the second single-click of a slow double-click starts editing, the quick pair of
        // a double-click (and single clicks) do nothing; the pending timer is the single-click resolution wait.
        private WorkInfoBase lastPressedEntry;
        private DateTime lastPressAt;
        private IDisposable pendingRename;

        private WorkInfoBase dragEntry;
        private Point? dragStart;
        private PointerPressedEventArgs dragPress;
        private WorkInfoBase draggedEntry;

        private TimeSpan DoubleClickTime => this.GetPlatformSettings()?.GetDoubleTapTime(PointerType.Mouse) ?? TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The nearest visual ancestor - the clicked one included - whose data context is a <typeparamref name="T"/>.
        /// </summary>
        private static T DataUnder<T>(object source) where T : class
        {
            if (source is not Visual visual) return null;
            // The source's own data context wins over its ancestors', so a nested item resolves to
            // the innermost match.
            return visual.DataContext as T
                   ?? visual.GetVisualAncestors().Select(x => x.DataContext).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The Library entry - hub-query row (tile) or tree row - under the (drag-aware) pointer position.
        /// </summary>
        private static WorkInfoBase EntryUnder(object source) =>
            DataUnder<TileViewModel>(source)?.WorkInfoBase ?? DataUnder<LibraryTreeNode>(source)?.Model;

        /// <summary>
        /// Stops a pending rename timer.
        /// </summary>
        private void CancelPendingRename()
        {
            pendingRename?.Dispose();
            pendingRename = null;
        }

        /// <summary>
        /// Primary-button presses in the icon or list view: pending-rename handling, drag candidate
        /// selection (drag starts in OnEntryPointerMoved once the pointer moved outside the click slop).
        /// </summary>
        private void OnEntryPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Every new press resets the drag candidate and cancels a waiting rename; the state is
            // rebuilt below only for left presses on an entry outside a TextBox.
            CancelPendingRename();
            dragEntry = null;
            dragStart = null;
            dragPress = null;

            var point = e.GetCurrentPoint(sender as Visual);
            if (!point.Properties.IsLeftButtonPressed || e.Source is TextBox) return;

            var entry = EntryUnder(e.Source);
            if (entry is null) return;

            dragEntry = entry;
            dragStart = e.GetPosition(sender as Visual);
            // The press is kept because DoDragDropAsync needs the originating pointer event, not
            // the later move.
            dragPress = e;

            // Rename on the second single-click of a slow double-click on the title of the selected entry: a
            // quick pair is the double-click; tile titles and descriptions and tree row titles count by text hit,
            // so the surrounding area serves selection and dragging.
            var elapsed = ReferenceEquals(entry, lastPressedEntry) ? DateTime.UtcNow - lastPressAt : TimeSpan.MaxValue;
            lastPressedEntry = entry;
            lastPressAt = DateTime.UtcNow;
            var onTitle = e.Source is TextBlock { Name: "tileTitle" or "nodeTitle" };
            var onDescription = e.Source is TextBlock { Name: "tileDescription" };
            // A ClickCount above 1 is the quick pair of a double-click, which opens the entry
            // instead of renaming it.
            if (e.ClickCount != 1 || !(onTitle || onDescription)) return;
            var tile = DataUnder<TileViewModel>(e.Source);
            var node = tile is null ? DataUnder<LibraryTreeNode>(e.Source) : null;
            // Rename starts only on the entry already selected; the first click on an unselected
            // entry just selects it.
            var selected = tile is not null
                ? ReferenceEquals(lboxWorks.SelectedItem, tile)
                : node is not null && ReferenceEquals(treeSource?.RowSelection?.SelectedItem, node);
            var wait = DoubleClickTime;
            if (!SlowSecondClick.IsRename(selected, elapsed, wait)) return;
            // The rename waits one double-click interval so that a following press, which cancels
            // it, can still turn the gesture into a double-click open.
            pendingRename = Avalonia.Threading.DispatcherTimer.RunOnce(() =>
            {
                // Cleared first so a later CancelPendingRename doesn't dispose a timer that
                // already fired.
                pendingRename = null;
                if (tile is not null && onDescription) tile.DescriptionEdit.Begin(tile.WorkInfoBase.Description);
                else if (tile is not null) tile.TitleEdit.Begin(tile.WorkInfoBase.Title);
                else node?.TitleEdit.Begin(node.Model.Title);
            }, wait);
        }

        /// <summary>
        /// Drag: starts once the pointer left the click slop with the left button still down. Project
        /// entries don't drag.
        /// </summary>
        private async void OnEntryPointerMoved(object sender, PointerEventArgs e)
        {
            if (dragEntry is null || dragStart is not { } start || dragPress is not { } press) return;
            if (!e.GetCurrentPoint(sender as Visual).Properties.IsLeftButtonPressed)
            {
                dragEntry = null;
                dragStart = null;
                dragPress = null;
                return;
            }

            var position = e.GetPosition(sender as Visual);
            // A move of under 4 device-independent pixels on both axes from the press point is
            // still a click, so selection and the rename gesture keep working; only a larger move
            // becomes a drag.
            if (Math.Abs(position.X - start.X) < 4 && Math.Abs(position.Y - start.Y) < 4) return;

            // The drag state is cleared before the await, so further move events during the drag
            // don't start a second one.
            var entry = dragEntry;
            dragEntry = null;
            dragStart = null;
            dragPress = null;
            CancelPendingRename();

            // Project entries take part in clicks and renames but are never dragged.
            if (entry is ProjectInfo) return;

            var data = new DataTransfer();
            data.Add(DataTransferItem.Create(EntryDragFormat, "entry"));
            // The transfer carries only a marker; the entry itself travels in this field, so drops
            // are only understood within this view while the drag runs.
            draggedEntry = entry;
            try
            {
                await DragDrop.DoDragDropAsync(press, data, DragDropEffects.Move);
            }
            catch
            {
                // No drag could start; the press stays a normal selection.
            }
            finally
            {
                // Cleared whether the drag ended in a drop, a cancel or a failure, so a later
                // drag-over from elsewhere finds no entry.
                draggedEntry = null;
            }
        }

        /// <summary>
        /// Accepts an entry drag only over a target the dragged entry can move to.
        /// </summary>
        private void OnEntryDragOver(object sender, DragEventArgs e)
        {
            // Handled in every case so outer controls don't override the effect; a null dragged
            // entry or target is left to CanMoveTo.
            e.DragEffects = e.DataTransfer.Contains(EntryDragFormat) && DataContext is LibraryWorksViewModel vm && vm.CanMoveTo(draggedEntry, EntryUnder(e.Source))
                ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Accepted drop target: moving the dragged entry to the target entry.
        /// </summary>
        private async void OnEntryDrop(object sender, DragEventArgs e)
        {
            // Marked handled even when ignored, so the drop doesn't bubble to an outer drop
            // target.
            e.Handled = true;
            if (!e.DataTransfer.Contains(EntryDragFormat) || draggedEntry is not { } entry || DataContext is not LibraryWorksViewModel vm || EntryUnder(e.Source) is not { } target) return;
            try
            {
                await vm.MoveToAsync(entry, target);
            }
            catch
            {
                // Move failed; the entries stay where they were.
            }
        }

        protected override void AssociatedVM()
        {
            base.AssociatedVM();
            // Unhooked from the previous view model first, so a replaced view model no longer
            // drives this tree.
            if (treeVm is not null) treeVm.PropertyChanged -= OnVmPropertyChanged;
            treeVm = vm;
            if (treeVm is null) return;

            treeSource = new HierarchicalTreeDataGridSource<LibraryTreeNode>(treeVm.Tree.Roots)
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<LibraryTreeNode>(
                        new TemplateColumn<LibraryTreeNode>("Name", "LibraryTreeNodeCell", width: new GridLength(1, GridUnitType.Star), options: new TemplateColumnOptions<LibraryTreeNode>{CanUserSortColumn = false, MinWidth = new GridLength(180)}),
                        x => x.Children,
                        null,
                        x => x.IsExpanded),
                    new TextColumn<LibraryTreeNode, string>("Works", x => x.WorksText, width: GridLength.Auto, options: new TextColumnOptions<LibraryTreeNode>{CanUserSortColumn = false}),
                    new TextColumn<LibraryTreeNode, string>("Last run", x => x.Chi2Text, width: GridLength.Auto, options: new TextColumnOptions<LibraryTreeNode>{CanUserSortColumn = false, TextAlignment = Avalonia.Media.TextAlignment.Right}),
                    new TextColumn<LibraryTreeNode, string>("Modified", x => x.ModifiedText, width: GridLength.Auto, options: new TextColumnOptions<LibraryTreeNode>{CanUserSortColumn = false}),
                },
            };
            // Single selection, because the tree mirrors the view model's single EntrySelected.
            treeSource.RowSelection.SingleSelect = true;
            treeSource.RowSelection.SelectionChanged += OnTreeSelectionChanged;
            LibraryTree.Source = treeSource;

            treeVm.PropertyChanged += OnVmPropertyChanged;
            // The tree starts with the view model's current selection instead of waiting for the
            // next change.
            SelectInTree(treeVm.EntrySelected);
        }

        private void OnTreeSelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs<LibraryTreeNode> e)
        {
            // Changes made by SelectInTree are not sent back to the view model, which would loop
            // the selection between both sides.
            if (syncingTreeSelection || treeVm is null) return;
            if (treeSource?.RowSelection?.SelectedItem is { } node) treeVm.SelectEntry(node.Model);
        }

        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LibraryWorksViewModel.EntrySelected))
                SelectInTree(treeVm?.EntrySelected);
        }

        private void SelectInTree(object entry)
        {
            var rows = treeSource?.RowSelection;
            if (rows is null || treeVm is null) return;
            var node = treeVm.Tree.NodeOf(entry as WorkInfoBase);
            // Already selected: returns early so no redundant SelectionChanged is raised.
            if (ReferenceEquals(rows.SelectedItem, node)) return;
            syncingTreeSelection = true;
            try
            {
                // Ancestors are expanded before selecting, since a row inside a collapsed parent
                // has no index path in the visible rows.
                for (var ancestor = node?.Parent; ancestor is not null; ancestor = ancestor.Parent)
                    ancestor.IsExpanded = true;
                // An entry without a node in the tree, null included, clears the selection.
                if (treeVm.Tree.IndexPathOf(node) is not { } indexPath) rows.Clear();
                else rows.SelectedIndex = new IndexPath(indexPath);
            }
            finally
            {
                syncingTreeSelection = false;
            }
        }

        /// <summary>
        /// Container pressing swallows non left button events
        /// </summary>
        public static void IgnoreNonLeftPress(object sender, PointerPressedEventArgs e)
        {
            if (e.Source is Visual sourceVisual && !e.GetCurrentPoint(sourceVisual).Properties.IsLeftButtonPressed)
                e.Handled = true;
        }

        public void SearchGetFocus()
        {
            if (!this.Search.IsKeyboardFocusWithin)
                this.Search.Focus();
        }

        protected override async Task<object> InteractionInvoke(char type, object parameters)
        {
            object result = null!;
            try
            {
                result = await base.InteractionInvoke(type, parameters);
            }
            catch (Exception e)
            {
                throw;
            }
            // A non-null result from the base handler takes precedence; only unhandled interaction
            // types are treated here.
            if (result != null) return result;

            if (type == '1')
            {
                // Move target selection: the entry and the candidate work infos
                if (parameters is object[] { Length: 2 } infosAndSelection &&
                    infosAndSelection[0] is WorkInfoBase entry &&
                    infosAndSelection[1] is IEnumerable<WorkInfoBase> candidates)
                {
                    try
                    {
                        return await SelectProjectInfoToMove(entry, candidates);
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }
                throw new Exception();
            }

            // Unknown interaction types give null.
            return null!;
        }
    }
}
