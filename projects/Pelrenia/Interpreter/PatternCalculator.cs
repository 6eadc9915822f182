using Pelrenia.Crystallography;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.Interpreter;

/// <summary>
/// The calculated pattern of an experimental: for each phase the reflections from the cell and space group,
/// |F|² from the atoms, the Lorentz-polarisation, the preferred orientation, the absorption, the pseudo-Voigt profile (widened by the microstructure), the zero, displacement and fault shifts and the scale,
/// on the Chebyshev background.
/// </summary>
internal static class PatternCalculator
{
    private const double Deg = System.Math.PI / 180;

    /// <summary>Yc of each segment; the phase curves and the background are filled when asked.</summary>
    public static double[][] Calculate(ExperimentalModel e, double[][][]? phaseCurves = null, double[][]? background = null, ParallelOptions? parallel = null)
    {
        var yc = new double[e.X.Length][];
        (double min, double max) = Range(e);
        for (int s = 0; s < e.X.Length; s++)
        {
            double[] x = e.X[s];
            yc[s] = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                yc[s][i] = Background(e, x[i], min, max);
            if (background is not null) background[s] = (double[])yc[s].Clone();
        }
        for (int p = 0; p < e.Phases.Count; p++)
        {
            PhaseModel phase = e.Phases[p];
            double scale = phase.Scale?.GetValue() ?? 1;
            var peaks = new List<(double Position, double Area, Peak Shape)>();
            phase.Reflections.Clear();
            if (phase.Cell is { } cell)
                foreach (ReflectionState r in Reflections(e, cell, min, max, phase.Radiations.Count > 0 ? phase.Radiations : null, parallel))
                {
                    double factor = scale * PreferredOrientation.Factor(phase, cell, r.H, r.K, r.L) * Absorption(e, phase, r.TwoTheta);
                    phase.Reflections.Add(r with { Intensity = r.Intensity * factor });
                    peaks.Add((r.TwoTheta + e.Shift(r.TwoTheta) + Microstructure.Shift(phase, r), r.Intensity * factor, Widen(PeakShape(e, phase, null, r.TwoTheta, r.Lambda), phase, r)));
                }
            foreach (var (tt, area, own) in phase.Peaks)
            {
                double position = tt.GetValue();
                peaks.Add((position + e.Shift(position), area.GetValue() * scale, PeakShape(e, phase, own, position, double.NaN)));
            }
            for (int s = 0; s < e.X.Length; s++)
            {
                double[] x = e.X[s];
                double[]? curve = phaseCurves is null ? null : phaseCurves[p][s] = new double[x.Length];
                foreach (var peak in peaks)
                {
                    if (!(peak.Shape.Fwhm > 0) || double.IsNaN(peak.Area)) continue;
                    double reach = peak.Shape.Reach;
                    int i = LowerBound(x, peak.Position - reach);
                    for (; i < x.Length && x[i] <= peak.Position + reach; i++)
                    {
                        // Tapered to 0 over the last 5 FWHM of its reach, so that the curve does not jump where a window edge crosses a point.
                        double v = peak.Area * peak.Shape.At(x[i] - peak.Position) * System.Math.Min(1, (reach - System.Math.Abs(x[i] - peak.Position)) / (5 * peak.Shape.Fwhm));
                        yc[s][i] += v;
                        if (curve is not null) curve[i] += v;
                    }
                }
            }
        }
        return yc;
    }

    /// <summary>
    /// Each reflection's observed intensity by Rietveld's partition: its calculated profile share of the
    /// observed counts above the background, Σ a·φ(x)·Δx·(y - yb)/(yc - yb); aligned with phase.Reflections.
    /// The calculated intensity over the same points, Σ a·φ(x)·Δx, goes into <paramref name="calculated"/> when given.
    /// </summary>
    public static double[] ObservedIntensities(ExperimentalModel e, PhaseModel phase, double[][] yc, double[][] yb, double[]? calculated = null)
    {
        var observed = new double[phase.Reflections.Count];
        for (int k = 0; k < observed.Length; k++)
        {
            ReflectionState r = phase.Reflections[k];
            Peak shape = Widen(PeakShape(e, phase, null, r.TwoTheta, r.Lambda), phase, r);
            double position = r.TwoTheta + e.Shift(r.TwoTheta) + Microstructure.Shift(phase, r), reach = shape.Reach;
            for (int s = 0; s < e.X.Length; s++)
            {
                double[] x = e.X[s];
                for (int i = System.Math.Max(LowerBound(x, position - reach), 1); i < x.Length && x[i] <= position + reach; i++)
                {
                    double net = yc[s][i] - yb[s][i], share = r.Intensity * shape.At(x[i] - position) * (x[i] - x[i - 1]);
                    if (calculated is not null) calculated[k] += share;
                    if (net > 0)
                        observed[k] += share * (e.Y[s][i] - yb[s][i]) / net;
                }
            }
        }
        return observed;
    }

