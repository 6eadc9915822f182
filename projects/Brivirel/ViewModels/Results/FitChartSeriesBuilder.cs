namespace Brivirel.ViewModels.Results;

using System.Collections.ObjectModel;
using BaseLibrary.Numbers;
using LiveChartsCore.Defaults;
using global::Pelrenia;
using global::Pelrenia.Results;

/// <summary>
/// Extracts every chart set from the chart data and binds each one to the result it came from.
/// </summary>
internal static class FitChartSeriesBuilder
{
    /// <summary>
    /// One per experimental, in chart order, each carrying the collections that set defines and
    /// which of the results it came from.
    /// </summary>
    internal static FitChartExperimental[] Build(PelreniaChartData? chart, ResultsMain? results)
    {
        // A chart without an x grid yields no sets at all, even when results exist.
        if (chart?.X is null)
            return Array.Empty<FitChartExperimental>();

        var built = new FitChartExperimental[chart.X.Length];
        // Sources are resolved before the loop so every set sees the same assignment, whichever
        // path was taken.
        ResultsData?[] sources = ResolveSources(chart.X.Length, chart.Labels, results);

        for (int e = 0; e < chart.X.Length; e++)
        {
            string label = LabelAt(chart.Labels, e);
            ObservableCollection<ObservablePoint> observed = new();
            ObservableCollection<ObservablePoint> calculated = new();
            ObservableCollection<ObservablePoint> difference = new();
            double yMin = double.PositiveInfinity;
            double yMax = double.NegativeInfinity;

            // An experimental may hold several segments; their points are appended into one set of
            // collections in segment order.
            for (int segment = 0; segment < (chart.X[e] ?? Array.Empty<double[]>()).Length; segment++)
            {
                double[] x = chart.X[e]![segment] ?? Array.Empty<double>();
                double[]? obs = At(chart.Y, e, segment);
                double[]? calc = At(chart.Yc, e, segment);
                double[]? diff = At(chart.Re, e, segment);

                // A missing column is skipped, not an error.
                for (int i = 0; i < x.Length; i++)
                {
                    Add(observed, x[i], obs, i, ref yMin, ref yMax);
                    Add(calculated, x[i], calc, i, ref yMin, ref yMax);
                    Add(difference, x[i], diff, i, ref yMin, ref yMax);
                }
            }

            // With no finite y value at all, a unit range of 0 to 1 keeps the tick rows below at
            // finite positions.
            if (!double.IsFinite(yMin) || !double.IsFinite(yMax))
            {
                yMin = 0;
                yMax = 1;
            }

            List<FitChartPhase> phases = new();
            // Only an experimental result carries phases; a set bound to a plain result, or to
            // nothing, gets no tick rows.
            ResultsExperimental? exp = sources[e] as ResultsExperimental;
            for (int p = 0; p < (exp?.Phases?.Count ?? 0); p++)
            {
                ResultsPhase phase = exp!.Phases![p];
                // Each phase's row sits a further 11% of the y range below the lowest point,
                // starting 1% under it; for y from 0 to 100 the rows fall at -1, -12, -23.
                double level = yMin - (0.01 + 0.11 * p) * (yMax - yMin);
                ObservableCollection<ObservablePoint> ticks = new();
                foreach (ResultsReflection r in phase.Reflections ?? new List<ResultsReflection>())
                {
                    // Reflections without a finite two-theta value get no tick, so a phase may
                    // have an empty row.
                    double pos = r?.TwoTheta is NumberESD twoTheta && twoTheta.HasValue ? twoTheta.Value : double.NaN;
                    if (double.IsFinite(pos))
                        ticks.Add(new ObservablePoint(pos, level));
                }
                phases.Add(new FitChartPhase(phase.Label ?? string.Empty, phase, ticks));
            }

            // FirstTickRowY matches the level of phase 0 whether or not any phase exists.
            built[e] = new FitChartExperimental(label, observed, calculated, difference, phases)
            {
                Source = sources[e],
                FirstTickRowY = yMin - 0.01 * (yMax - yMin),
            };
        }

        return built;
    }

    /// <summary>
    /// Points each chart set at the result it came from.
    /// Experimentals are placed by their own index and label, the remaining results fill the free
    /// slots in order. When that does not fit, each chart set is resolved by its label instead.
    /// </summary>
    internal static ResultsData?[] ResolveSources(int count, IReadOnlyList<string>? labels, ResultsMain? results)
    {
        ResultsData?[] sources = new ResultsData?[count];
        var experimentals = results?.Experimentals ?? new ObservableCollection<ResultsExperimental>();
        var datas = results?.Datas ?? new ObservableCollection<ResultsData>();

        if (TryResolveByPosition(sources, labels, experimentals, datas))
            return sources;

        // A failed positional pass may have left slots filled, so everything is cleared before the
        // label search.
        Array.Clear(sources);
        for (int e = 0; e < count; e++)
        {
            string label = LabelAt(labels, e);
            // Experimentals win over other results of the same label; the first match in each list
            // is taken, and an unmatched label leaves the slot null.
            sources[e] = experimentals.FirstOrDefault(x => x.Label == label)
                       ?? datas.FirstOrDefault(x => x.Label == label);
        }
        return sources;
    }

    /// <summary>
    /// Places each experimental at its own index, then the results in the slots still free, in order.
    /// Returns <c>false</c> when an index is out of range or taken twice, or when a label disagrees,
    /// and the caller falls back to the label search.
    /// </summary>
    private static bool TryResolveByPosition(
        ResultsData?[] sources,
        IReadOnlyList<string>? labels,
        IReadOnlyList<ResultsExperimental> experimentals,
        IReadOnlyList<ResultsData> datas)
    {
        foreach (ResultsExperimental exp in experimentals)
        {
            // An experimental without an index row gets slot -1 and so fails the positional pass.
            int slot = exp.index is { Length: > 0 } row ? row[0] : -1;
            if (slot < 0 || slot >= sources.Length || sources[slot] is not null
                || !LabelAgrees(LabelAt(labels, slot), exp.Label))
                return false;
            sources[slot] = exp;
        }

        // Results fill the slots left free by experimentals, scanning forward only, so their order
        // in the list decides their slots.
        int next = 0;
        foreach (ResultsData data in datas)
        {
            while (next < sources.Length && sources[next] is not null)
                next++;
            if (next == sources.Length)
                break; // every slot is filled

            // A slot with an empty chart label accepts any result; otherwise the labels must match.
            if (!LabelAgrees(LabelAt(labels, next), data.Label))
                return false;
            sources[next++] = data;
        }
        return true;
    }

    /// <summary>
    /// An empty chart label agrees with any result label.
    /// </summary>
    private static bool LabelAgrees(string chartLabel, string resultLabel)
        => chartLabel.Length == 0 || chartLabel == resultLabel;

    private static string LabelAt(IReadOnlyList<string>? labels, int e)
        => labels is not null && e < labels.Count ? labels[e] ?? string.Empty : string.Empty;

    private static double[]? At(double[][][]? data, int e, int s)
        => data is not null && e < data.Length && data[e] is not null && s < data[e].Length ? data[e][s] : null;

    private static void Add(ObservableCollection<ObservablePoint> target, double x, double[]? y, int i,
        ref double yMin, ref double yMax)
    {
        // A point is kept only when both x and y are finite, and only kept points widen the y
        // range.
        if (y is null || i >= y.Length || !double.IsFinite(y[i]) || !double.IsFinite(x))
            return;
        target.Add(new ObservablePoint(x, y[i]));
        if (y[i] < yMin) yMin = y[i];
        if (y[i] > yMax) yMax = y[i];
    }
}
