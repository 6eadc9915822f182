using Pelrenia.Math.Nodes;

namespace Pelrenia.Interpreter;

/// <summary>
/// The instrument profile of the fundamental-parameters objects a diffractometer export writes (045's FpaExportBuilder,
/// 055's reference simulation): each aberration is a distribution of 2θ shifts, lengths over the radius and angles in
/// degrees as the export writes them; they are convolved into one kernel over which the peak's base profile (its psVoigt,
/// else the emission line of LorentzWavelength or PsvoigtWavelength under the Radiation) is spread.
/// <code>
/// TargetWidth wtar                             // a hat wtar wide
/// TubeTails sourcewidth lefttail righttail h   // a hat sourcewidth wide and tails of relative height h out to -lefttail, righttail
/// EquatorialDivergence alphadiv [lsample]      // flat specimen: ∝ 1/√ε on [-α² cot θ / 4, 0], α limited to lsample·sin θ
/// ReceivingSlitWidth wslitrec                  // a hat wslitrec wide
/// AxialDivergence lAxial                       // one-length axial model: ∝ 1/√ε out to -lAxial² cot 2θ / 2
/// AxialDivergenceFull lx ls lr alphaI alphaD   // full axial model over the rays the Soller slits pass
/// Transparency muR | mu radius thickness       // exp(ε/δ) on ε ≤ 0, δ = sin 2θ / (2 μR), cut at -2 (thickness/radius) cos θ
/// Tilt delt                                    // a hat 2·delt·cos θ wide
/// Defocusing delR                              // a hat delR degrees wide
/// </code>
/// </summary>
internal static class FpaProfile
{
    private const double Deg = 180 / System.Math.PI;
    private const int Bins = 64;

    public static readonly HashSet<string> Objects = new(StringComparer.OrdinalIgnoreCase)
    {
        "TargetWidth", "TubeTails", "EquatorialDivergence", "ReceivingSlitWidth", "AxialDivergence", "AxialDivergenceFull", "Transparency", "Tilt", "Defocusing",
    };

    /// <summary>The FPA objects that hold for a phase: its own, else its experimental's.</summary>
    public static Dictionary<string, Node[]> Of(ExperimentalModel e, PhaseModel phase)
    {
        var merged = new Dictionary<string, Node[]>(e.Fpa, StringComparer.OrdinalIgnoreCase);
        foreach (var (name, values) in phase.Fpa) merged[name] = values;
        return merged;
    }

    /// <summary>The emission line's FWHM (degrees 2θ) and Lorentzian fraction at 2θ for the wavelength; null when no width is written.</summary>
    public static (double Fwhm, double Eta)? Emission(ExperimentalModel e, PhaseModel phase, double twoTheta, double lambda)
    {
        var lines = phase.Emission.Count > 0 ? phase.Emission : e.Emission;
        if (lines.Count == 0) return null;
        var line = lines.FirstOrDefault(l => System.Math.Abs(l.Lambda.GetValue() - lambda) < 1e-6 * lambda);
        if (line.Lambda is null) line = lines[0];
        double fwhm = 2 * System.Math.Tan(twoTheta / 2 / Deg) * line.Width.GetValue() / line.Lambda.GetValue() * Deg;
        return (fwhm, System.Math.Clamp(line.Eta?.GetValue() ?? 1, 0, 1));
    }

