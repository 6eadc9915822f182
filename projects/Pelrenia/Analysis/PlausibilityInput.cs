using Pelrenia.Results;

namespace Pelrenia.Analysis;

/// <summary>
/// A declared phase. Source records where the declaration came from;
/// MeasurementTemperatureK carries a temperature the source itself
/// specifies, when it does.
/// </summary>
public sealed record DeclaredPhase(
    string   Label,
    string   Formula,
    int      Z,
    string?  Source                     = null,
    double?  MeasurementTemperatureK    = null);

/// <summary>
/// Inputs for judging whether a refinement result is believable. Optional members default to null
/// or false when the caller lacks that information; ChargeNeutrality applies only when explicitly
/// set, and temperatures are looked up by experimental name.
/// </summary>
public sealed record PlausibilityInput(
    ResultsMain                                 Results,
    bool                                        Diverged,
    double                                      Chi2,
    IReadOnlyList<DeclaredPhase>?               Declared                = null,
    StartingPointProbe?                         StartingPoint           = null,
    IReadOnlyDictionary<string, double>?        TemperatureByExperimental = null,
    bool                                        ChargeNeutrality        = false);
