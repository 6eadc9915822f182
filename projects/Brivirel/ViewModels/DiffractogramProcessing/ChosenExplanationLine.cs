/*
 * Builds a short plain-text summary of how many observed diffraction peaks a chosen set of
 * reference phases explains. Build converts the peaks into experimental lines, passes them with
 * the phases and the 2θ window to PhaseSetExplanation.Explain, and hands the result to Format.
 * Format reports the explained count and, when some peaks are left over, the explained share of
 * intensity and up to five unexplained peaks as 2θ angles. All numbers are formatted with the
 * invariant culture.
 */
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class ChosenExplanationLine
{
    internal static string Build(
        IReadOnlyList<(double TwoThetaDeg, double Intensity)> peaks,
        IReadOnlyList<IReadOnlyList<SearchMatchLine>> phases,
        double lambda, double twoThetaMin, double twoThetaMax, SearchMatchOptions options)
    {
        ArgumentNullException.ThrowIfNull(peaks);
        ArgumentNullException.ThrowIfNull(phases);

        // When no phase is chosen, a prompt is returned before any lines are built.
        if (phases.Count == 0)
            return "Choose phases from the candidates to see which observed peaks they explain.";

        IReadOnlyList<SearchMatchLine> experimental = SearchMatchScorer.BuildExperimentalLines(peaks, lambda);
        // If the peaks yield no experimental lines, the same message as Format's zero-observed
        // case is returned and Explain is never called.
        if (experimental.Count == 0)
            return "No observed peaks above the noise threshold. Lower the threshold to count them.";

        // The phase list is copied into a new list before it is passed on.
        IReadOnlyList<IReadOnlyList<SearchMatchLine>> allowed = [.. phases];
        PhaseSetExplanationResult result = PhaseSetExplanation.Explain(
            experimental, allowed, lambda, twoThetaMin, twoThetaMax, options);
        return Format(result, experimental, lambda);
    }

    internal static string Format(PhaseSetExplanationResult result,
        IReadOnlyList<SearchMatchLine> experimental, double lambda)
    {
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(experimental);

        System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
        int observed = result.ObservedCount;
        if (observed == 0)
            return "No observed peaks above the noise threshold. Lower the threshold to count them.";

        // Using >= rather than == also sends an explained count above the observed count into the
        // all-explained message, which leaves out the percentage.
        if (result.ExplainedCount >= observed)
        {
            string all = observed == 1
                ? "The chosen phases explain the 1 observed peak."
                : string.Format(inv, "The chosen phases explain all {0} observed peaks.", observed);
            return all;
        }

        string core = string.Format(inv,
            "The chosen phases explain {0} of {1} observed {2} ({3}% of the peak intensity).",
            result.ExplainedCount, observed, observed == 1 ? "peak" : "peaks",
            Percent(result.IntensityFraction));

        // These are indices into experimental, and each one is turned back into a 2θ angle from
        // that line's D and lambda.
        IReadOnlyList<int> unexplained = result.UnexplainedStrongestFirst;
        const int Limit = 5;
        var shown = new List<string>(Math.Min(Limit, unexplained.Count));
        foreach (int i in unexplained.Take(Limit))
        {
            double twoTheta = global::Pelrenia.Math.DiffractionMethods.Calcule2ThetaBragg(experimental[i].D, lambda);
            shown.Add(twoTheta.ToString("F2", inv) + "°");
        }
        string list = string.Join(", ", shown);
        // For example, 8 unexplained peaks list five angles followed by " and 3 more".
        int remaining = unexplained.Count - shown.Count;
        if (remaining > 0)
            list += string.Format(inv, " and {0} more", remaining);

        return core + "\nUnexplained, strongest first: " + list + " (2θ)";
    }

    /// <summary>
    /// NaN, zero or a negative fraction gives 0. Any positive value is clamped to the range 1 to
    /// 99, so 0.004 shows as 1% and 0.996 shows as 99%, and a partial result never reads 0% or
    /// 100%.
    /// </summary>
    internal static int Percent(double fraction)
    {
        if (double.IsNaN(fraction) || fraction <= 0d)
            return 0;
        return Math.Clamp((int)Math.Round(fraction * 100d, MidpointRounding.AwayFromZero), 1, 99);
    }
}
