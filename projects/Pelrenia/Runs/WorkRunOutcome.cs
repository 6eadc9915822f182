using System;
using System.Collections.Generic;
using Pelrenia.Results;
using Pelrenia.Telchar;
using Pelrenia.Workspace;

namespace Pelrenia.Runs;

/// <summary>
/// Everything a run needs in order to happen. Built once and handed whole to the runner — it carries no
/// view state.
/// </summary>
public sealed record WorkRunRequest(
    string Text,
    char Mode)
{
    /// <summary>
    /// Both flags default to false, so a request must opt in to reflections and a chart snapshot.
    /// </summary>
    public bool IncludeReflections { get; init; }

    public bool SnapshotChart { get; init; }

    // Telchar requests carry per-invocation limits separately from the durable settings.
    public TelcharWorkSettings TelcharSettings { get; init; }

    /// <summary>
    /// Null leaves the step limit to the Telchar settings.
    /// </summary>
    public int? TelcharMaxSteps { get; init; }

    /// <summary>
    /// Only Telchar runs read these Telchar members; other modes leave them unset.
    /// </summary>
    public IProgress<TelcharMessage> TelcharProgress { get; init; }

    // Reports refined parameters to the UI's chart/instrument refresh.
    public Action<TelcharLiveUpdate> OnParameterRefined { get; init; }

    // True is the default.
    public bool HarvestResults { get; init; } = true;
}

/// <summary>
/// What a run DID, as opposed to what it LEFT BEHIND: its results and the exceptions it produced, returned
/// once from the run that produced them.
/// </summary>
public sealed record WorkResultsOutcome(
    // null when Unavailable — there are no results to have drained them from, and the caller must say so.
    ResultsMain Results,
    IReadOnlyList<Exception> Exceptions,
    bool Unavailable);