    /// <summary>FWHM (degrees) of a phase's single peak (ReflectionXI) at its position.</summary>
    public static double PeakFwhm(ExperimentalModel e, PhaseModel phase, int peak) =>
        PeakShape(e, phase, phase.Peaks[peak].Profile, phase.Peaks[peak].TwoTheta.GetValue(), double.NaN).Fwhm;

    /// <summary>FWHM (degrees) of a phase's reflection (its base profile widened by the microstructure).</summary>
    public static double Fwhm(ExperimentalModel e, PhaseModel phase, ReflectionState r) => Widen(PeakShape(e, phase, null, r.TwoTheta, double.NaN), phase, r).Fwhm;

    /// <summary>A reflection's peak as the pattern draws it (of unit area).</summary>
    public static Peak Shape(ExperimentalModel e, PhaseModel phase, ReflectionState r) => Widen(PeakShape(e, phase, null, r.TwoTheta, r.Lambda), phase, r);

    /// <summary>A reflection's peak with its phase's size, strain and fault widths added: the Gaussian parts in quadrature, the Lorentzian summed.</summary>
    private static Peak Widen(Peak peak, PhaseModel phase, ReflectionState r)
    {
        var (lorentz, gauss) = Microstructure.Widths(phase, r);
        if (lorentz == 0 && gauss == 0) return peak;
        var (h, eta) = Tch(System.Math.Sqrt(System.Math.Pow((1 - peak.Eta) * peak.Fwhm, 2) + gauss * gauss), peak.Eta * peak.Fwhm + lorentz);
        return peak with { Fwhm = h, Eta = eta };
    }

    /// <summary>A peak's profile of unit area: a pseudo-Voigt, spread over the FPA kernel when there is one.</summary>
    internal sealed record Peak(double Fwhm, double Eta, (double Shift, double Weight)[]? Kernel)
    {
        public double Reach => 25 * Fwhm + (Kernel is null ? 0 : Kernel.Max(k => System.Math.Abs(k.Shift)));

        /// <summary>The height of the peak, at its centre or at the highest of its kernel's lines; 1 / the integral breadth.</summary>
        public double Height => Kernel is null ? At(0) : Kernel.Max(k => At(k.Shift));

        public double At(double dx)
        {
            if (Kernel is null) return PseudoVoigt(dx, Fwhm, Eta);
            double sum = 0;
            foreach (var (shift, weight) in Kernel) sum += weight * PseudoVoigt(dx - shift, Fwhm, Eta);
            return sum;
        }
    }

