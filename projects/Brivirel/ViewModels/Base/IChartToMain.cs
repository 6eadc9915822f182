namespace Brivirel.ViewModels.Base;

/// <summary>
/// The main side of a chart page: what feeds its data.
/// </summary>
public interface IChartToMain {
}
