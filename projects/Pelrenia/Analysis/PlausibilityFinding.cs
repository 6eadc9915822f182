namespace Pelrenia.Analysis;

/// <summary>
/// One plausibility check fired against a fitted state or a dataset: a severity, stable
/// code, a human message, a hint at what to do, and — where one number carries the
/// finding — the threshold it was measured against and the measured value itself.
/// </summary>
public sealed record PlausibilityFinding(
    string Severity,
    string Code,
    string Message,
    string Hint,
    double? Threshold = null,
    double? Value = null,
    string? Subject = null);