    /// <summary>
    /// The profile of a peak at 2θ: its psVoigt (its own, its phase's or its experimental's); with FPA objects or emission
    /// widths, the psVoigt with the emission line added to its Lorentzian part (the emission line alone when no psVoigt
    /// is written), spread over the FPA kernel.
    /// </summary>
    private static Peak PeakShape(ExperimentalModel e, PhaseModel phase, Pelrenia.Math.Nodes.Node[]? own, double tt, double lambda)
    {
        Pelrenia.Math.Nodes.Node[]? written = own ?? phase.Profile ?? e.Profile;
        if (phase.Fpa.Count == 0 && e.Fpa.Count == 0 && phase.Emission.Count == 0 && e.Emission.Count == 0)
        {
            var (f, eta) = Shape(written ?? [], tt);
            return new Peak(f, eta, null);
        }
        var kernel = FpaProfile.Kernel(FpaProfile.Of(e, phase), tt);
        var emission = FpaProfile.Emission(e, phase, tt, double.IsNaN(lambda) ? (phase.Radiations.Count > 0 ? phase.Radiations : e.Radiations).FirstOrDefault().Lambda?.GetValue() ?? 1 : lambda);
        if (written is null)
            return emission is { } line ? new Peak(line.Fwhm, line.Eta, kernel)
                : new Peak(kernel is { Length: > 1 } ? 2 * System.Math.Abs(kernel[1].Shift - kernel[0].Shift) : 1e-3, 0, kernel);
        var (fwhm, mix) = Shape(written, tt);
        if (emission is not { } added) return new Peak(fwhm, mix, kernel);
        var (h, etaTotal) = Tch(System.Math.Sqrt(System.Math.Pow((1 - mix) * fwhm, 2) + System.Math.Pow((1 - added.Eta) * added.Fwhm, 2)), mix * fwhm + added.Eta * added.Fwhm);
        return new Peak(h, etaTotal, kernel);
    }

    /// <summary>The reflections of a cell inside the range, for each wavelength, with their intensities (scale 1).</summary>
    public static List<ReflectionState> Reflections(ExperimentalModel e, CellModel cell, double min, double max,
        List<(Pelrenia.Math.Nodes.Node Lambda, Pelrenia.Math.Nodes.Node Ratio)>? radiations = null, ParallelOptions? parallel = null)
    {
        var found = new List<ReflectionState>();
        double[] lattice = cell.GetLattice();
        double[,] g = ReciprocalMetric(lattice, out double volume);
        if (!(volume > 0)) return found;
        double[] s1 = [];
        foreach (var (lambdaNode, ratioNode) in radiations ?? e.Radiations)
        {
            double lambda = lambdaNode.GetValue(), ratio = ratioNode.GetValue();
            if (!(lambda > 0) || ratio == 0) continue;
            // ReflectionHKL lines: the cell places the reflections written, with the intensities written.
            if (cell.GivenReflections.Count > 0)
            {
                foreach (var (h, kk, l, intensity) in cell.GivenReflections)
                {
                    double inv = h * h * g[0, 0] + kk * kk * g[1, 1] + l * l * g[2, 2] + 2 * (h * kk * g[0, 1] + h * l * g[0, 2] + kk * l * g[1, 2]);
                    double sin = lambda * System.Math.Sqrt(inv) / 2;
                    if (sin >= 1) continue;
                    double tt = 2 * System.Math.Asin(sin) / Deg;
                    if (tt >= min - 2 && tt <= max + 2) found.Add(new ReflectionState(h, kk, l, 1, 1 / System.Math.Sqrt(inv), tt, 0, ratio * intensity.GetValue(), lambda));
                }
                continue;
            }
            double dMin = lambda / (2 * System.Math.Sin(System.Math.Min(max + 2, 179) * Deg / 2));
            EnsureHkl(cell, lattice, dMin);
            var inRange = new List<(int H, int K, int L, int M, double D, double TwoTheta)>();
            foreach (var (h, kk, l, m) in cell.Hkl)
            {
                double inv = h * h * g[0, 0] + kk * kk * g[1, 1] + l * l * g[2, 2] + 2 * (h * kk * g[0, 1] + h * l * g[0, 2] + kk * l * g[1, 2]);
                double d = 1 / System.Math.Sqrt(inv);
                double sin = lambda / (2 * d);
                if (sin >= 1) continue;
                double tt = 2 * System.Math.Asin(sin) / Deg;
                if (tt >= min - 2 && tt <= max + 2) inRange.Add((h, kk, l, m, d, tt));
            }
            var f2 = new double[inRange.Count];
            var sites = cell.Atoms.Select(a => Sites(cell, a)).ToArray();
            Parallel.For(0, inRange.Count, parallel ?? new ParallelOptions(), i => f2[i] = F2(cell, sites, g, inRange[i].H, inRange[i].K, inRange[i].L, 1 / (2 * inRange[i].D)));
            for (int i = 0; i < inRange.Count; i++)
            {
                var (h, kk, l, m, d, tt) = inRange[i];
                found.Add(new ReflectionState(h, kk, l, m, d, tt, f2[i], ratio * m * f2[i] * LorentzPolarization(e, tt) / (volume * volume), lambda));
            }
        }
        found.Sort((a, b) => a.TwoTheta.CompareTo(b.TwoTheta));
        return found;
    }

