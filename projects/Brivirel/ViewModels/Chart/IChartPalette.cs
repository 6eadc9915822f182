namespace Brivirel.ViewModels.Chart
{
    /// <summary>
    /// Exposes the chart palette of the active theme.
    /// </summary>
    public interface IChartPalette
    {
        /// <summary>
        /// Describes the active theme's colours, so the value may change when the theme changes.
        /// </summary>
        ChartPalette Current { get; }
    }
}
