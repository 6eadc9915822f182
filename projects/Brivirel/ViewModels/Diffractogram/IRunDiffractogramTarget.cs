using System.Threading.Tasks;
using Brivirel.ViewModels.LiveCharts;
using Pelrenia;

namespace Brivirel.ViewModels.Diffractogram;

/// <summary>
/// Extends IRunChartTarget with an optional data layer for pelrenia calculations.
/// </summary>
public interface IRunDiffractogramTarget : IRunChartTarget
{
    /// <summary>
    /// Gets a value indicating whether phase reflection series should be displayed.
    /// </summary>
    bool ShowPhases { get; }

    /// <summary>
    /// Gets a value indicating whether background series should be displayed.
    /// </summary>
    bool ShowBackgrounds { get; }

    /// <summary>
    /// Gets a value indicating whether reflection series should be displayed.
    /// </summary>
    bool ShowReflections { get; }

    /// <summary>
    /// Gets a value indicating whether white noise should be displayed.
    /// </summary>
    bool ShowWhite { get; }

    /// <summary>
    /// Sets the optional pelrenia chart data.
    /// </summary>
    Task SetOptionalData(PelreniaOptionalChartData data);

    /// <summary>
    /// Triggers a public chart update.
    /// </summary>
    void UpdateChartPublic();
}
