/*
 * Declares one analysis of read-only x, observed and calculated lists against per-phase reflection
 * sets, returning a list of findings.
 */
namespace Pelrenia.Analysis;

public interface IPhaseResidualDiagnostics
{
    IReadOnlyList<PhaseResidualFinding> Analyze(
        IReadOnlyList<double> x,
        IReadOnlyList<double> observed,
        IReadOnlyList<double> calculated,
        IReadOnlyList<PhaseReflectionSet> phases);
}
