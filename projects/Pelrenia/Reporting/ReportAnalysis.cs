using System.Collections.Generic;
using Pelrenia.Analysis;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// The validation information a report is built from.
    ///
    /// <para>
    /// It carries the plausibility findings, always, and whether the run diverged. It
    /// also carries the termination reason and the cycle count. Both are absent for the
    /// output of an analysis, whose findings are the whole result.
    /// </para>
    ///
    /// <para>
    /// That absence is carried structurally. <see cref="Termination"/> and
    /// <see cref="Cycles"/> are blank for an analysis with no fit behind it. Nothing
    /// downstream has to remember to check what kind of run it was.
    /// </para>
    /// </summary>
    public sealed record ReportAnalysis(
        bool Diverged,
        IReadOnlyList<PlausibilityFinding> Findings,
        string Termination = null,
        int? Cycles = null);
}
