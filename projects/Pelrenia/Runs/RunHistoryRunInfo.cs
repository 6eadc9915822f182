using System.Collections.Generic;
using Pelrenia.Results;

namespace Pelrenia.Runs;

/// <summary>
/// The part of a run's history record that describes the engine the run came from:
/// the release it was built with, the calculation's own warnings and — for a copied
/// run — the run it was copied from. Optional inputs of <see cref="RunHistoryMapper"/>
/// precisely so the whole spin → decision → save path keeps producing histories that
/// read as before; callers that want the extra record pass a value.
/// </summary>
/// <param name="EngineVersion">The Pelrenia.Engine release the calculation ran on.</param>
/// <param name="Warnings">The warnings the calculation appended while it ran.</param>
/// <param name="SourceRunId">For a run continued from a copy: the original run's identifier.</param>
/// <param name="DurationMs">How long the run took, in milliseconds.</param>
public sealed record RunHistoryRunInfo(
    string? EngineVersion = null,
    IReadOnlyList<string>? Warnings = null,
    string? SourceRunId = null,
    long? DurationMs = null);
