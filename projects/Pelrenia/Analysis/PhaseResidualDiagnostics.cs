using System.Globalization;
using BaseLibrary.Math;
using Pelrenia.Basic;


namespace Pelrenia.Analysis;

/// <summary>
/// A significant dimension of a phase's residuals, about the model.
/// </summary>
public sealed record PhaseResidualFinding(
    string Phase,
    string Kind,
    int ReflectionsUsed,
    double? MedianDeltaNormalized,
    double? FractionOff,
    double? MeanShiftDegrees,
    double? SignConsistency,
    double? ShiftLowAngle,
    double? ShiftHighAngle,
    IReadOnlyList<string> WorstHkl,
    double? Dispersion = null);

/// <summary>
/// Per-phase diagnostics of the residuals: whether the shape mismatch is one phase's alone, or every
/// model shares it.
/// </summary>
/// <remarks>
/// A reflection is judged only where it is <b>isolated</b> from every other phase of the model — a
/// shared peak is ambiguous between them — and only where it is not much weaker than the strongest of
/// its own phase, because a faint reflection's noise is not the phase's disagreement.
/// </remarks>
public sealed class PhaseResidualDiagnostics : IPhaseResidualDiagnostics
{
    /// <summary>Distance in degrees 2theta within which a foreign reflection counts as overlapping a peak.</summary>
    public const double IsolationWindow = 0.5;

    /// <summary>A reflection weaker than this fraction of its own phase's strongest is not judged.</summary>
    public const double RelativeIntensityFloor = 0.05;

    /// <summary>Fewest isolated, judgeable reflections a phase needs before it is reported at all.</summary>
    public const int MinIsolatedReflections = 3;

    /// <summary>
    /// Smallest median normalized residual worth acting on; also the size at which a single reflection
    /// counts as off.
    /// </summary>
    public const double IntensityMedianLimit = 0.3;

    /// <summary>
    /// Share of the isolated reflections that must be off, not just their middle one.
    /// </summary>
    public const double IntensityFractionLimit = 0.5;

    /// <summary>
    /// Smallest spread of the normalized residuals (median absolute deviation) at which an inconsistent
    /// mismatch is named even without a one-sided median.
    /// </summary>
    public const double IntensityDispersionLimit = 0.3;

    /// <summary>
    /// Smallest mean peak shift of one phase in degrees that the diagnostics act on.
    /// </summary>
    public const double PositionShiftLimit = 0.02;

    /// <summary>Share of the shifts that must agree on sign before a position finding is raised.</summary>
    public const double SignConsistencyLimit = 0.8;

    /// <summary>Tolerance of a 2theta coincidence in degrees.</summary>
    public const double CoincidentReflections = 0.001;

    /// <summary>Window around a 2theta value in which the data's apex is sought.</summary>
    public const double ApexWindow = 0.3;

    /// <inheritdoc />
    public IReadOnlyList<PhaseResidualFinding> Analyze(
        IReadOnlyList<double> x,
        IReadOnlyList<double> observed,
        IReadOnlyList<double> calculated,
        IReadOnlyList<PhaseReflectionSet> phases)
    {
        if (x is null || observed is null || calculated is null || phases is null)
        {
            return Array.Empty<PhaseResidualFinding>();
        }

        // Points are matched by index, so all three series must be the same non-empty length.
        if (x.Count == 0 || observed.Count != x.Count || calculated.Count != x.Count)
        {
            return Array.Empty<PhaseResidualFinding>();
        }

        List<PhaseResidualFinding> findings = new();
        foreach (PhaseReflectionSet phase in phases)
        {
            int[] isolated = Isolated(phase, phases);
            // Phases with too few isolated peaks are left out entirely rather than reported as
            // unknown.
            if (isolated.Length < MinIsolatedReflections)
            {
                continue;
            }

            PhaseResidualFinding? intensity = IntensityFinding(phase, isolated);
            if (intensity is not null)
            {
                findings.Add(intensity);
            }

            // Intensity and position are judged independently, so one phase may yield two
            // findings.
            PhaseResidualFinding? position = PositionFinding(phase, isolated, x, observed, calculated);
            if (position is not null)
            {
                findings.Add(position);
            }
        }

        return findings;
    }

