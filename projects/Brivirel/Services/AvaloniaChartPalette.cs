using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Brivirel.ViewModels.Chart;
using Color = Avalonia.Media.Color;

namespace Brivirel.Services;

/// <summary>
/// Avalonia implementation of the ViewModel palette port. This adapter reads application resources on the UI thread
/// and returns the last good palette when no application is available or it is called from another thread.
/// </summary>
public sealed class AvaloniaChartPalette : IChartPalette
{
    private ChartPalette last = ChartPalette.Default;

    public ChartPalette Current
    {
        get
        {
            Application? application = Application.Current;
            // Reading resources off the UI thread is avoided; callers there get the palette cached
            // by the last UI-thread read, or the default.
            if (application is null || !Dispatcher.UIThread.CheckAccess()) return last;
            last = Read(application, application.ActualThemeVariant);
            return last;
        }
    }

    public static ChartPalette Read(IResourceHost resources, ThemeVariant theme)
    {
        ChartPalette fallback = ChartPalette.Default;
        List<uint> series = new(8);
        // Resource keys are one-based, so index 0 reads Brivirel.Chart.Series.1 and index 7 reads
        // Brivirel.Chart.Series.8.
        for (int i = 0; i < 8; i++) series.Add(Color(resources, theme, $"Brivirel.Chart.Series.{i + 1}", fallback.Series[i]));
        return new ChartPalette(
            Color(resources, theme, "Brivirel.Chart.Observed", fallback.Observed),
            Color(resources, theme, "Brivirel.Chart.Calculated", fallback.Calculated),
            Color(resources, theme, "Brivirel.Chart.Difference", fallback.Difference),
            Color(resources, theme, "Brivirel.Chart.Background", fallback.Background),
            Color(resources, theme, "Brivirel.Chart.Axis", fallback.Axis),
            Color(resources, theme, "Brivirel.Chart.Grid", fallback.Grid), series) { AxisText = Color(resources, theme, "Brivirel.Brush.TextMuted", fallback.AxisText) };
    }

    /// <summary>
    /// A solid brush or a bare colour resource is accepted; a missing key or any other resource
    /// type falls back to the default entry.
    /// </summary>
    private static uint Color(IResourceHost resources, ThemeVariant theme, string key, uint fallback)
        => resources.TryFindResource(key, theme, out object? value) && value is ISolidColorBrush brush ? brush.Color.ToUInt32()
            : value is Color color ? color.ToUInt32() : fallback;
}