    /// <summary>
    /// The Lorentz-polarisation factor at 2θ: the Lorentz factor 1/(sin²θ cos θ); the polarisation of the unpolarized part of
    /// the beam (through the monochromator), the polarized part not reduced; times sin θ for a variable slit.
    /// </summary>
    internal static double LorentzPolarization(ExperimentalModel e, double tt)
    {
        double theta = tt * Deg / 2, k = MonochromatorFactor(e);
        double c2 = System.Math.Cos(2 * theta);
        double polarized = e.Polarization?.GetValue() ?? 0;
        double lp = ((1 - polarized) * (1 + k * c2 * c2) / (1 + k) + polarized) / (System.Math.Sin(theta) * System.Math.Sin(theta) * System.Math.Cos(theta));
        return e.VariableSlit ? lp * System.Math.Sin(theta) : lp;
    }

    /// <summary>
    /// The absorption factor at 2θ: a capillary's (Sabine, of μR: mur, or relativeMu × capRadius) and a flat thick sample's
    /// at the fixed IncidentAngle ω, 2 / (1 + sin ω / sin(2θ - ω)) (1 in the symmetric case), 0 below ω.
    /// </summary>
    internal static double Absorption(ExperimentalModel e, PhaseModel phase, double twoTheta)
    {
        double factor = 1;
        if ((phase.Capillary ?? e.Capillary) is { } capillary)
        {
            double muR = capillary.Length == 4 ? capillary[0].GetValue() * capillary[1].GetValue() : capillary[0].GetValue();
            factor *= Pelrenia.Math.DiffractionMethods.Absorption(twoTheta, muR, 1, double.NaN, double.NaN, false);
        }
        if (e.IncidentAngle is { } incident)
        {
            double omega = incident.GetValue() * Deg, exit = twoTheta * Deg - omega;
            factor *= exit > 0 ? 2 / (1 + System.Math.Sin(omega) / System.Math.Sin(exit)) : 0;
        }
        return factor;
    }

    /// <summary>|F(hkl)|² from the atoms of the cell, each spread over its distinct equivalent positions.</summary>
    private static double F2(CellModel cell, List<(double[] Position, SymmetryOperation Operation)>[] sites, double[,] g, int h, int k, int l, double s)
    {
        double re = 0, im = 0;
        for (int j = 0; j < cell.Atoms.Count; j++)
        {
            var (a, b) = Term(cell, sites, g, j, h, k, l, s);
            (re, im) = (re + a, im + b);
        }
        return re * re + im * im;
    }

    /// <summary>The term of each atom of the cell in F(hkl) at the spacing d (F2 is the square of their sum).</summary>
    public static (double Re, double Im)[] Terms(CellModel cell, int h, int k, int l, double d)
    {
        double[,] g = ReciprocalMetric(cell.GetLattice(), out _);
        var sites = cell.Atoms.Select(a => Sites(cell, a)).ToArray();
        return [.. cell.Atoms.Select((_, j) => Term(cell, sites, g, j, h, k, l, 1 / (2 * d)))];
    }