    /// <summary>
    /// The reflections of a phase that overlap neither another phase of the model nor each other, and
    /// whose calculated intensity is worth judging.
    /// </summary>
    private static int[] Isolated(PhaseReflectionSet phase, IReadOnlyList<PhaseReflectionSet> all)
    {
        double strongest = 0.0;
        for (int k = 0; k < phase.ICalc.Count; k++)
        {
            if (phase.ICalc[k] > strongest)
            {
                strongest = phase.ICalc[k];
            }
        }

        // A phase with no positive calculated intensity has nothing to judge against the relative
        // floor.
        if(strongest <= 0.0)
        {
            return Array.Empty<int>();
        }

        List<int> kept = new();
        for (int r = 0; r < phase.TwoTheta.Count; r++)
        {
            // The lists may differ in length; only indices present in all three are considered.
            if (r >= phase.ICalc.Count || r >= phase.IObs.Count)
            {
                break;
            }

            if (phase.ICalc[r] < strongest * RelativeIntensityFloor)
            {
                continue;
            }

            if (!double.IsFinite(phase.IObs[r]) || !double.IsFinite(phase.ICalc[r]))
            {
                continue;
            }

            // A doublet of its own phase is one observed peak and carries a single normalized residual.
            double position = phase.TwoTheta[r];
            // Reflections that sit within CoincidentReflections of one already kept are dropped,
            // so only the first of a coincident pair is judged; its residual stands for the whole
            // observed peak.
            if (kept.Any(k => System.Math.Abs(phase.TwoTheta[k] - position) < CoincidentReflections))
            {
                continue;
            }

            bool isolated = true;
            foreach (PhaseReflectionSet other in all)
            {
                if (ReferenceEquals(other, phase))
                {
                    continue;
                }

                // Every foreign reflection counts, whatever its intensity, so a faint one of
                // another phase still disqualifies the peak.
                foreach (double neighbour in other.TwoTheta)
                {
                    if (System.Math.Abs(neighbour - position) < IsolationWindow)
                    {
                        isolated = false;
                        break;
                    }
                }

                if (!isolated)
                {
                    break;
                }
            }

            if (isolated)
            {
                kept.Add(r);
            }
        }

        return kept.ToArray();
    }

    /// <summary>Named when the phase's isolated peaks are mismatched alike, or inconsistently by amounts worth the name.</summary>
    private static PhaseResidualFinding? IntensityFinding(PhaseReflectionSet phase, int[] isolated)
    {
        List<double> deltas = new(isolated.Length);
        List<(double Off, int Reflection)> worst = new(isolated.Length);
        foreach (int r in isolated)
        {
            double calc = phase.ICalc[r];
            // Guards the division below; the intensity floor already excludes these since
            // strongest is positive.
            if (calc <= 0.0)
            {
                continue;
            }

            double delta = (phase.IObs[r] - calc) / calc;
            deltas.Add(delta);
            worst.Add((System.Math.Abs(delta), r));
        }

        // Checked again after the loop because zero-intensity reflections may have been skipped.
        if (deltas.Count < MinIsolatedReflections)
        {
            return null;
        }

        double median = NumericMethods.Median(deltas.ToArray());
        // A reflection counts as off at the same size as the median limit. Example: deltas 0.35,
        // 0.4, -0.1, 0.32 give 3 of 4 off, so fraction = 0.75.
        double fraction = deltas.Count(d => System.Math.Abs(d) >= IntensityMedianLimit) / (double)deltas.Count;
        // Median absolute deviation around the median, so a single wild reflection cannot inflate
        // the spread. Example: deltas -0.4, 0.0, 0.5 give median 0.0 and dispersion median(0.4,
        // 0.0, 0.5) = 0.4, which is inconsistent even though the median is zero.
        double dispersion = NumericMethods.Median(deltas.Select(d => System.Math.Abs(d - median)).ToArray());

        // Both must hold: a one-sided median alone could come from a few reflections, and a high
        // fraction alone could be split between signs.
        bool ill = System.Math.Abs(median) >= IntensityMedianLimit && fraction >= IntensityFractionLimit;
        bool inconsistent = dispersion >= IntensityDispersionLimit;
        if (!ill && !inconsistent)
        {
            return null;
        }

        // Up to three reflections with the largest absolute normalized residual, reusing
        // MinIsolatedReflections as the count.
        IReadOnlyList<string> labels = [.. worst.OrderByDescending(w => w.Off).Take(MinIsolatedReflections)
            .Select(w => Label(phase, w.Reflection))];
        return new PhaseResidualFinding(
            phase.Phase, "intensity_mismatch", deltas.Count, median, fraction,
            null, null, null, null, labels, Dispersion: dispersion);
    }

