namespace Pelrenia.Analysis;

/// <summary>Decides whether a refinement's chosen parameters converged at different values across its restarts.
/// A parameter whose spread exceeds the combined ESD of its own bounds (<see cref="EsdSeparation"/> times the
/// combined ESD, default 3) is reported; a spread inside that separation is not.</summary>
public sealed class StartingPointSpreadAnalyzer : IStartingPointSpreadAnalyzer
{
    /// <summary>The default spread-versus-combined-ESD ratio: 3.0.</summary>
    public const double EsdSeparation = 3.0;

    /// <summary>Attempts whose chi2 rose above the best's by more than <paramref name="chi2Tolerance"/>
    /// (relative) are treated as far from converged and not counted. Fewer than two remaining attempts leave
    /// the test declined. A vetoed attempt is likewise not counted.</summary>
    public IReadOnlyList<ParameterSpread> Analyze(
        IReadOnlyList<RestartAttempt> attempts,
        double chi2Tolerance)
    {
        ArgumentNullException.ThrowIfNull(attempts);

        // Vetoed restarts and ones with NaN or infinite chi2 are excluded before the best chi2 is
        // taken, so a NaN can't poison the minimum.
        var usable = attempts.Where(a => a.Veto is null && double.IsFinite(a.Chi2)).ToList();
        if (usable.Count < 2)
            return Array.Empty<ParameterSpread>();

        var bestChi2 = usable.Min(a => a.Chi2);
        // Tolerance is relative to the best chi2: best 200 with tolerance 0.01 keeps attempts up
        // to 202. Abs keeps the window upward when the best chi2 is negative.
        usable = usable.Where(a => a.Chi2 <= bestChi2 + System.Math.Abs(bestChi2) * chi2Tolerance).ToList();
        if (usable.Count < 2)
            return Array.Empty<ParameterSpread>();

        // Keys preserve first-seen order so the report lists parameters in the order the restarts
        // supplied them, not dictionary order.
        var keys = new List<(int Line, int Order)>();
        var byParameter = new Dictionary<(int Line, int Order), List<RestartParameterValue>>();
        foreach (var attempt in usable)
        {
            foreach (var value in attempt.Values)
            {
                // A non-finite value is skipped for that parameter only; the rest of the attempt
                // still counts.
                if (!double.IsFinite(value.Value))
                    continue;

                var key = (value.Line, value.Order);
                if (!byParameter.TryGetValue(key, out var values))
                {
                    byParameter[key] = values = new List<RestartParameterValue>();
                    keys.Add(key);
                }
                values.Add(value);
            }
        }

        var spreads = new List<ParameterSpread>();
        foreach (var key in keys)
        {
            var values = byParameter[key];
            // A parameter that converged finitely in fewer than two restarts has no spread to
            // measure.
            if (values.Count < 2)
                continue;

            var low = values.MinBy(v => v.Value);
            var high = values.MaxBy(v => v.Value);
            // A non-finite ESD counts as zero, so it neither widens nor invalidates the combined
            // ESD.
            var lowEsd = double.IsFinite(low.Esd) ? low.Esd : 0.0;
            var highEsd = double.IsFinite(high.Esd) ? high.Esd : 0.0;
            // ESDs of the two extremes add in quadrature: 0.3 and 0.4 give 0.5, so a spread above
            // 1.5 is reported.
            var combinedEsd = System.Math.Sqrt(lowEsd * lowEsd + highEsd * highEsd);
            // With no positive uncertainty the test has no scale, so the parameter is never
            // reported.
            if (combinedEsd <= 0.0 || high.Value - low.Value <= EsdSeparation * combinedEsd)
                continue;

            spreads.Add(new ParameterSpread(key.Line, key.Order, low.Label, low.Value, high.Value, combinedEsd));
        }

        return spreads;
    }
}
