using System;

namespace Pelrenia.Runs;

/// <summary>
/// A run that has started but not finished (§6.8) — durable across a crash.
/// </summary>
public sealed record RunHistoryPending(
    string Work,
    string Origin,                       // seq #/batch #/… or sin File:line
    char Mode,
    DateTime StartedUtc,
    string InputText,                    // exact text fed in, verbatim
    string InputHash,
    int? ParentNumber                    // known start-time derivations
);
