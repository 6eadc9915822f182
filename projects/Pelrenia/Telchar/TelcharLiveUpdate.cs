namespace Pelrenia.Telchar;

/// <summary>A live update to the monitor.</summary>
/// <param name="Inscription">The pass's inscription, or <see langword="null"/> when there
/// is none.</param>
/// <param name="ChartData">The latest chart snapshot.</param>
public sealed record TelcharLiveUpdate(string? Inscription, PelreniaChartData? ChartData);
