using System.Linq;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Score measuring how completely a SET of identified phases explains an experimental pattern.
///
/// <para>A peak counts as explained if the line matching of any phase in the set marks it as matched &mdash; the
/// same line&ndash;pattern matching the per-phase score uses, applied to the union of the phases, between the
/// experimental stick list and each phase&rsquo;s reference line list.</para>
/// </summary>
public static class PhaseSetExplanation
{
    /// <summary>
    /// Explained fraction of the total experimental intensity covered by <paramref name="phases"/>' reference
    /// lines.
    /// </summary>
    /// <param name="lambda">Wavelength (Å).</param>
    /// <param name="twoThetaMin">Lower evaluation bound (deg).</param>
    /// <param name="twoThetaMax">Upper evaluation bound (deg).</param>
    public static PhaseSetExplanationResult Explain(
        System.Collections.Generic.IReadOnlyList<SearchMatchLine> experimental,
        System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<SearchMatchLine>> phases,
        double lambda, double twoThetaMin, double twoThetaMax, SearchMatchOptions? options = null)
    {
        System.ArgumentNullException.ThrowIfNull(experimental);
        System.ArgumentNullException.ThrowIfNull(phases);
        // Lines outside the 2θ bounds can be matched by no phase: as in the per-phase score, the
        // total, the counts and the unexplained list cover only the lines inside them.
        var dWinMin = Pelrenia.Math.DiffractionMethods.CalculeDBragg(twoThetaMax, lambda);
        var dWinMax = Pelrenia.Math.DiffractionMethods.CalculeDBragg(twoThetaMin, lambda);
        bool Inside(SearchMatchLine l) => !(l.D < dWinMin || l.D > dWinMax);
        var totalIntensity = experimental.Where(Inside).Sum(l => l.Intensity);
        // For each experimental line, the indices of the phases that match it; a line matched by
        // two phases is counted once in the score.
        var explainedBy = new System.Collections.Generic.List<int>[experimental.Count];
        for (var i = 0; i < explainedBy.Length; i++) explainedBy[i] = new System.Collections.Generic.List<int>();
        var phaseMatches = new SearchMatchLineMatches[phases.Count];
        for (var k = 0; k < phases.Count; k++)
        {
            var phase = phases[k];
            // Skipped phases leave a null slot in phaseMatches, so that array stays indexed like
            // phases.
            if (phase == null || phase.Count == 0 || experimental.Count == 0) continue;
            var matched = SearchMatchScorer.MatchLines(experimental, phase, lambda, twoThetaMin, twoThetaMax, options);
            phaseMatches[k] = matched;
            for (var i = 0; i < matched.ExperimentalMatched.Count; i++)
                if (matched.ExperimentalMatched[i]) explainedBy[i].Add(k);
        }

        var explainedIntensity = 0.0;
        var nExplained = 0;
        for (var i = 0; i < experimental.Count; i++)
            if (explainedBy[i].Count > 0 && Inside(experimental[i])) { explainedIntensity += experimental[i].Intensity; nExplained++; }
        var orderedMissed = new System.Collections.Generic.List<int>();
        // Unexplained lines are listed strongest first.
        orderedMissed.AddRange(System.Linq.Enumerable.Range(0, experimental.Count).Where(i => explainedBy[i].Count == 0 && Inside(experimental[i])).OrderByDescending(i => experimental[i].Intensity));
        var missed = orderedMissed.AsReadOnly();
        return new PhaseSetExplanationResult(experimental.Count(Inside), nExplained,
            totalIntensity > 0 ? explainedIntensity / totalIntensity : 0, totalIntensity, missed, explainedBy, phaseMatches);
    }
}
