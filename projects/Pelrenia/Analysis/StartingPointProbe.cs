namespace Pelrenia.Analysis;

/// <summary>One restart's chosen-parameter vector: its own chi2 and its converged parameter values.
/// <see cref="Veto"/> is the reason a restart's refinement was unusable. The restart still counts as a restart,
/// so an unusable channel is recorded here rather than by dropping the restart from the list.</summary>
public sealed record RestartAttempt(
    int Index,
    double Chi2,
    string? Veto,
    IReadOnlyList<RestartParameterValue> Values);

/// <summary>The width of the spread of one free parameter's converged values across the near-optimal
/// restarts - the fact the probe's report quotes, and the raw value its verdict is thresholded from.</summary>
public sealed record ParameterSpread(
    int Line,
    int Order,
    string Label,
    double Min,
    double Max,
    double CombinedEsd);

/// <summary>The result of probing whether a refinement's chosen parameters depend on the starting structure's
/// coordinates: one restart's converged vector per restart, how the spread is thresholded, and the list of
/// parameters whose spread exceeds the combined ESD of its own bounds. <see cref="DependsOnStartingPoint"/> is
/// true whenever the list is non-empty.</summary>
public sealed record StartingPointProbe(
    int RestartCount,
    double EsdMultiple,
    ulong Seed,
    IReadOnlyList<RestartAttempt> Attempts,
    int ChosenIndex,
    double Chi2Tolerance,
    IReadOnlyList<ParameterSpread> Spreads)
{
    /// <summary>True when any parameter's converged value spreads beyond its combined ESD across the restarts.
    /// False when every parameter converges where its bounds say it should regardless of the starting
    /// point.</summary>
    public bool DependsOnStartingPoint => Spreads.Count > 0;
}