    /// <summary>
    /// Named when the isolated peaks' apexes shift mostly one way, by a mean of at least
    /// <see cref="PositionShiftLimit"/>.
    /// </summary>
    private static PhaseResidualFinding? PositionFinding(
        PhaseReflectionSet phase, int[] isolated, IReadOnlyList<double> x,
        IReadOnlyList<double> observed, IReadOnlyList<double> calculated)
    {
        // (shift, the reflection's 2theta, the reflection) — the low-angle mean is taken only over
        // the reflections whose 2theta lies at or below the mean 2theta of the phase's isolated peaks.
        List<(double Shift, double TwoTheta, int Reflection)> shifts = new(isolated.Length);
        foreach (int r in isolated)
        {
            double around = phase.TwoTheta[r];
            // Both apexes are sought around the reflection's tabulated 2theta, not around each
            // other, so a shift larger than ApexWindow cannot be measured.
            double? apexObserved = Apex(x, observed, around);
            double? apexCalculated = Apex(x, calculated, around);
            if (apexObserved is null || apexCalculated is null)
            {
                continue;
            }

            // Positive means the data's apex lies at higher 2theta than the model's.
            shifts.Add((apexObserved.Value - apexCalculated.Value, around, r));
        }

        if (shifts.Count < MinIsolatedReflections)
        {
            return null;
        }

        double mean = shifts.Average(s => s.Shift);
        int positive = shifts.Count(s => s.Shift > 0.0);
        // Share of the larger sign group; shifts of exactly zero count as negative here. Example:
        // 4 positive of 5 gives 0.8, which just meets SignConsistencyLimit.
        double consistency = System.Math.Max(positive, shifts.Count - positive) / (double)shifts.Count;

        if (System.Math.Abs(mean) < PositionShiftLimit || consistency < SignConsistencyLimit)
        {
            return null;
        }

        // The split point is the mean 2theta of the reflections that produced a shift, so either
        // half may be empty and then reports null.
        double middle = shifts.Average(s => s.TwoTheta);
        double[] low = shifts.Where(s => s.TwoTheta <= middle).Select(s => s.Shift).ToArray();
        double[] high = shifts.Where(s => s.TwoTheta > middle).Select(s => s.Shift).ToArray();
        // Up to three reflections with the largest absolute shift.
        IReadOnlyList<string> labels = [.. shifts.OrderByDescending(s => System.Math.Abs(s.Shift)).Take(MinIsolatedReflections)
            .Select(s => Label(phase, s.Reflection))];

        return new PhaseResidualFinding(
            phase.Phase, "position_mismatch", shifts.Count,
            null, null, mean, consistency,
            low.Length == 0 ? null : low.Average(),
            high.Length == 0 ? null : high.Average(),
            labels);
    }

    /// <summary>2theta of the highest point within ApexWindow of a point.</summary>
    private static double? Apex(IReadOnlyList<double> x, IReadOnlyList<double> observed, double around)
    {
        double best = double.NegativeInfinity;
        double position = double.NaN;
        // Scans the whole pattern per call, so cost grows with points times isolated reflections.
        for (int i = 0; i < x.Count; i++)
        {
            if (System.Math.Abs(x[i] - around) > ApexWindow)
            {
                continue;
            }

            // Strict comparison keeps the lowest 2theta of equal maxima; NaN values never win.
            if (observed[i] > best)
            {
                best = observed[i];
                position = x[i];
            }
        }

        // Null when no data point falls within the window, e.g. a reflection outside the measured
        // range.
        return double.IsNaN(position) ? null : position;
    }

    /// <summary>"h k l" of a reflection, or "?" where the phase carries no hkl for it.</summary>
    private static string Label(PhaseReflectionSet phase, int index) =>
        index < phase.Hkl.Count
            ? string.Create(CultureInfo.InvariantCulture, $"{phase.Hkl[index].H} {phase.Hkl[index].K} {phase.Hkl[index].L}")
            : "?";
}
