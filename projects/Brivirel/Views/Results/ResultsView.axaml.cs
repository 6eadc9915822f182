using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using LiveChartsCore.Kernel.Sketches;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;
using ReactiveUI;

namespace Brivirel.Views.Results;

public partial class ResultsView : UserControlViewModelInterface<ResultsViewModel>
{
    /// contentGrid row holding the fit-chart panel.
    private const int FitChartRow = 2;

    private const double MinFitChartHeight = 80;

    private IDisposable? fitChartLayout;

    private const double ClickSlop = 4; // pointer-up within this many pixels of the press is a click
    private const double PickHalfWindowPixels = 6; // ±this many pixels around the click → picked time point
    private Point? fitChartPressedAt;

    public ResultsView()
    {
        InitializeComponent();
        DataTemplates.Add(new ResultsContentViewCache(new ViewLocator()));
        DataTemplates.Add(new ViewLocator());
        // Writes the dragged height back to the setting, and the subscription below then reapplies
        // it to the row.
        fitChartSplitter.DragCompleted += (_, _) => vm?.FitChart.Height = contentGrid.RowDefinitions[FitChartRow].ActualHeight;
        fitChart.AddHandler(InputElement.PointerPressedEvent, FitChart_PointerPressed, RoutingStrategies.Bubble, handledEventsToo: true);
        fitChart.AddHandler(InputElement.PointerReleasedEvent, FitChart_PointerReleased, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    /// PointerPressed can arrive already-handled (chart behaviours), so the handlers are
    /// registered for handled events too. The press position is stored here and the pick
    /// is done on release, only when the pointer stayed within ClickSlop.
    private void FitChart_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(fitChart);
        // Non-left or modified presses store null, so their release picks nothing.
        fitChartPressedAt = point.Properties.IsLeftButtonPressed && e.KeyModifiers == KeyModifiers.None
            ? point.Position
            : null;
    }

    private void FitChart_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        var pressed = fitChartPressedAt;
        // Cleared before any early return so a stored press never pairs with a later, unrelated
        // release.
        fitChartPressedAt = null;
        if (pressed is not { } pressedAt || vm is null || e.InitialPressMouseButton != MouseButton.Left) return;

        var release = e.GetCurrentPoint(fitChart).Position;
        // Movement of 4 px or more on either axis counts as a drag, so nothing is picked.
        if (Math.Abs(release.X - pressedAt.X) >= ClickSlop || Math.Abs(release.Y - pressedAt.Y) >= ClickSlop) return;

        var chart = fitChart;
        var point = chart.ScalePixelsToData(new(release.X, release.Y));
        // Converts the pixel half-window to data units along X, so pick tolerance follows zoom: if
        // 6 px spans 0.3 time units at the click, Pick receives 0.3.
        var window = Math.Abs(chart.ScalePixelsToData(new(release.X + PickHalfWindowPixels, release.Y)).X - point.X);
        vm.FitChart.Pick(point.X, window);
    }

    protected override void AssociatedVM()
    {
        // Drops the previous view model's subscription so it no longer resizes the row.
        fitChartLayout?.Dispose();
        if (vm is null) return;
        Results3DImageWindowHost.Attach(vm.ImageStage, () => TopLevel.GetTopLevel(this) as Window);
        // Hidden collapses the row to Auto. Shown uses the saved height but never below
        // MinFitChartHeight, so a saved 50 becomes 80.
        fitChartLayout = vm.FitChart
            .WhenAnyValue(x => x.IsShown, x => x.Height)
            .Subscribe(x => contentGrid.RowDefinitions[FitChartRow].Height = x.Property1
                ? new(Math.Max(MinFitChartHeight, x.Property2))
                : GridLength.Auto);
    }
}
