using Pelrenia.Analysis;

namespace Pelrenia.Telchar;

/// <summary>
/// Caller-controlled options for one run: the step limit, whether the inscription may be edited, the
/// <see cref="Progress"/> sink for <see cref="TelcharMessage"/>s, the <see cref="OnParameterRefined"/> snapshot
/// callback, and the refinement toggles.
/// </summary>
public sealed record TelcharRunOptions(
    int MaxSteps,
    bool AllowEditInscription,
    IProgress<TelcharMessage>? Progress,
    Action<TelcharLiveUpdate>? OnParameterRefined,
    bool RefineInstrumentParameters,
    bool IsLatticeStandard,
    bool ProcessPreferredOrientation)
{
    /// <summary>
    /// Defaults: 200 steps, editing allowed, no progress or refinement callbacks, instrument parameters refined,
    /// lattice not standard, preferred orientation processed.
    /// </summary>
    public static TelcharRunOptions Default { get; } = new(200, true, null, null, true, false, true);

    /// <summary>Profile toggle; off by default.</summary>
    public bool ProfileInExperimental { get; init; }

    /// <summary>Whether U is refined; on by default.</summary>
    public bool RefineU { get; init; } = true;

    /// <summary>Fit only the scale; off by default.</summary>
    public bool ProfileFitOnlyScale { get; init => field = value; }

    /// <summary>Run the final marathon; on by default.</summary>
    public bool RunFinalMarathon { get; init => field = value; } = true;

    /// <summary>Keep displacement parameters in their physical range; on by default.</summary>
    public bool EnforcePhysicalDisplacement { get; init => field = value; } = true;

    /// <summary>Convert isotropic Uiso entries into anisotropic Uanis terms; on by default.</summary>
    public bool ConvertUisoToUanis { get; init => field = value; } = true;

    /// <summary>
    /// Restart count, clamped by <see cref="Pelrenia.Workspace.TelcharWorkSettings.ClampRestartCount"/> when set.
    /// </summary>
    public int RestartCount
    {
        // If the property is never assigned, it stays at the int default of 0, and that 0 is
        // returned without ever passing through ClampRestartCount.
        get;
        // The clamp runs on every assignment, including one made in a with-expression; a copy that
        // does not assign RestartCount keeps the value that was already clamped.
        init => field = Pelrenia.Workspace.TelcharWorkSettings.ClampRestartCount(value);
    }

    /// <summary>
    /// Optional per-starting-point observer receiving <see cref="StartingPointProbe"/> records; null in normal
    /// operation.
    /// </summary>
    public Action<StartingPointProbe>? OnStartingPointProbe { get; init; }

    /// <summary>
    /// Optional hook receiving the <see cref="Interpreter"/>; null in normal operation.
    /// </summary>
    public Action<Pelrenia.Interpreter.Interpreter>? ConfigureInterpreter { get; init; }
}
