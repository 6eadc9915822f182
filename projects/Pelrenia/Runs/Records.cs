/*
 * Immutable records carrying run history data: a completion outcome with optional fit statistics,
 * a numbered head, tested hypotheses, simple-versus-complex comparisons and the result of a write.
 * Optional members default to null when omitted.
 */
using System;
using System.Collections.Generic;

namespace Pelrenia.Runs;

/// <summary>
/// Chi2 and Rwp are nullable, so a completion can be recorded without fit statistics.
/// </summary>
public sealed record RunHistoryCompletion(
    string EndState,
    double? Chi2,
    double? Rwp,
    string OutputText,
    RunHistorySummary Summary = null,
    string EngineVersion = null,
    IReadOnlyList<string> Warnings = null,
    string EditSummary = null,
    string SourceRunId = null,
    string LegacyName = null,
    long? DurationMs = null);

public sealed record RunHistoryHead(
    int? Number,
    DateTime Utc,
    IReadOnlyList<string> LegacySources = null);

public sealed record RunHistoryAttempt(
    int? Number,
    string Hypothesis,
    string Verdict,
    string Path = null,
    string Reason = null,
    double? Chi2 = null,
    double? Rwp = null,
    DateTime? RecordedUtc = null);

public sealed record RunHistoryComparison(
    int SimpleNumber,
    int ComplexNumber,
    string Conclusion,
    double? Significance = null);

/// <summary>
/// Ok decides which member is meaningful: Success leaves Error null, Failure leaves Number null.
/// </summary>
public sealed record RunHistoryWriteResult(bool Ok, int? Number, string Error)
{
    /// <summary>
    /// Number may still be null on success.
    /// </summary>
    public static RunHistoryWriteResult Success(int? number) => new(true, number, null);

    public static RunHistoryWriteResult Failure(string error) => new(false, null, error);
}
