/*
 * Hosts three LiveCharts cartesian charts (diffractogram, residue and a scrollbar mini chart) that
 * share the view model's draw margin and sync object, and refreshes them by hand. The constructor
 * wires menus, pointer handlers and bounds-change refreshes, but no refresh happens until
 * InstallChartsSyncAndSignal sets chartsSyncReady once a view model is bound or the view
 * reappears. The view model asks for work through InteractionInvoke: 'U' refreshes, and a request
 * made during an update is folded into one repeat when the update finishes. The charts can move
 * into a separate window and come back when it closes, and presses on the main chart reach the
 * view model through LiveCharts commands.
 */
using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.LiveCharts;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using ReactiveUI;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.Windows.Input;
namespace Brivirel.Views.Diffractogram {
    public partial class DiffractogramView : UserControlViewModelInterface<DiffractogramViewModel> {
        private IFileServices fileServices;
        private IUIThreadServices uiThreadServices;
        private FAMenuFlyout flyoutDiff;
        /// <summary>
        /// Gate for TryUpdateChart: set only by InstallChartsSyncAndSignal and cleared by
        /// MarkChartsHidden, so refreshes wait until every chart has its SyncContext.
        /// </summary>
        private bool chartsSyncReady;
        /// <summary>
        /// Recreated by each ObserveChartWindow call, and its Content is non-null while the charts
        /// sit in the separate window.
        /// </summary>
        private DetachedWindowHost<Control>? chartWindow;
        private IDisposable? chartWindowSubscription;
        // Create the LiveCharts commands, in the Constructor, before being defined the properties
        private ReactiveCommand<PointerCommandArgs, Unit> MainPointerPressedCommand;
        private ReactiveCommand<PointerCommandArgs, Unit> MainPointerMoveCommand;
        private ReactiveCommand<PointerCommandArgs, Unit> MainPointerReleasedCommand;
        /// <summary>
        /// Position of a right-button press, held until release to tell a click from a drag.
        /// </summary>
        private Point? pointPressed = null;
        // Benchmarking
        private TimeSpan ti;
        /// <summary>
        /// Set by Diffractogram_UpdateStarted only in ModeDev and consumed by the next
        /// Diffractogram_UpdateFinished.
        /// </summary>
        private bool measuringTime = false;
        /// <summary>
        /// Any number of 'U' requests made while isUpdating is true collapse into this single flag,
        /// which gives one more refresh when the update finishes.
        /// </summary>
        private bool needRepeatUpdate = false;
        private bool isUpdating = false;
        public DiffractogramView() {
            // If the container returns null, construction throws before any control is built.
            uiThreadServices = Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException("IUIThreadServices");
            fileServices = Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException("IFileServices");
            InitializeComponent();
            // The throttle only affects automatic updates, because TryUpdateChart passes
            // Throttling = false.
            diffractogram.UpdaterThrottler = TimeSpan.FromMilliseconds(100);
            residue.UpdaterThrottler = TimeSpan.FromMilliseconds(100);
            scrollbarchart.UpdaterThrottler = TimeSpan.FromMilliseconds(100);
            AvaloniaHelps.ControlChangingSize(diffractogram, 500);
            // The menu is taken from XAML and then detached, so Avalonia does not open it on every
            // right press. Diffractogram_PointerReleased reattaches it just before showing it, and
            // Closed removes it again.
            flyoutDiff = diffractogram.ContextFlyout as FAMenuFlyout;
            flyoutDiff.Closed += (sender, e) => { if (diffractogram.ContextFlyout is not null) { diffractogram.ContextFlyout = null; } };
            diffractogram.ContextFlyout = null!;
            // The lambdas read vm when a command runs, so these exports still work for a view
            // model bound after construction. The same set fills both the chart menu and the
            // export button.
            var chartExports = new ChartExportCommands() {
                SavePng = ChartExportCommand.For(() => vm?.ExportToImageFileCommand, "PNG"),
                SaveSvg = ChartExportCommand.For(() => vm?.ExportToImageFileCommand, "SVG"),
                SaveText = ChartExportCommand.For(() => vm?.ExportToTextFileCommand),
            };
            ChartExportMenuItems.AppendTo(flyoutDiff, chartExports);
            exportButton.Flyout = ChartExportMenuItems.CreateFlyout(chartExports);
            // Keyboard access to the chart menu.
            ChartKeyboardMenu.Attach(diffractogram, () => flyoutDiff);
            // Open the same menu with a right click.
            diffractogram.PointerPressed += Diffractogram_PointerPressed;
            diffractogram.PointerReleased += Diffractogram_PointerReleased;
            // Drag the viewport slider directly: capture the pointer on press so
            // releasing outside the mini chart still ends the gesture cleanly.
            scrollbarchart.PointerPressed += Scrollbarchart_PointerPressed;
            scrollbarchart.PointerCaptureLost += Scrollbarchart_PointerCaptureLost;
            // Every resize asks for a refresh, but the calls made here in the constructor return
            // at once because chartsSyncReady is still false.
            diffractogram.PropertyChanged += (sender, e) => {
                if (e.Property.Name == "Bounds") {
                    TryUpdateChart(diffractogram);
                }
                };
            TryUpdateChart(diffractogram);
            residue.PropertyChanged += (sender, e) => {
                if (e.Property.Name == "Bounds") {
                    TryUpdateChart(residue);
                }
            };
            TryUpdateChart(residue);
            scrollbarchart.PropertyChanged += (sender, e) => {
                if (e.Property.Name == "Bounds") {
                    TryUpdateChart(scrollbarchart);
                }
            };
            TryUpdateChart(scrollbarchart);
            diffractogram.Measuring += Diffractogram_Measuring;
            diffractogram.UpdateFinished += Diffractogram_UpdateFinished;
            diffractogram.UpdateStarted += Diffractogram_UpdateStarted;
            // Create the LiveCharts commands
            MainPointerPressedCommand = ReactiveCommand.Create<PointerCommandArgs>((PointerCommandArgs arg) => { MainPointerDown(arg); });
            MainPointerMoveCommand = ReactiveCommand.Create<PointerCommandArgs>((PointerCommandArgs arg) => { MainPointerMove(arg); });
            MainPointerReleasedCommand = ReactiveCommand.Create<PointerCommandArgs>((PointerCommandArgs arg) => { MainPointerUp(arg); });
            diffractogram.PointerPressedCommand = MainPointerPressedCommand;
            diffractogram.PointerMoveCommand = MainPointerMoveCommand;
            diffractogram.PointerReleasedCommand = MainPointerReleasedCommand;
        }
        protected override void AssociatedVM() {
            //  Associate the components "Series" and "Axes" at the XAML file with the components from the model
            diffractogram.DrawMargin = vm.DrawMargin;
            residue.DrawMargin = vm.DrawMargin;
            scrollbarchart.DrawMargin = vm.DrawMargin;
            // Sync must be installed before UpdateAllCharts, otherwise the chartsSyncReady gate
            // skips that refresh.
            InstallChartsSyncAndSignal();
            UpdateAllCharts();
            ObserveChartWindow();
        }
        // The detached window re-parents the charts, so the panel keeps a notice
        // about where they are and puts them back when the window closes.
        private void ObserveChartWindow() {
            // Rebinding drops the old subscription and window first, so only one window ever
            // follows the current view model.
            if (vm is null) return;
            chartWindowSubscription?.Dispose();
            chartWindow?.Close(); // a VM rebind closes the previous VM's window
            PlaceChartsOnPanel(); // the window is closed right here anyway
            // Captured so the callbacks keep the view model that was bound when the window was
            // created, even after vm changes.
            DiffractogramViewModel model = vm;
            chartWindow = new DetachedWindowHost<Control>(
                create: () => new DiffractogramWindow(),
                onOpened: (w, content) => {
                    w.Content = content;
                    w.DataContext = content is null ? null : model;
                },
                onClosed: (content) => model.ChartWindow.BringBack(),
                onRelocated: () => { },
                ownerWindow: () => TopLevel.GetTopLevel(this) as Window
            );
            // WhenAnyValue also emits the current value, so a view model that is already detached
            // opens the window right away. ObserveOn is there because the handler moves controls.
            chartWindowSubscription = model.ChartWindow.WhenAnyValue(x => x.IsDetached)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(OnChartWindowChanged);
        }
        private void OnChartWindowChanged(bool detached) {
            if (chartWindow is null) { return; }
            if (detached) {
                // A repeated true while the window is showing does nothing.
                if (chartWindow.Content is not null) { return; }
                // Bindings resolve against the window itself: the panel stops
                // providing the context, the window does instead.
                chartsRoot.DataContext = vm;
                // The charts leave the panel before Show, because a control can have only one
                // visual parent.
                chartsHost.Child = null;
                chartWindow.Show(chartsRoot);
                return;
            }
            chartWindow.Close();
            PlaceChartsOnPanel();
            // Reclaimed by a parent that is not on screen now (a minimized main
            // window): the charts stay put and will update on the next appearing.
            if(!this.IsAttachedToVisualTree()) { MarkChartsHidden(); }
        }
        // Charts go home to the panel once the window closes: their hosts are
        // swapped back so the layout picks them up again.
        private void PlaceChartsOnPanel() {
            // Reattaches only when the slot is empty. Clearing the DataContext set at detach lets
            // the panel's context flow in again.
            if (chartsHost.Child is null) { chartsHost.Child = chartsRoot; }
            chartsRoot.ClearValue(StyledElement.DataContextProperty);
        }
        private void MarkChartsHidden() {
            // Stops refreshes and tells the view model, until ViewAppeared reinstalls the sync.
            chartsSyncReady = false;
            ((ChartViewModelBase)vm)?.NotifyChartsSyncReset();
            ((ViewModelPageViewInterface)vm)?.ViewDisappeared();
        }
        void InstallChartsSyncAndSignal() {
            if (vm is null) {
                return;
            }
            // All three charts get the same object, so their updates use one shared context.
            diffractogram.SyncContext = vm.ToSyncThreadSafe;
            residue.SyncContext = vm.ToSyncThreadSafe;
            scrollbarchart.SyncContext = vm.ToSyncThreadSafe;
            chartsSyncReady = true;
            vm.NotifyChartsSyncInstalled();
        }
        protected override void ViewAppeared() {
            // Sync comes first, so chartsSyncReady is true before the base appearance logic runs.
            InstallChartsSyncAndSignal();
            base.ViewAppeared();
        }
        protected override void ViewDisappeared() {
            // Chart window detached: the panel sits on the background tab, but
            // the charts are still on screen (in their own window).
            if (vm?.ChartWindow.IsDetached ?? false) { return; }
            MarkChartsHidden();
        }
        private void Diffractogram_PointerPressed(object? sender, PointerPressedEventArgs e) {
            PointerPoint PP = e.GetCurrentPoint(sender as Control);
            // A right press only records its position and skips capture, and any other press
            // discards a stale position.
            if (PP.Properties.IsRightButtonPressed) {
                pointPressed = PP.Position;
                return;
            } else if (pointPressed is not null) {
                pointPressed = null;
            }
            if (PP.Properties.IsLeftButtonPressed) {
                // Capture keeps a left-button drag on the chart when the pointer leaves it.
                e.Pointer.Capture(diffractogram);
            }
        }
        private void Scrollbarchart_PointerPressed(object? sender, PointerPressedEventArgs e) {
            if (e.GetCurrentPoint(scrollbarchart).Properties.IsLeftButtonPressed) {
                e.Pointer.Capture(scrollbarchart);
            }
        }
        private void Scrollbarchart_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e) {
            vm?.ResetScrollPointerState();
        }
        private void Diffractogram_PointerReleased(object? sender, PointerReleasedEventArgs e) {
            PointerPoint PP = e.GetCurrentPoint(sender as Control);
            if (pointPressed is Point pressed) {
                Point position = PP.Position;
                // Counts as a click only if the pointer moved less than 8 units. For example, a
                // press at (100,100) and a release at (105,104) gives about 6.4 and opens the
                // menu, while a release at (110,100) gives 10 and does not.
                if (Math.Abs(BaseLibrary.Math.MathMethods.DistancePoints(pressed.X, pressed.Y, position.X, position.Y)) < 8) {
                    if (diffractogram.ContextFlyout is null) { diffractogram.ContextFlyout = flyoutDiff; }
                    flyoutDiff.ShowAt(diffractogram, true);
                    e.Handled = true;
                }
            }
            // Cleared after every release, so one press can open the menu at most once.
            pointPressed = null;
        }
        void Diffractogram_UpdateStarted(IChartView chart) {
            if (vm is null || vm.ModeDev == false) { return; }
            // Start time from the shared stopwatch, read back when the update finishes.
            ti = Models.Basic.BrivirelStatic.SW.Elapsed;
            measuringTime = true;
        }
        // Refresh the three synced charts.
        private void UpdateAllCharts() {
            TryUpdateChart(diffractogram);
            TryUpdateChart(residue);
            TryUpdateChart(scrollbarchart);
        }
        /// <summary>
        /// Skips the refresh before sync is installed or while the chart has no axes, then runs one
        /// non-automatic, unthrottled update.
        /// </summary>
        private void TryUpdateChart(CartesianChart chart) {
            if (chartsSyncReady == false) {
                return;
            }
            if (CartesianChartAxesGuard.HasAxes(chart) == false) {
                return;
            }
            // Manual refresh, without throttling.
            chart.CoreChart.Update(ManualChartUpdateParams);
        }
        // LiveCharts-args
        private static readonly ChartUpdateParams ManualChartUpdateParams = new() { IsAutomaticUpdate = false, Throttling = false };
        void Diffractogram_UpdateFinished(IChartView chart) {
            // This handler is only attached to the main chart, so its completion triggers the
            // queued repeat for all three charts.
            if (needRepeatUpdate) {
                needRepeatUpdate = false;
                UpdateAllCharts();
            }
            isUpdating = false;
            // Called after every finished update, whether or not timing is on.
            vm?.UpdatedChart();
            if (measuringTime == false || vm is null || vm.ModeDev == false) { return; }
            measuringTime = false;
            // Time from start to finish, shown with the chart's animation speed and written on the
            // UI thread.
            TimeSpan tf = Models.Basic.BrivirelStatic.SW.Elapsed - ti;
            try {
                uiThreadServices.RunOnUIThreadAsync(() => {
                    BenchmarkerText.Text = AnimationTimingText.Format(tf, diffractogram.AnimationsSpeed);
                });
            } catch (Exception) {
                throw;
            }
        }
        void Diffractogram_Measuring(IChartView chart) {}
        /// <summary>
        /// Commands are single characters. 'L' returns true, 'A' and 'U' return null, and any other
        /// code falls through to null.
        /// </summary>
        protected override async Task<object?> InteractionInvoke(char type, object? parameters) {
            switch (type) {
                case 'L': // LegendRefresh
                    // An IChartLegend is installed and the chart reloaded. Null removes the legend
                    // and unloads the chart, and any other parameter throws.
                    if (parameters is IChartLegend chartLegend) {
                        if (chartLegend is not null) {
                            diffractogram.Legend = chartLegend;
                        }
                        diffractogram.CoreChart.Load();
                        return true;
                    } else if (parameters is null) {
                        diffractogram.Legend = null!;
                        diffractogram.CoreChart.Unload();
                        return true;
                    }
                    throw new Exception();
                case 'A': // AxisInvert
                    break;
                case 'U': // Update chart
                    if (isUpdating == false) {
                        await uiThreadServices.RunOnUIThreadAsync(() => {
                            // isUpdating becomes true only when the refresh will really run. When
                            // TryUpdateChart would skip it, no UpdateFinished follows, and later
                            // requests must not be deferred.
                            isUpdating = chartsSyncReady && CartesianChartAxesGuard.HasAxes(diffractogram);
                            UpdateAllCharts();
                        });
                    } else {
                        needRepeatUpdate = true;
                    }
                    break;
            }
            return null;
        }
        // The modifier key held on press selects the reflection type passed to the view model.
        protected void MainPointerDown(PointerCommandArgs args) {
            var isPrimary = ((PointerPressedEventArgs)args.OriginalEventArgs).Pointer.IsPrimary;
            // Matches the exact modifier value, so Shift gives 1 but Shift+Control gives 0.
            byte typreflection = ((PointerPressedEventArgs)args.OriginalEventArgs).KeyModifiers switch {
                KeyModifiers.Shift => 1,
                KeyModifiers.Control => 2,
                KeyModifiers.Alt => 4,
                _ => 0
            };
            vm?.MainPointerInput(0, args, isPrimary, typreflection);
        }
        protected void MainPointerMove(PointerCommandArgs args) {
        }
        protected void MainPointerUp(PointerCommandArgs args) {
        }
    }
}