    /// <summary>The kernel at 2θ: (shift in degrees, weight) summing to 1; null without FPA objects or when they spread nothing.</summary>
    public static (double Shift, double Weight)[]? Kernel(Dictionary<string, Node[]> objects, double twoTheta)
    {
        if (objects.Count == 0) return null;
        double theta = twoTheta / 2 / Deg;
        var parts = new List<(double Lo, double Hi, Func<double, double> Cdf)>();
        foreach (var (name, nodes) in objects)
        {
            double[] p = [.. nodes.Select(n => n.GetValue())];
            switch (name.ToLowerInvariant())
            {
                case "targetwidth" or "receivingslitwidth" when p.Length > 0:
                    parts.Add(Hat(p[0] * Deg));
                    break;
                case "defocusing" when p.Length > 0:
                    parts.Add(Hat(p[0]));
                    break;
                case "tilt" when p.Length > 0:
                    parts.Add(Hat(2 * p[0] * System.Math.Cos(theta) * Deg));
                    break;
                case "tubetails" when p.Length >= 4:
                {
                    double w = System.Math.Abs(p[0]) * Deg / 2, left = System.Math.Max(System.Math.Abs(p[1]) * Deg, w), right = System.Math.Max(System.Math.Abs(p[2]) * Deg, w);
                    double main = 2 * w, lt = p[3] * (left - w), rt = p[3] * (right - w), total = main + lt + rt;
                    if (total > 0)
                        parts.Add((-left, right, x => (Linear(x, -w, w) * main + Linear(x, -left, -w) * lt + Linear(x, w, right) * rt) / total));
                    break;
                }
                case "equatorialdivergence" when p.Length > 0:
                {
                    double alpha = p[0] / Deg;
                    if (p.Length > 1 && p[1] > 0) alpha = System.Math.Min(alpha, p[1] * System.Math.Sin(theta));
                    parts.Add(Root(-alpha * alpha / (4 * System.Math.Tan(theta)) * Deg));
                    break;
                }
                case "axialdivergence" when p.Length > 0:
                    parts.Add(Root(-p[0] * p[0] / (2 * System.Math.Tan(2 * theta)) * Deg));
                    break;
                case "axialdivergencefull" when p.Length >= 5:
                    if (Axial(p, theta) is { } axial) parts.Add(axial);
                    break;
                case "transparency" when p.Length > 0:
                {
                    double muR = p.Length >= 3 ? p[0] * p[1] : p[0];
                    if (!(muR > 0)) break;
                    double delta = System.Math.Sin(2 * theta) / (2 * muR) * Deg;
                    double cut = p.Length >= 3 && p[2] > 0 ? System.Math.Min(2 * p[2] / p[1] * System.Math.Cos(theta) * Deg, 12 * delta) : 12 * delta;
                    double floor = System.Math.Exp(-cut / delta);
                    parts.Add((-cut, 0, x => (System.Math.Exp(x / delta) - floor) / (1 - floor)));
                    break;
                }
            }
        }
        parts.RemoveAll(part => !(part.Hi - part.Lo > 0) || !double.IsFinite(part.Hi - part.Lo));
        if (parts.Count == 0) return null;
        double h = parts.Sum(part => part.Hi - part.Lo) / Bins;
        // Each distribution as its masses on a grid of step h (from its CDF, so a 1/√ε end counts right), then convolved.
        double[] kernel = [1];
        int start = 0;
        foreach (var (lo, hi, cdf) in parts)
        {
            int first = (int)System.Math.Floor(lo / h), last = (int)System.Math.Ceiling(hi / h);
            var masses = new double[System.Math.Max(last - first, 1)];
            for (int j = 0; j < masses.Length; j++)
                masses[j] = cdf(System.Math.Min(hi, (first + j + 1) * h)) - cdf(System.Math.Max(lo, (first + j) * h));
            var next = new double[kernel.Length + masses.Length - 1];
            for (int a = 0; a < kernel.Length; a++)
                for (int b = 0; b < masses.Length; b++) next[a + b] += kernel[a] * masses[b];
            (kernel, start) = (next, start + first);
        }
        double sum = kernel.Sum();
        return [.. kernel.Select((m, j) => ((start + j + (parts.Count + 0.0) / 2) * h, m / sum)).Where(k => k.Item2 > 0)];
    }

    /// <summary>
    /// The full axial model: rays from the source (length lx) over the sample (ls) to the receiver (lr), lengths over the
    /// radius, passed by the Soller slits (full angles alphaI, alphaD in degrees); a ray of axial angles φ in and ψ out
    /// leaves at 2θ + ε, ε = φψ / sin 2θ - (φ² + ψ²) cot 2θ / 2.
    /// </summary>
    private static (double, double, Func<double, double>)? Axial(double[] p, double theta)
    {
        const int n = 16;
        double sin = System.Math.Sin(2 * theta), cot = 1 / System.Math.Tan(2 * theta);
        double limitIn = p[3] / Deg / 2, limitOut = p[4] / Deg / 2;
        var shifts = new List<double>();
        for (int a = 0; a < n; a++)
            for (int b = 0; b < n; b++)
                for (int c = 0; c < n; c++)
                {
                    double source = p[0] * ((a + 0.5) / n - 0.5), sample = p[1] * ((b + 0.5) / n - 0.5), receiver = p[2] * ((c + 0.5) / n - 0.5);
                    double phi = sample - source, psi = receiver - sample;
                    if (System.Math.Abs(phi) <= limitIn && System.Math.Abs(psi) <= limitOut)
                        shifts.Add((phi * psi / sin - (phi * phi + psi * psi) * cot / 2) * Deg);
                }
        if (shifts.Count == 0) return null;
        shifts.Sort();
        double[] sorted = [.. shifts];
        return (sorted[0], sorted[^1], x =>
        {
            int i = Array.BinarySearch(sorted, x);
            if (i < 0) i = ~i; else while (i < sorted.Length && sorted[i] <= x) i++;
            return (double)i / sorted.Length;
        });
    }

    private static (double, double, Func<double, double>) Hat(double width) => (-System.Math.Abs(width) / 2, System.Math.Abs(width) / 2, x => Linear(x, -System.Math.Abs(width) / 2, System.Math.Abs(width) / 2));

    /// <summary>∝ 1/√|ε| between the end e and 0.</summary>
    private static (double, double, Func<double, double>) Root(double e) =>
        e < 0 ? (e, 0, x => 1 - System.Math.Sqrt(System.Math.Clamp(x / e, 0, 1))) : (0, e, x => System.Math.Sqrt(System.Math.Clamp(x / e, 0, 1)));

    private static double Linear(double x, double lo, double hi) => hi > lo ? System.Math.Clamp((x - lo) / (hi - lo), 0, 1) : x >= hi ? 1 : 0;
}
