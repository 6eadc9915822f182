namespace Pelrenia.Reporting;

/// <summary>
/// The renderer-neutral refinement-results model the standard
/// structure-solution report is drawn from. It holds one entry per
/// pattern in <see cref="Patterns"/>.
/// </summary>
/// <param name="Charts">Renderer-neutral chart series, or
/// <see langword="null"/> when none are supplied.</param>
public sealed record ResultsReportData(
    string WorkName,
    DateTimeOffset GeneratedAt,
    IReadOnlyList<string> Versions,
    IReadOnlyList<ExperimentalDescription> Experimentals,
    ReportTable Summary,
    ReportTable SerialCorrelation,
    ReportTable Variables,
    ReportTable Phases,
    IReadOnlyList<PhaseReport> PhaseDetails,
    IReadOnlyList<PatternReport> Patterns,
    ReportTable Correlations,
    ReportTable Plausibility,
    ReportTable Restraints,
    IReadOnlyList<string> SoftwareCitations,
    bool Diverged,
    string Termination,
    int? Cycles,
    int RefinedParameters,
    bool HasCorrectedEsd,
    string RobustEsdMethod,
    IReadOnlyList<ReportChart>? Charts = null);
