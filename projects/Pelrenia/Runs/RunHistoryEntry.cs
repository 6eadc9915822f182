using System;
using System.Collections.Generic;

namespace Pelrenia.Runs;

/// <summary>
/// One row in the run-history index — the monitoring payload (§6.1b).
/// </summary>
public sealed record RunHistoryEntry(
    int Number,                          // per-work sequence; display = w#-N
    int? ParentNumber,                   // run number this descends from (input/version chain)
    string Origin,                       // seq #/batch #/… or sin File:line; omitted when N/A
    char Mode,                           // run mode: D direct, A align, C cluster,
                                         //   P prep, S simc, R reheat, T tradeoff
    DateTime StartedUtc,
    long DurationMs,
    string InputHash,                    // in-work dedupe & bookkeeping
    string OutputHash,
    string? EndState,                    // filter + collection key
    double? Chi2,                        // monitoring metric for any run that produced a PhaseResult
    double? Rwp,
    RunHistorySummary Summary,           // mode-specific extras
    string EngineVersion,                // app/engine version that executed the run
    IReadOnlyList<string>? Warnings,     // checks/pipeline errors raised by the run, if any
    string? EditSummary,                 // human-readable origin (imported file) / final editor delta
    string? Pin,                         // M/I/P/C/R/!/✓/Σ/… ; null = unpinned
    string? SourceRunId,                 // for new, built datasets: the run id used for the build
    string? LegacyName,                  // transitional: old <work>_run.sir name, if that file still exists on disk
    string? BranchName = null            // preferred human-readable branch label; optional for compatibility
);
