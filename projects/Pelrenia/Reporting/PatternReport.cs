/*
 * Pairs one pattern's label with a report table of its points, one entry per pattern in the
 * results report.
 */
namespace Pelrenia.Reporting;

public sealed record PatternReport(string Label, ReportTable Points);