    /// <summary>The term of the atom j in F(hkl): its scattering factor, occupancy and displacement over its positions.</summary>
    private static (double Re, double Im) Term(CellModel cell, List<(double[] Position, SymmetryOperation Operation)>[] sites, double[,] g, int j, int h, int k, int l, double s)
    {
        double re = 0, im = 0;
        AtomModel atom = cell.Atoms[j];
        double u = atom.Uiso?.GetValue() ?? 0;
        // The ion's f0 where the type names a charge the International Tables hold ("Al3+"), as the library's structure factor takes it.
        double f = (AtomMethods.TryCorrectAtomName(atom.Type) is { } ion && ion != atom.Element ? XrayScattering.F0(ion, s * s) : ScatteringFactors.F(atom.Element, s)) * atom.Occupancy.GetValue();
        double[]? uanis = atom.Uanis?.Select(n => n.GetValue()).ToArray();
        foreach (var (p, op) in sites[j])
        {
            double phase = 2 * System.Math.PI * (h * p[0] + k * p[1] + l * p[2]);
            double t;
            if (uanis is null)
                t = System.Math.Exp(-8 * System.Math.PI * System.Math.PI * u * s * s);
            else
            {
                // The position R·x + t carries the displacements of x turned by R: T(h) there is T0(h·R).
                double a = h * op.R(0, 0) + k * op.R(1, 0) + l * op.R(2, 0);
                double b = h * op.R(0, 1) + k * op.R(1, 1) + l * op.R(2, 1);
                double c = h * op.R(0, 2) + k * op.R(1, 2) + l * op.R(2, 2);
                double sa = System.Math.Sqrt(g[0, 0]), sb = System.Math.Sqrt(g[1, 1]), sc = System.Math.Sqrt(g[2, 2]);
                double q = uanis[0] * a * a * sa * sa + uanis[1] * b * b * sb * sb + uanis[2] * c * c * sc * sc
                    + 2 * (uanis[3] * a * b * sa * sb + uanis[4] * a * c * sa * sc + uanis[5] * b * c * sb * sc);
                t = System.Math.Exp(-2 * System.Math.PI * System.Math.PI * q);
            }
            re += f * t * System.Math.Cos(phase);
            im += f * t * System.Math.Sin(phase);
        }
        return (re, im);
    }

    /// <summary>The distinct positions the space group makes of an atom, inside the cell.</summary>
    public static List<double[]> Positions(CellModel cell, AtomModel atom) => Sites(cell, atom).Select(p => p.Position).ToList();

    /// <summary>The distinct positions of an atom with the operation that makes each.</summary>
    internal static List<(double[] Position, SymmetryOperation Operation)> Sites(CellModel cell, AtomModel atom)
    {
        var found = new List<(double[], SymmetryOperation)>();
        double[] position = atom.Position();
        double x = position[0], y = position[1], z = position[2];
        foreach (SymmetryOperation op in cell.Operations.Operations)
        {
            var (a, b, c) = op.ApplyToPointRaw(x, y, z);
            double[] p = [Wrap(a), Wrap(b), Wrap(c)];
            if (!found.Any(q => Near(q.Item1[0], p[0]) && Near(q.Item1[1], p[1]) && Near(q.Item1[2], p[2]))) found.Add((p, op));
        }
        return found;
    }

    private static double Wrap(double v) => v - System.Math.Floor(v);

    private static bool Near(double a, double b)
    {
        double d = System.Math.Abs(a - b);
        return d < 1e-4 || d > 1 - 1e-4;
    }

    /// <summary>The unique allowed h k l with d at least dMin and their multiplicities (Friedel pairs merged).</summary>
    private static void EnsureHkl(CellModel cell, double[] lattice, double dMin)
    {
        if (cell.Hkl.Count > 0 && cell.HklDMin <= dMin) return;
        double reachMin = dMin * 0.97;
        int hm = (int)(lattice[0] / reachMin) + 1, km = (int)(lattice[1] / reachMin) + 1, lm = (int)(lattice[2] / reachMin) + 1;
        double[,] g = ReciprocalMetric(lattice, out _);
        var ops = cell.Operations.Operations;
        var seen = new HashSet<(int, int, int)>();
        var list = new List<(int, int, int, int)>();
        for (int h = -hm; h <= hm; h++)
            for (int k = -km; k <= km; k++)
                for (int l = -lm; l <= lm; l++)
                {
                    if ((h, k, l) == (0, 0, 0) || seen.Contains((h, k, l))) continue;
                    double inv = h * h * g[0, 0] + k * k * g[1, 1] + l * l * g[2, 2] + 2 * (h * k * g[0, 1] + h * l * g[0, 2] + k * l * g[1, 2]);
                    if (1 / System.Math.Sqrt(inv) < reachMin) continue;
                    var orbit = new HashSet<(int, int, int)>();
                    bool absent = false;
                    foreach (SymmetryOperation op in ops)
                    {
                        // h' = h·R: the reflection the operation's rotation carries h into.
                        int a = h * op.R(0, 0) + k * op.R(1, 0) + l * op.R(2, 0);
                        int b = h * op.R(0, 1) + k * op.R(1, 1) + l * op.R(2, 1);
                        int c = h * op.R(0, 2) + k * op.R(1, 2) + l * op.R(2, 2);
                        orbit.Add((a, b, c));
                        orbit.Add((-a, -b, -c));
                        if ((a, b, c) == (h, k, l))
                        {
                            double t = h * op.T(0) + k * op.T(1) + l * op.T(2);
                            if (System.Math.Abs(t - System.Math.Round(t)) > 1e-6) absent = true;
                        }
                    }
                    seen.UnionWith(orbit);
                    if (absent) continue;
                    // The written form: the most non-negative indices, then the largest.
                    var best = orbit.OrderByDescending(o => (o.Item1 >= 0 ? 1 : 0) + (o.Item2 >= 0 ? 1 : 0) + (o.Item3 >= 0 ? 1 : 0)).ThenByDescending(o => o).First();
                    list.Add((best.Item1, best.Item2, best.Item3, orbit.Count));
                }
        cell.Hkl = list;
        cell.HklDMin = reachMin;
    }

