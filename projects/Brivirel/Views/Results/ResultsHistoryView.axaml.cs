using System;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;
using Brivirel.Views.Tools;
using Brivirel.Views.Library;

namespace Brivirel.Views.Results;

public partial class ResultsHistoryView : UserControl
{
    private readonly DetachableToolContent mapWindow;
    private ResultsHistoryViewModel history = null!;
    private IDisposable pendingBranchRename;
    private int? lastPressedBranch;
    private DateTime lastBranchPressAt = DateTime.MinValue;

    /// Fixed gap between a branch's left edge and the text's left edge.
    private const double BranchBoxInset = 4;

    public ResultsHistoryView()
    {
        InitializeComponent();
        mapWindow = new DetachableToolContent(this, mapHost, mapContent, "Refinement history",
                                              UpdateMapLayout);
        // Tunnel routing lets Escape reach this view before any focused child can handle it.
        AddHandler(InputElement.KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
        mapPoints.AddHandler(InputElement.KeyDownEvent, OnMapKeyDown, RoutingStrategies.Bubble);
        mapLinks.PointerPressed += OnMapLinksPointerPressed;
        DataContextChanged += (_, _) => OnHistoryChanged();
        UpdateMapLayout();
    }

    /// The detached window as a shared tool window.
    internal Tools.ToolContentWindowHost MapWindowHost => mapWindow.Window;

    protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // Deferred: the window detaches the content, and this view is still mid-attach right here.
        Avalonia.Threading.Dispatcher.UIThread.Post(mapWindow.TakeOverWindow);
    }

    private void OnHistoryChanged()
    {
        CancelPendingBranchRename();
        if (history is not null)
        {
            history.MapFocus.PropertyChanged -= OnFocusPropertyChanged;
            history.PropertyChanged -= OnHistoryPropertyChanged;
            history.Points.CollectionChanged -= OnMapItemsChanged;
            history.Branches.CollectionChanged -= OnMapItemsChanged;
        }
        // Any other data context leaves history null, which unbinds the window and makes the
        // handlers below return early.
        history = DataContext as ResultsHistoryViewModel;
        if (history is not null)
        {
            // Canvas positions only settle once the items are arranged; re-place the editor after.
            history.MapFocus.PropertyChanged += OnFocusPropertyChanged;
            history.PropertyChanged += OnHistoryPropertyChanged;
            history.Points.CollectionChanged += OnMapItemsChanged;
            history.Branches.CollectionChanged += OnMapItemsChanged;
        }
        mapWindow.Bind(history?.MapFocus.Window, history);
        UpdateMapLayout();
    }

