using System;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.DiffractogramProcessing;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class DiffractogramProcessingView : UserControlViewModelInterface<DiffractogramProcessingViewModel>
{
    private const double PickHalfWindowPixels = 6; // ±this many pixels around the click: the tolerance of a remove, snap or pick

    public DiffractogramProcessingView()
    {
        // Loads the XAML markup; named elements and bindings are unavailable before this call.
        InitializeComponent();
        processingChart.AddHandler(InputElement.PointerReleasedEvent, Chart_PointerReleased, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    /// Shift+Left-click adds, Ctrl+Left-click removes, at the clicked point in data coordinates: the
    /// required peaks in search-match mode, the marked background points while the Background tool
    /// is open on a custom function, otherwise the peaks while peak editing is on.
    private void Chart_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        bool add = e.KeyModifiers.HasFlag(KeyModifiers.Shift), remove = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        if (vm is null || e.InitialPressMouseButton != MouseButton.Left || add == remove) return;

        var at = e.GetPosition(processingChart);
        var point = processingChart.ScalePixelsToData(new(at.X, at.Y));
        double tolerance = Math.Abs(processingChart.ScalePixelsToData(new(at.X + PickHalfWindowPixels, at.Y)).X - point.X);
        if (vm.SearchMatchMode.IsSearchMatchMode)
        {
            if (add) vm.SearchMatch.SelectRequiredNearest(point.X, tolerance);
            else vm.SearchMatch.UnselectRequiredNearest(point.X, tolerance);
        }
        else if (vm.BackgroundExpanded && vm.Background.IsCustom && vm.Background.IsEditingPoints)
        {
            if (add) vm.BackgroundPoints.AddAt(point.X, point.Y);
            else vm.BackgroundPoints.RemoveNearest(point.X, point.Y, tolerance);
        }
        else if (vm.IsEditingPeaks)
        {
            if (add) vm.PeakMarkers.AddAt(point.X, point.Y, tolerance, vm.PeakHeightFromData);
            else vm.PeakMarkers.RemoveNearest(point.X, point.Y, tolerance);
        }
    }
}