    /// <summary>The reciprocal metric tensor G* of a, b, c, α, β, γ and the cell volume.</summary>
    public static double[,] ReciprocalMetric(double[] p, out double volume)
    {
        double ca = System.Math.Cos(p[3] * Deg), cb = System.Math.Cos(p[4] * Deg), cg = System.Math.Cos(p[5] * Deg);
        double[,] g =
        {
            { p[0] * p[0], p[0] * p[1] * cg, p[0] * p[2] * cb },
            { p[0] * p[1] * cg, p[1] * p[1], p[1] * p[2] * ca },
            { p[0] * p[2] * cb, p[1] * p[2] * ca, p[2] * p[2] },
        };
        double det = g[0, 0] * (g[1, 1] * g[2, 2] - g[1, 2] * g[2, 1]) - g[0, 1] * (g[1, 0] * g[2, 2] - g[1, 2] * g[2, 0]) + g[0, 2] * (g[1, 0] * g[2, 1] - g[1, 1] * g[2, 0]);
        volume = det > 0 ? System.Math.Sqrt(det) : double.NaN;
        var inv = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                int i1 = (j + 1) % 3, i2 = (j + 2) % 3, j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                inv[i, j] = (g[i1, j1] * g[i2, j2] - g[i1, j2] * g[i2, j1]) / det;
            }
        return inv;
    }

    private static double MonochromatorFactor(ExperimentalModel e)
    {
        double c = e.MonochromatorCosine?.GetValue() ?? System.Math.Cos((e.MonochromatorTwoTheta?.GetValue() ?? 0) * Deg);
        return c * c;
    }

    /// <summary>The psVoigt the language takes when a phase and its experimental write none (the seed the program writes).</summary>
    internal static readonly double[] DefaultProfile = [0.0001, 0, 0.02, 0, 0.5, 0, 0];

    /// <summary>
    /// FWHM (degrees) and Lorentzian fraction of a psVoigt at 2θ: fwhm eta; U V W P X Y (Thompson-Cox-Hastings,
    /// Gaussian H² = U tan²θ + V tanθ + W + P/cos²θ, Lorentzian H = X tanθ + Y/cosθ); or U V W P eta0 eta1 eta2.
    /// </summary>
    private static (double Fwhm, double Eta) Shape(Pelrenia.Math.Nodes.Node[] nodes, double tt)
    {
        double[] p = nodes.Length == 0 ? DefaultProfile : nodes.Select(n => n.GetValue()).ToArray();
        if (p.Length == 2) return (p[0], System.Math.Clamp(p[1], 0, 1));
        double theta = tt * Deg / 2, tan = System.Math.Tan(theta), cos = System.Math.Cos(theta);
        double h2 = p[0] * tan * tan + p[1] * tan + p[2] + p[3] / (cos * cos);
        double hg = System.Math.Sqrt(System.Math.Max(h2, 1e-12));
        if (p.Length == 7)
            return (hg, System.Math.Clamp(p[4] + p[5] * tt + p[6] * tt * tt, 0, 1));
        return Tch(hg, System.Math.Max(p[4] * tan + p[5] / cos, 0));
    }

    /// <summary>The pseudo-Voigt FWHM and η of a Voigt of Gaussian FWHM hg and Lorentzian FWHM hl (Thompson-Cox-Hastings).</summary>
    internal static (double Fwhm, double Eta) Tch(double hg, double hl)
    {
        double h = System.Math.Pow(System.Math.Pow(hg, 5) + 2.69269 * System.Math.Pow(hg, 4) * hl + 2.42843 * System.Math.Pow(hg, 3) * hl * hl
            + 4.47163 * hg * hg * System.Math.Pow(hl, 3) + 0.07842 * hg * System.Math.Pow(hl, 4) + System.Math.Pow(hl, 5), 0.2);
        double q = hl / h;
        return (h, System.Math.Clamp(1.36603 * q - 0.47719 * q * q + 0.11116 * q * q * q, 0, 1));
    }

    /// <summary>The pseudo-Voigt of unit area at a distance dx from its centre.</summary>
    private static double PseudoVoigt(double dx, double fwhm, double eta)
    {
        double q = dx * dx / (fwhm * fwhm);
        double lorentz = 2 / (System.Math.PI * fwhm) / (1 + 4 * q);
        double gauss = 2 * System.Math.Sqrt(System.Math.Log(2) / System.Math.PI) / fwhm * System.Math.Exp(-4 * System.Math.Log(2) * q);
        return eta * lorentz + (1 - eta) * gauss;
    }

    /// <summary>The Chebyshev, Polynomial, CosineFourier and measured backgrounds and the CagliotiFWHM curve at x.</summary>
    public static double Background(ExperimentalModel e, double x, double min, double max)
    {
        double sum = 0;
        if (e.Chebyshev.Length > 0)
        {
            double t = max > min ? 2 * (x - min) / (max - min) - 1 : 0;
            double t0 = 1, t1 = t;
            sum += e.Chebyshev[0].GetValue();
            for (int i = 1; i < e.Chebyshev.Length; i++)
            {
                sum += e.Chebyshev[i].GetValue() * t1;
                (t0, t1) = (t1, 2 * t * t1 - t0);
            }
        }
        // Centred in the middle: on 2θ mapped onto [-1, 1] as Chebyshev is, else on 2θ itself.
        double u = e.PolynomialCentered ? (max > min ? (2 * x - max - min) / (max - min) : 0) : x, power = 1;
        foreach (Pelrenia.Math.Nodes.Node c in e.Polynomial)
        {
            sum += c.GetValue() * power;
            power *= u;
        }
        for (int i = 0; i < e.CosineFourier.Length; i++)
            sum += e.CosineFourier[i].GetValue() * System.Math.Cos(i * x);
        foreach (var (bx, by) in e.BackgroundFiles)
        {
            int i = LowerBound(bx, x);
            sum += i <= 0 ? by[0] : i >= bx.Length ? by[^1] : by[i - 1] + (by[i] - by[i - 1]) * (x - bx[i - 1]) / (bx[i] - bx[i - 1]);
        }
        if (e.Caglioti is { } k)
        {
            double theta = x * Deg / 2, tan = System.Math.Tan(theta), cos = System.Math.Cos(theta);
            double h2 = k[0].GetValue() * tan * tan + k[1].GetValue() * tan + k[2].GetValue() + (k.Length > 3 ? k[3].GetValue() / (cos * cos) : 0);
            sum += System.Math.Sqrt(System.Math.Max(h2, 0));
        }
        return sum;
    }

    public static (double Min, double Max) Range(ExperimentalModel e)
    {
        double min = double.PositiveInfinity, max = double.NegativeInfinity;
        foreach (double[] x in e.X)
            if (x.Length > 0) { min = System.Math.Min(min, x[0]); max = System.Math.Max(max, x[^1]); }
        return double.IsInfinity(min) ? (0, 0) : (min, max);
    }

    private static int LowerBound(double[] x, double value)
    {
        int lo = 0, hi = x.Length;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (x[mid] < value) lo = mid + 1; else hi = mid;
        }
        return lo;
    }
}