    private void OnFocusPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "Focused") return;
        UpdateMapLayout();
        // Focus is only moved when the view is in a window, and posted so it lands after the
        // layout swap has taken effect.
        if (TopLevel.GetTopLevel(this) is not null)
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                (history?.MapFocus.Focused == true ? exitMapFocus : focusMap).Focus(NavigationMethod.Tab));
    }

    /// Escape leaves focus mode, and it has to fire wherever the keyboard is.
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        if (history?.MapFocus.Focused != true) return;
        history.MapFocus.ExitFocusCommand.Execute().Subscribe();
        e.Handled = true;
    }

    // The graph navigates from the keyboard: arrows walk to another point, F2 renames the
    // selected point's branch.
    private void OnMapKeyDown(object sender, KeyEventArgs e)
    {
        if (history is null) return;
        if (e.Key == Key.F2)
        {
            e.Handled = history.BeginBranchRenameOfSelected();
            return;
        }
        System.Windows.Input.ICommand step = e.Key switch
        {
            Key.Left => history.MoveToParentCommand,
            Key.Right => history.MoveToChildCommand,
            Key.Up => history.MoveUpCommand,
            Key.Down => history.MoveDownCommand,
            _ => null
        };
        if (step is null) return;
        step.Execute(null);
        // Focus follows the selection so the next arrow key is still routed to the map.
        FocusSelectedPoint();
        e.Handled = true;
    }

    /// The system double-click interval; 500 ms where the platform has no setting.
    private TimeSpan DoubleClickTime =>
        this.GetPlatformSettings()?.GetDoubleTapTime(PointerType.Mouse) ?? TimeSpan.FromMilliseconds(500);

    private void CancelPendingBranchRename()
    {
        pendingBranchRename?.Dispose();
        pendingBranchRename = null;
    }

    private void OnMapLinksPointerPressed(object sender, global::Avalonia.Input.PointerPressedEventArgs e)
    {
        // This press is the previous pending click's stray second half, however it resolves.
        CancelPendingBranchRename();
        if (history is null || !e.GetCurrentPoint(mapLinks).Properties.IsLeftButtonPressed) return;
        if (mapLinks.BranchNameAt(e.GetPosition(mapLinks)) is not { } branch) return;
        e.Handled = true;
        var key = branch.Key;
        // A failed commit keeps the editor open with its invalid text, so the press neither
        // selects nor renames anything else.
        if (history.BranchEdit.IsEditing && !history.BranchEdit.Commit()) return; // invalid text stays

        // A fast double-click renames at once; the slow-click timer path below is only for single
        // presses.
        if (e.ClickCount >= 2)
        {
            history.BeginBranchRename(key);
            return;
        }
        var now = DateTime.UtcNow;
        // A press on a different branch counts as an unbounded gap, so only two presses on the
        // same branch can form a slow second click.
        var gap = lastPressedBranch == key ? now - lastBranchPressAt : TimeSpan.MaxValue;
        lastPressedBranch = key;
        lastBranchPressAt = now;
        var selected = history.SelectBranchStart(key);
        var doubleClickTime = DoubleClickTime;
        if (!SlowSecondClick.IsRename(selected, gap, doubleClickTime)) return;
        // Only the first of the two pendings fires; the second press cancels it above.
        pendingBranchRename = Avalonia.Threading.DispatcherTimer.RunOnce(() =>
        {
            // Cleared before renaming so a later cancel does not dispose a timer that has already
            // fired.
            pendingBranchRename = null;
            history?.BeginBranchRename(key);
        }, doubleClickTime);
    }

    private void OnHistoryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ResultsHistoryViewModel.EditingBranchKey))
            PlaceBranchNameBox();
    }

    private void OnMapItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Repositioning is only needed while a rename box is open.
        if (history?.EditingBranchKey is null) return;
        // The branch being renamed may first arrive in this same batch.
        Avalonia.Threading.Dispatcher.UIThread.Post(PlaceBranchNameBox);
    }

    /// Lays the rename box over the name of the branch being edited.
    internal void PlaceBranchNameBox()
    {
        if (history?.EditingBranchKey is not { } key) return;
        if (mapLinks.BranchNameOrigin(key) is not { } origin) return;
        // Clamped at zero so a name near the top or left edge does not give the box a negative
        // margin.
        branchName.Margin = new Thickness(Math.Max(0, origin.X - BranchBoxInset),
                                          Math.Max(0, origin.Y - BranchBoxInset), 0, 0);
    }

    /// Moves the cursor onto the map point now selected (arrow navigation deselects the tabs).
    internal void FocusSelectedPoint()
    {
        if (history?.SelectedPoint is not { } point) return;
        // The button for the point is found by its data context, so a point with no realised
        // button is silently skipped.
        mapPoints.GetVisualDescendants().OfType<Button>()
                 .FirstOrDefault(b => ReferenceEquals(b.DataContext, point))
                 ?.Focus(NavigationMethod.Directional);
    }

    private void UpdateMapLayout()
    {
        // A detached map never goes full-screen; focus mode only swaps hosts while the map lives
        // in this view.
        var fullScreen = !mapWindow.IsDetached && history?.MapFocus.Focused == true;
        var target = fullScreen ? mapFocusHost : mapPageHost;
        if (!ReferenceEquals(target.Child, mapPane))
        {
            // A control can have only one parent, so the pane is taken out of its old decorator
            // before being placed in the new one.
            if (mapPane.Parent is Decorator oldParent)
                oldParent.Child = null;
            target.Child = mapPane;
        }
        mapFocusHost.IsVisible = fullScreen;
        pageGrid.IsVisible = !fullScreen;
    }
}
