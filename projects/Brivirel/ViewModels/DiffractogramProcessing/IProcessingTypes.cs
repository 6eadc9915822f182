namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The five stages of the processing pipeline, in chain order.
/// </summary>
public enum ProcessingStage
{
    /// <summary>
    /// Declaration order is the chain order, so comparisons between stages rely on it; inserting a
    /// member shifts every later value.
    /// </summary>
    Denoise,
    Background,
    KStrip,
    Peaks,
    ProfileFit,
}

/// <summary>The state of a processing step.</summary>
public enum ProcessingStepState
{
    Pending,

    Running,

    Done,

    /// <summary>
    /// Stale is a result that was Done but no longer matches its inputs.
    /// </summary>
    Stale,
}

/// <summary>
/// The kind of a processing step.
/// </summary>
public enum ProcessingStepKind
{
    /// <summary>
    /// Starts at 1, so a default-valued field (0) is never a valid kind; the order otherwise
    /// matches ProcessingStage plus SearchMatch.
    /// </summary>
    Denoise = 1,
    Background,
    KAlpha2,
    Peaks,
    ProfileFit,
    SearchMatch,
}

/// <summary>The combo-selected SearchMatch table order.</summary>
public enum SearchMatchCandidateOrder
{
    FigureOfMeritDescending,
    FigureOfMeritAscending,
    CoverageDescending,
    CoverageAscending,
}
