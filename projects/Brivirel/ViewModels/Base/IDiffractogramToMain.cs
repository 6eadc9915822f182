using Pelrenia;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// The main side of the Fit page chart: the optional series of the last run.
/// </summary>
public interface IDiffractogramToMain : IChartToMain {

    Task<PelreniaOptionalChartData> GetPhasesData();

    Task<PelreniaOptionalChartData> GetBackgroundsData();

    Task<PelreniaOptionalChartData> GetReflectionsData();

    Task<PelreniaOptionalChartData> GetWhiteData();
}
