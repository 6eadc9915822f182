using System;
using System.Collections.Generic;
using Pelrenia.Results;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// Everything a results report reports, assembled once. Every rendering of the
    /// report is built from the same values.
    /// </summary>
    public sealed record ResultsReportInput(
        ResultsMain Results,
        PelreniaChartData Chart,
        ReportAnalysis Analysis,
        string WorkName,
        DateTimeOffset GeneratedAt,
        IReadOnlyList<string> Versions,
        IReadOnlyList<string> SoftwareCitations,
        PelreniaOptionalChartData PhaseCurves = null,
        IReadOnlyList<ReportChart> Charts = null);
}
