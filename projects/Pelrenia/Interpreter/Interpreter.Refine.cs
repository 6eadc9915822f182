using System.Globalization;
using BaseLibrary.Numbers;
using Pelrenia.Analysis;
using Pelrenia.Math;
using Pelrenia.Math.Matrix;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.Interpreter;

/// <summary>The refinement, the esds, the text with the refined values and what the callers read.</summary>
public sealed partial class Interpreter
{
    private bool refined;
    /// <summary>The robust (Newey-West HAC) covariance of the last refining pass; null without one.</summary>
    private HacEstimate? hac;
    /// <summary>The refined variables left out of the joint covariance of the last refining pass (HighCorrelation), each with its own variance only.</summary>
    private bool[] alone = [];

    /// <summary>
    /// Damped least squares over the fitted variables: each cycle takes the Jacobian by forward differences,
    /// solves (JᵀJ + λ·diag JᵀJ) δ = -Jᵀr and keeps the step only when the sum of squares falls, else raises λ.
    /// </summary>
    private void Refine(int cycles, bool untilConverged)
    {
        Evaluate();
        lastRun = new LastRunInfo();
        if (fitted.Count == 0 || !model!.Experimentals.Any(e => e.HasData)) return;
        double[] r = Residuals();
        double s = ssr, lambda = 1e-3;
        double tolerance = System.Math.Max(model.Tolerance, 1e-12);
        double[][] jacobian = Jacobian(r);
        for (int cycle = 0; cycle < cycles; cycle++)
        {
            if (cancel) { lastRun.CanceledByUser = true; break; }
            (double[,] a, double[] g) = Normal(jacobian, r);
            bool accepted = false;
            double before = s;
            for (int attempt = 0; attempt < 12 && !accepted; attempt++)
            {
                int n = fitted.Count;
                var m = new double[n, n];
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        m[i, j] = a[i, j] + (i == j ? lambda * System.Math.Max(a[i, i], 1e-30) : 0);
                double[]? delta = Solve(m, g.Select(v => -v).ToArray());
                if (delta is null) { lambda *= 10; continue; }
                for (int i = 0; i < n; i++) fitted[i].UpdateDelta(Bounded(fitted[i], delta[i]));
                double[] trial = ResidualsAtCurrent();
                double st = trial.Sum(v => v * v);
                if (st < s && double.IsFinite(st))
                {
                    (r, s, accepted) = (trial, st, true);
                    lambda = System.Math.Max(lambda / 10, 1e-9);
                }
                else
                {
                    foreach (Variable v in fitted) v.RestoreOldValue();
                    lambda *= 10;
                }
            }
            Report($"Cycle {cycle + 1}: SSR = {s.ToString("G8", CultureInfo.InvariantCulture)}");
            if (!accepted) break;
            jacobian = Jacobian(r);
            if ((before - s) / System.Math.Max(before, 1e-300) < tolerance && !untilConverged) continue;
            if ((before - s) / System.Math.Max(before, 1e-300) < System.Math.Max(tolerance, 1e-9)) break;
        }
        ResidualsAtCurrent();
        Evaluate();
        lastRun.Diverged = !double.IsFinite(ssr);
        double[] rf = Residuals();
        double[][] jf = Jacobian(rf);
        double[,] af = Normal(jf, rf).A;
        alone = LeaveOut(af);
        double[][]? inverse = Inverse(af);
        covariance = inverse is null ? [] : Scale(inverse, double.IsFinite(chi2) ? chi2 : 1);
        // The robust covariance A⁻¹BA⁻¹ at the same point, B the Bartlett-weighted sum of the products of the scores J_i r_i,
        // lags within each data file's points (a restraint alone); from the residuals themselves, so not scaled by χ².
        hac = inverse is null ? null : new HacCovarianceEstimator().Estimate(jf, [.. fitted.Select(_ => true)], new MatrixArrays(inverse),
            rf, new double[rf.Length], [.. rf.Select(_ => 1.0)],
            [.. model.Experimentals.Where(e => e.HasData).SelectMany(e => e.X.Select(x => x.Length)), .. model.Restraints.Select(_ => 1)], 1);
        Evaluate();
        refined = true;
    }

    /// <summary>
    /// With HighCorrelation, the later variable of each pair whose |ρ| (from the inverse of <paramref name="a"/>) is above HighCorrelationLimit
    /// is left out of the joint covariance: its row and column of <paramref name="a"/> keep only the diagonal, so it has its variance on its own.
    /// The cycles keep the whole step: such a variable refined on its own after the joint step, with the joint variables following its move
    /// (coupled, as the one-by-one pass does), takes the same step of the normal equations, so the values are those of a plain refinement.
    /// </summary>
    private bool[] LeaveOut(double[,] a)
    {
        int n = a.GetLength(0);
        var left = new bool[n];
        if (!model!.HighCorrelation || Inverse(a) is not { } c) return left;
        for (int p = 0; p < n; p++)
            for (int q = p + 1; q < n; q++)
                if (!left[p] && !left[q] && System.Math.Abs(c[p][q]) > model.HighCorrelationLimit * System.Math.Sqrt(c[p][p] * c[q][q])) left[q] = true;
        for (int p = 0; p < n; p++)
            for (int q = 0; q < n; q++)
                if (p != q && (left[p] || left[q])) a[p, q] = 0;
        return left;
    }

    private double Bounded(Variable v, double delta)
    {
        if (!readLimits || model!.Limits.FirstOrDefault(l => ReferenceEquals(l.Variable, v)) is not { Variable: not null } limit) return delta;
        double next = v.GetValue() + delta;
        if (limit.Min is { } min && next < min) next = min;
        if (limit.Max is { } max && next > max) next = max;
        return next - v.GetValue();
    }

    private static double Step(Variable v) => System.Math.Max(1e-6, System.Math.Abs(v.GetValue()) * 1e-4);

    private double[][] Jacobian(double[] r)
    {
        var j = new double[fitted.Count][];
        for (int p = 0; p < fitted.Count; p++)
        {
            double h = Step(fitted[p]);
            fitted[p].UpdateDelta(h);
            double[] rp = ResidualsAtCurrent();
            fitted[p].RestoreOldValue();
            j[p] = new double[r.Length];
            for (int i = 0; i < r.Length; i++) j[p][i] = (rp[i] - r[i]) / h;
        }
        ResidualsAtCurrent();
        return j;
    }

    private static (double[,] A, double[] G) Normal(double[][] j, double[] r)
    {
        int n = j.Length;
        var a = new double[n, n];
        var g = new double[n];
        for (int p = 0; p < n; p++)
        {
            for (int q = p; q < n; q++)
            {
                double sum = 0;
                for (int i = 0; i < r.Length; i++) sum += j[p][i] * j[q][i];
                a[p, q] = a[q, p] = sum;
            }
            double gs = 0;
            for (int i = 0; i < r.Length; i++) gs += j[p][i] * r[i];
            g[p] = gs;
        }
        return (a, g);
    }

    /// <summary>Gaussian elimination with partial pivoting; null for a singular matrix.</summary>
    private static double[]? Solve(double[,] m, double[] b)
    {
        int n = b.Length;
        var a = (double[,])m.Clone();
        var x = (double[])b.Clone();
        for (int c = 0; c < n; c++)
        {
            int pivot = c;
            for (int i = c + 1; i < n; i++) if (System.Math.Abs(a[i, c]) > System.Math.Abs(a[pivot, c])) pivot = i;
            if (!(System.Math.Abs(a[pivot, c]) > 1e-300)) return null;
            if (pivot != c)
            {
                for (int k = 0; k < n; k++) (a[c, k], a[pivot, k]) = (a[pivot, k], a[c, k]);
                (x[c], x[pivot]) = (x[pivot], x[c]);
            }
            for (int i = c + 1; i < n; i++)
            {
                double f = a[i, c] / a[c, c];
                for (int k = c; k < n; k++) a[i, k] -= f * a[c, k];
                x[i] -= f * x[c];
            }
        }
        for (int i = n - 1; i >= 0; i--)
        {
            double sum = x[i];
            for (int k = i + 1; k < n; k++) sum -= a[i, k] * x[k];
            x[i] = sum / a[i, i];
        }
        return x.All(double.IsFinite) ? x : null;
    }

    private static double[][]? Inverse(double[,] a)
    {
        int n = a.GetLength(0);
        var inverse = new double[n][];
        for (int c = 0; c < n; c++)
        {
            var e = new double[n];
            e[c] = 1;
            if (Solve(a, e) is not { } column) return null;
            for (int i = 0; i < n; i++) (inverse[i] ??= new double[n])[c] = column[i];
        }
        return inverse;
    }

    private static double[][] Scale(double[][] m, double f) => m.Select(row => row.Select(v => v * f).ToArray()).ToArray();

    /// <summary>The esd of a quantity of the model, from the covariance of the fitted variables (or the robust one); NaN before a refinement or esds read with the text.</summary>
    private double Esd(Func<double> quantity, double[][]? of = null)
    {
        double[][] c = of ?? covariance;
        if (c.Length != fitted.Count || fitted.Count == 0) return double.NaN;
        double at = quantity();
        var g = new double[fitted.Count];
        for (int p = 0; p < fitted.Count; p++)
        {
            double h = Step(fitted[p]);
            fitted[p].UpdateDelta(h);
            model!.Pools.CalculeAllVariables();
            g[p] = (quantity() - at) / h;
            fitted[p].RestoreOldValue();
        }
        model!.Pools.CalculeAllVariables();
        double variance = 0;
        for (int p = 0; p < g.Length; p++)
            for (int q = 0; q < g.Length; q++) variance += g[p] * c[p][q] * g[q];
        return variance >= 0 ? System.Math.Sqrt(variance) : double.NaN;
    }

    private NumberESD Number(Func<double> quantity) => new(quantity(), Esd(quantity)) { ESDCorrected = Esd(quantity, Robust) };

    private double[][] Robust => hac?.Covariance ?? [];

    public IReadOnlyList<Error> GetErrors() => publishedErrors;

    public Queue<Exception> GetExceptions() => exceptions;

    public bool HasPostCalculationExceptionError() => postCalculationException;

    public bool LastCalculationCompleted() => completed;

    public bool IsExperimentalChanged() => experimentalChanged;

    public LastRunInfo? GetLastRunInfo() => lastRun;

    public double GetChi2() => chi2;

    public double GetRwp() => rwp;

    /// <summary>The sum of the squared weighted residuals of the last calculation.</summary>
    public double GetSsr() => ssr;

    public IReadOnlyList<Error> GetAlerts() => model?.Alerts.ToArray() ?? [];

    public ResultsMain? GetResults() => results;

    public PelreniaChartData GetChartData()
    {
        lock (stateLock)
        {
            var exps = errors.Count == 0 && model is not null && yc.Length == model.Experimentals.Count ? model.Experimentals : [];
            double[][][] y = exps.Select(e => e.Y.Select(s => (double[])s.Clone()).ToArray()).ToArray();
            double[][][] calc = exps.Select((e, i) => yc[i].Select(s => (double[])s.Clone()).ToArray()).ToArray();
            double[][][] back = exps.Select((e, i) => yb[i].Select(s => s is null ? new double[0] : (double[])s.Clone()).ToArray()).ToArray();
            double[][][] re = y.Select((e, i) => e.Select((s, k) => s.Select((v, j) => v - calc[i][k][j]).ToArray()).ToArray()).ToArray();
            return new PelreniaChartData(exps.Select(e => e.X).ToArray(), y, calc, back, re, exps.Select(e => e.Label).ToArray(), experimentalChanged, chi2);
        }
    }

    public double[][][] GetExperimentalErrors() =>
        model?.Experimentals.Select(e => e.Sigma).ToArray() ?? [];

    public double[][][] GetExperimentalWeights() =>
        model?.Experimentals.Select(e => e.Sigma.Select(s => s.Select(v => 1 / (v * v)).ToArray()).ToArray()).ToArray() ?? [];

    /// <summary>
    /// The optional curves of the last pass; the four flags ask, in order, for the phase curves (pass '1'),
    /// the backgrounds ('2'), the reflection ticks ('3') and the processing traces ('4', none computed here).
    /// </summary>
    public PelreniaOptionalChartData GetOptionalChartData(bool differenceCurve = false, bool tickTraceCurve = false, bool reflections = false, bool processingTraceCurves = false)
    {
        lock (stateLock)
        {
            List<ExperimentalModel> exps = errors.Count == 0 && model is not null ? model.Experimentals : [];
            string[][] phaseLabels = exps.Select(e => e.Phases.Select(p => p.Label).ToArray()).ToArray();
            if (differenceCurve)
                return PelreniaOptionalChartData.ForPhases(phaseCurves.Length == exps.Count ? phaseCurves : [], phaseLabels);
            if (tickTraceCurve)
                return PelreniaOptionalChartData.ForBackgrounds(yb.Length == exps.Count ? yb.Select(b => new[] { b }).ToArray() : [],
                    exps.Select(_ => new[] { "Background" }).ToArray());
            if (reflections)
            {
                var main = exps.Select(e => e.Phases.Select(p => p.Reflections.Where(r => r.Lambda == MainLambda(e, p)).ToArray()).ToArray()).ToArray();
                return PelreniaOptionalChartData.ForReflections(
                    main.Select((e, i) => e.Select(p => p.Select(r => new[] { r.TwoTheta + exps[i].Shift(r.TwoTheta), r.D, r.Intensity }).ToArray()).ToArray()).ToArray(),
                    main.Select(e => e.Select(p => p.Select(r => new[] { r.H, r.K, r.L }).ToArray()).ToArray()).ToArray(),
                    phaseLabels);
            }
            if (processingTraceCurves)
                return PelreniaOptionalChartData.ForWhite(exps.Select(_ => Array.Empty<double[][]>()).ToArray(), exps.Select(_ => Array.Empty<string>()).ToArray());
            return new PelreniaOptionalChartData();
        }
    }

    /// <summary>The text with the refined values (and their esds in braces) in place of the marked numbers.</summary>
    public string GetSinText()
    {
        lock (stateLock)
        {
            if (!refined || model is null) return text;
            string newLine = text.Contains("\r\n") ? "\r\n" : "\n";
            string[] lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
            foreach (NumberSlot slot in model.Slots.Where(s => s.Variable.IsFit).OrderByDescending(s => s.Column))
            {
                int p = fitted.IndexOf(slot.Variable);
                double esd = p >= 0 && covariance.Length == fitted.Count ? System.Math.Sqrt(System.Math.Max(covariance[p][p], 0)) : double.NaN;
                string line = lines[slot.Line];
                lines[slot.Line] = line[..slot.Column] + slot.Marker + Format(slot.Variable.GetValue(), esd) + line[(slot.Column + slot.Length)..];
            }
            return string.Join(newLine, lines);
        }
    }

    /// <summary>A value to the precision of its esd (two significant digits of the esd), the esd in braces after ± (as the editor writes it and the run history reads it).</summary>
    private static string Format(double value, double esd)
    {
        if (!(esd > 0) || !double.IsFinite(esd)) return value.ToString("G8", CultureInfo.InvariantCulture);
        int decimals = System.Math.Clamp(1 - (int)System.Math.Floor(System.Math.Log10(esd)), 0, 12);
        string format = "F" + decimals.ToString(CultureInfo.InvariantCulture);
        return value.ToString(format, CultureInfo.InvariantCulture) + "{±" + esd.ToString(format, CultureInfo.InvariantCulture) + "}";
    }

    /// <summary>The results of the current state: merits, and for each phase its scale, weight fraction, cell, atoms and reflections.</summary>
    private ResultsMain BuildResults()
    {
        int points = model!.Experimentals.Where(e => e.HasData).Sum(e => e.X.Sum(s => s.Length));
        var main = new ResultsMain
        {
            WorkName = name ?? string.Empty, Chi2 = chi2, Chi2Pattern = chi2, Rwp = rwp, TotalPoints = points,
            RExp = Merit((y, c, w) => w * y * y, points - fitted.Count),
            Rp = RProfile(), r2 = RSquared(),
            RestraintCount = model.Restraints.Count,
            RestraintWeight = model.RestraintWeight,
            Restraints = [.. model.Restraints.Select(Restraint)],
            Experimentals = [],
            Variables = [.. model.Declared.Select(d => new ResultsVariable
            {
                DisplayIdentifier = d.Name, Value = Number(d.Variable.GetValue), Fit = d.Variable.IsFit, Line = d.Line,
                Attribution = d.Equation ?? string.Empty, IsImplicit = d.Implicit,
            })],
            Correlation = Correlation(),
            HasRobustEsd = hac is not null,
            RobustEsdMethod = hac is null ? string.Empty : $"Newey-West HAC, Bartlett kernel, Andrews (1991) bandwidth B = {hac.Bandwidth}",
        };
        // The restraints' terms of the sum of squares, and χ² of the pattern alone without them.
        if (main.RestraintCount > 0)
        {
            main.RestraintSum = main.Restraints.Sum(r => r.Contribution);
            main.Chi2Pattern = (ssr - main.RestraintSum) / System.Math.Max(points - fitted.Count, 1);
        }
        for (int i = 0; i < model.Experimentals.Count; i++)
        {
            ExperimentalModel e = model.Experimentals[i];
            var experimental = new ResultsExperimental
            {
                Label = e.Label, Files = [.. e.Files], Points = e.X.Sum(s => s.Length), index = [i],
                Radiations = [.. e.Radiations.Select(r => General("Radiation", [r.Lambda, r.Ratio]))],
                Profiles = [.. (e.Profile is { } profile ? new[] { General("psVoigt", profile) } : Array.Empty<ResultsObjectsGeneral>()), .. e.Fpa.Select(f => General(f.Key, f.Value))],
                Functions = [.. new (string Class, Node[]? Values)[] { ("Chebyshev", e.Chebyshev), ("Polynomial", e.Polynomial), ("CosineFourier", e.CosineFourier),
                    ("CagliotiFWHM", e.Caglioti), ("Zero", e.Zero is { } zero ? [zero] : null), ("Displacement", e.Displacement is { } displacement ? [displacement] : null) }
                    .Where(f => f.Values is { Length: > 0 }).Select(f => General(f.Class, f.Values!))],
            };
            if (e.HasData)
            {
                // The serial correlation of the weighted residuals (Durbin-Watson, its AR(1) ρ and the esds' factor).
                EsdCorrection serial = SerialCorrelationEsdFactor.FromSegments(e.X, e.Y, yc[i], e.Sigma);
                (experimental.DurbinWatson, experimental.SerialRho, experimental.SerialFactor, experimental.SerialPoints) = (serial.DurbinWatson, serial.Rho, serial.Factor, serial.Points);
            }
            // The areas under the background and under the peaks above it.
            experimental.BackgroundArea = new NumberESD(Area(e.X, yb[i]), double.NaN);
            experimental.CrystallineArea = new NumberESD(Area(e.X, [.. yc[i].Select((s, k) => s.Select((v, j) => v - yb[i][k][j]).ToArray())]), double.NaN);
            if (e.Temperature is { } temperature)
            {
                experimental.MeasurementTemperatureK = temperature.GetValue();
                experimental.MeasurementTemperatureEsd = Esd(temperature.GetValue);
                experimental.MeasurementTemperatureSource = MeasurementTemperatureSource.Pelrenia;
            }
            var masses = new List<double>();
            foreach (PhaseModel phase in e.Phases)
            {
                var result = new ResultsPhase
                {
                    Label = phase.Label, Scale = Number(() => phase.Scale!.GetValue()),
                    PeaksArea = new NumberESD(Area(e.X, phaseCurves[i][e.Phases.IndexOf(phase)]), double.NaN),
                    // The phase's profile and microstructure objects, and its preferred orientation (MarchDollase's direction as written).
                    ProfilesObjects = [.. new (string Class, Node[]? Values)[] { ("psVoigt", phase.Profile), ("VoigtianSize", phase.Size), ("VoigtianStrain", phase.Strain), ("Fault", phase.Fault) }
                        .Concat(phase.Fpa.Select(f => (Class: f.Key, Values: (Node[]?)f.Value))).Where(f => f.Values is not null).Select(f => General(f.Class, f.Values!))],
                    POrientation = [.. phase.MarchDollase is { } md ? new[] { new ResultsObjectsGeneral
                        {
                            Name = "MarchDollase", ObjectClass = "MarchDollase", Children = [],
                            ParametersOthers = [(0, "[u v w]", "[" + string.Join(" ", md.Axis.Select(u => u.ToString(CultureInfo.InvariantCulture))) + "]")],
                            ParametersNumber = [(1, "ratio", Number(md.Tau.GetValue)), (2, "fraction", Number(md.Fraction.GetValue))],
                        } } : [], .. phase.Harmonics is { } harmonics ? new[] { General("POSphericalHarmonic", harmonics) } : []],
                };
                double mass = double.NaN;
                if (phase.Cell is { } cell)
                {
                    result.Cell = Cell(cell, out mass);
                    result.Z = cell.Z is { } z ? (int)System.Math.Round(z.GetValue()) : FormulaUnits(cell);
                    if (double.IsFinite(MassAttenuation(cell, MainLambda(e, phase))))
                        result.MassAttenuationCoefficient = Number(() => MassAttenuation(cell, MainLambda(e, phase)));
                    result.Cell.Laue = Pelrenia.Crystallography.SGMethods.GetLaueSymbol(cell.SpaceGroup.ITCNumber);
                    result.Composition = Pelrenia.CIF.CellInscriptionReader.Formula([.. result.Cell.Atoms.GroupBy(a => a.Type.GetNeutralElement())
                        .Select(g => (AtomicWeight.AtomicInfos.First(w => w.Symbol == g.Key), g.Sum(a => a.Multiplicity * a.Occupation.Value)))], result.Z);
                    // The elements of a Site: one index, the Site's among the cell's positions (a position line each), as the CIF and the checks group them.
                    int[] positionLines = [.. cell.Atoms.Select(a => a.PositionLine).Distinct()];
                    for (int k = 0; k < cell.Atoms.Count; k++)
                        if (cell.Atoms[k].PositionLine != cell.Atoms[k].Line)
                            (result.Cell.Atoms[k].IsSiteElement, result.Cell.Atoms[k].SiteIndex) = (true, Array.IndexOf(positionLines, cell.Atoms[k].PositionLine));
                    var inRange = new double[phase.Reflections.Count];
                    double[] observed = e.HasData ? PatternCalculator.ObservedIntensities(e, phase, yc[i], yb[i], inRange) : new double[phase.Reflections.Count];
                    result.Reflections = phase.Reflections.Select((r, k) => (r, k)).Where(p => p.r.Lambda == MainLambda(e, phase)).Select(p => new ResultsReflection
                    {
                        H = p.r.H, K = p.r.K, L = p.r.L, Multiplicity = p.r.Multiplicity, Count = 1, Radiation = p.r.Lambda,
                        D = new NumberESD(p.r.D, double.NaN), TwoTheta = new NumberESD(p.r.TwoTheta + e.Shift(p.r.TwoTheta) + Microstructure.Shift(phase, p.r), double.NaN),
                        F = new NumberESD(System.Math.Sqrt(p.r.F2), double.NaN), F2 = new NumberESD(p.r.F2, double.NaN),
                        I = new NumberESD(p.r.Intensity, double.NaN),
                        IObs = e.HasData ? observed[p.k] : double.NaN, ICalcInRange = e.HasData ? inRange[p.k] : double.NaN,
                        ProfileTotal = new ResultsReflectionProfile
                        {
                            Fwhm = new NumberESD(PatternCalculator.Fwhm(e, phase, p.r), double.NaN), Beta = new NumberESD(1 / PatternCalculator.Shape(e, phase, p.r).Height, double.NaN),
                        },
                        Size = phase.Size is { } size ? Number(size[0].GetValue) : new(),
                        Strain = phase.Strain is { } strain ? Number(strain[0].GetValue) : new(),
                        // The factors and shifts the pattern gives the reflection, its height and its apparent size and strains.
                        Zero = e.Zero is { } zero ? Number(zero.GetValue) : new(),
                        Displacement = e.Displacement is not null ? Number(() => e.Shift(p.r.TwoTheta) - (e.Zero?.GetValue() ?? 0)) : new(),
                        Shift = Number(() => Microstructure.Shift(phase, p.r)), ShiftPeak = Number(() => e.Shift(p.r.TwoTheta) + Microstructure.Shift(phase, p.r)),
                        MultPO = Number(() => PreferredOrientation.Factor(phase, cell, p.r.H, p.r.K, p.r.L)), Absorption = Number(() => PatternCalculator.Absorption(e, phase, p.r.TwoTheta)),
                        Polarization = Number(() => PatternCalculator.LorentzPolarization(e, p.r.TwoTheta)),
                        Y = new NumberESD(p.r.Intensity * PatternCalculator.Shape(e, phase, p.r).Height, double.NaN),
                        ApparentSize = phase.Size is null ? new() : Number(() => Microstructure.Apparent(phase, p.r).Size),
                        StrainMax = phase.Strain is null ? new() : Number(() => Microstructure.Apparent(phase, p.r).StrainMax),
                        StrainRMS = phase.Strain is null || !double.IsFinite(Microstructure.Apparent(phase, p.r).StrainRms) ? new() : Number(() => Microstructure.Apparent(phase, p.r).StrainRms),
                        EquivalentRelfections = [.. PreferredOrientation.Orbit(cell, p.r.H, p.r.K, p.r.L).SelectMany(o => new[] { o, (-o.Item1, -o.Item2, -o.Item3) }).Distinct()
                            .Select(o => new[] { o.Item1, o.Item2, o.Item3 })],
                    }).ToList();
                    foreach (var (state, reflection) in phase.Reflections.Where(r => r.Lambda == MainLambda(e, phase)).Zip(result.Reflections))
                        SiteContributions(cell, state, reflection);
                    // Each atom's share of the phase's calculated pattern (its share of |F|² weighed by the reflections' intensities) and of the cell's electrons.
                    double electrons = result.Cell.Atoms.Sum(a => a.Multiplicity * a.Occupation.Value * AtomicWeight.AtomicInfos.First(w => w.Symbol == a.Type.GetNeutralElement()).AtomicNumber);
                    for (int k = 0; k < cell.Atoms.Count; k++)
                    {
                        int atom = k;
                        Func<double> pattern = () => PatternShare(cell, phase, atom);
                        ResultsAtom row = result.Cell.Atoms[k];
                        (row.PatternShare, row.PatternShareEsd, row.PatternShareEsdCorrected) = (pattern(), Esd(pattern), Esd(pattern, Robust));
                        row.ElectronShare = row.Multiplicity * row.Occupation.Value * AtomicWeight.AtomicInfos.First(w => w.Symbol == row.Type.GetNeutralElement()).AtomicNumber / electrons;
                    }
                    if (e.HasData && observed.Sum() > 0)
                    {
                        // R-Bragg over every line of the source: Σ|Iobs - Icalc| / Σ Iobs.
                        result.RBragg = phase.Reflections.Select((r, k) => System.Math.Abs(observed[k] - r.Intensity)).Sum() / observed.Sum();
                        result.ReflectionsInRBragg = phase.Reflections.Count;
                        // R-F the same on |F|, the observed one from the same partition: |Fobs| = |Fcalc|·sqrt(Iobs / Icalc).
                        var f = phase.Reflections.Select((r, k) => r.Intensity > 0
                            ? (Obs: System.Math.Sqrt(r.F2 * System.Math.Max(observed[k], 0) / r.Intensity), Calc: System.Math.Sqrt(r.F2)) : (0, 0)).ToArray();
                        result.RF = f.Sum(p => System.Math.Abs(p.Obs - p.Calc)) / f.Sum(p => p.Obs);
                    }
                }
                // The single peaks: position, area (times the scale) and width, with their esds.
                for (int k = 0; k < phase.Peaks.Count; k++)
                {
                    var (tt, area, _) = phase.Peaks[k];
                    int peak = k;
                    result.Reflections.Add(new ResultsReflection
                    {
                        Count = 1, TwoTheta = Number(tt.GetValue), I = Number(() => area.GetValue() * phase.Scale!.GetValue()),
                        ProfileTotal = new ResultsReflectionProfile { Fwhm = Number(() => PatternCalculator.PeakFwhm(e, phase, peak)) },
                    });
                }
                // Irel, in percent of the phase's strongest reflection.
                double strongest = result.Reflections.Select(r => r.I.Value).DefaultIfEmpty().Max();
                foreach (ResultsReflection r in result.Reflections)
                    r.IRelative = new NumberESD(100 * r.I.Value / strongest, 100 * r.I.ESD / strongest) { ESDCorrected = 100 * r.I.ESDCorrected / strongest };
                masses.Add(phase.Cell is null ? double.NaN : mass);
                experimental.Phases.Add(result);
            }
            // Hill-Howard: the weight fraction of a phase goes as S·(ZM)·V.
            double[] share = e.Phases.Select((p, k) => p.Cell is null ? double.NaN
                : p.Scale!.GetValue() * masses[k] * Volume(p.Cell)).ToArray();
            double total = share.Where(double.IsFinite).Sum();
            for (int k = 0; k < share.Length; k++)
                if (double.IsFinite(share[k]) && total > 0)
                {
                    PhaseModel phase = e.Phases[k];
                    double mk = masses[k];
                    experimental.Phases[k].Percentage = Number(() =>
                    {
                        double mine = phase.Scale!.GetValue() * mk * Volume(phase.Cell!);
                        double all = e.Phases.Select((p, j) => p.Cell is null ? 0 : p.Scale!.GetValue() * masses[j] * Volume(p.Cell)).Where(double.IsFinite).Sum();
                        return 100 * (mine / all);
                    });
                }
            // The density of the mixture: its mass over its volume, each phase's mass going as S·(ZM)·V and its volume as S·V².
            if (total > 0)
                experimental.TheoreticalDensity = Number(() =>
                {
                    var cells = e.Phases.Select((p, k) => (p, M: masses[k])).Where(c => c.p.Cell is not null && double.IsFinite(c.M)).ToArray();
                    return cells.Sum(c => c.p.Scale!.GetValue() * c.M * Volume(c.p.Cell!)) * 1.66053907
                        / cells.Sum(c => c.p.Scale!.GetValue() * Volume(c.p.Cell!) * Volume(c.p.Cell!));
                });
            // The μ/ρ of the mixture: its phases' weighted by their weight fractions (S·(ZM)·V); to 1e-9 cm²/g, so that one
            // phase alone takes no esd from round-off.
            double Attenuation()
            {
                var cells = e.Phases.Select((p, k) => (p, M: masses[k])).Where(c => c.p.Cell is not null && double.IsFinite(c.M)).ToArray();
                return System.Math.Round(cells.Sum(c => c.p.Scale!.GetValue() * c.M * Volume(c.p.Cell!) * MassAttenuation(c.p.Cell!, MainLambda(e, c.p)))
                    / cells.Sum(c => c.p.Scale!.GetValue() * c.M * Volume(c.p.Cell!)), 9);
            }
            if (total > 0 && double.IsFinite(Attenuation()))
                experimental.TheoreticalMassAttenuation = Number(Attenuation);
            main.Experimentals.Add(experimental);
        }
        return main;
    }

    /// <summary>A restraint at the current values: its value with the esds, (value - target) / sigma and its weighted term of the sum of squares.</summary>
    private ResultsRestraint Restraint(RestraintModel restraint)
    {
        NumberESD value = Number(restraint.Expression.GetValue);
        double residual = (value.Value - restraint.Target.GetValue()) / restraint.Sigma.GetValue();
        return new ResultsRestraint
        {
            Label = restraint.Label, Line = restraint.Line, Form = restraint.Form, Value = value.Value, ValueEsd = value.ESD, ValueEsdCorrected = value.ESDCorrected,
            Target = restraint.Target.GetValue(), Sigma = restraint.Sigma.GetValue(), Residual = residual, Contribution = model!.RestraintWeight * residual * residual,
        };
    }

    /// <summary>The correlation of the refined variables, from the covariance of the last refining pass; null before one.</summary>
    private ResultsCorrelation? Correlation()
    {
        if (!refined || covariance.Length != fitted.Count || fitted.Count == 0) return null;
        double[] sd = covariance.Select((row, p) => System.Math.Sqrt(System.Math.Max(row[p], 0))).ToArray();
        double[] robust = fitted.Select((_, p) => hac is null ? double.NaN : System.Math.Sqrt(System.Math.Max(hac.Covariance[p][p], 0))).ToArray();
        bool Alone(int p) => p < alone.Length && alone[p];
        return new ResultsCorrelation
        {
            Parameters = [.. fitted.Select((v, p) => model!.Declared.FirstOrDefault(d => ReferenceEquals(d.Variable, v)) is { Variable: not null } d
                ? new ResultsCorrelationParameter { Label = d.Name, Line = d.Line, Value = v.GetValue(), Esd = sd[p], EsdCorrected = robust[p], InJointCovariance = !Alone(p) }
                : new ResultsCorrelationParameter { Label = v.Identifier, Value = v.GetValue(), Esd = sd[p], EsdCorrected = robust[p], InJointCovariance = !Alone(p) })],
            Rho = [.. covariance.Select((row, p) => row.Select((c, q) => sd[p] > 0 && sd[q] > 0 ? c / (sd[p] * sd[q]) : double.NaN).ToArray())],
            Source = alone.Any(l => l) ? "The covariance of the last least-squares pass, at its final point, the parameters above HighCorrelationLimit left out of it with their own variance."
                : "The covariance of the last least-squares pass, at its final point with every refined parameter free.",
            FullFinalPoint = !alone.Any(l => l),
            HighCorrelationLimit = model!.HighCorrelationLimit,
            UndeterminedVarianceCount = sd.Count(v => !(v > 0)),
        };
    }

    /// <summary>An object of the text with its values and their esds, the values named as the language catalogue names them.</summary>
    private ResultsObjectsGeneral General(string objectClass, Node[] values)
    {
        var forms = Pelrenia.Basic.ClassList.GetClassInfos(objectClass).SelectMany(c => c.Declaration).ToArray();
        var form = forms.FirstOrDefault(d => d.Parameters.Length == values.Length && d.RepeatLastMax == 0) ?? forms.FirstOrDefault(d => d.RepeatLastMax != 0);
        string Name(int k) => form is null ? k.ToString(CultureInfo.InvariantCulture)
            : form.RepeatLastMax == 0 || k < form.Parameters.Length - 1 ? form.Parameters[k].Item2 : form.Parameters[^1].Item2 + k.ToString(CultureInfo.InvariantCulture);
        return new ResultsObjectsGeneral
        {
            Name = objectClass, ObjectClass = objectClass, ParametersOthers = [], Children = [],
            ParametersNumber = [.. values.Select((v, k) => (k, Name(k), Number(v.GetValue)))],
        };
    }

    /// <summary>
    /// What each atom of the cell adds to |F|² of a reflection: C = Re(F_j F*), its share C / |F|² (the shares add to 1) with its esds,
    /// |F_j| and the phase of F_j against F's; the atom of the largest share, and |F| / Σ|F_j| (1 without cancellation).
    /// </summary>
    private void SiteContributions(CellModel cell, ReflectionState r, ResultsReflection reflection)
    {
        if (!(r.F2 > 0)) return;
        (double Re, double Im)[] terms = PatternCalculator.Terms(cell, r.H, r.K, r.L, r.D);
        double fr = terms.Sum(t => t.Re), fi = terms.Sum(t => t.Im), f2 = fr * fr + fi * fi;
        reflection.SiteContributions = [.. terms.Select((t, j) =>
        {
            Func<double> share = () => Share(cell, r, j);
            return new ResultsSiteContribution
            {
                C = t.Re * fr + t.Im * fi, Share = (t.Re * fr + t.Im * fi) / f2, ShareEsd = Esd(share), ShareEsdCorrected = Esd(share, Robust),
                FSite = System.Math.Sqrt(t.Re * t.Re + t.Im * t.Im),
                PhaseDelta = System.Math.IEEERemainder(System.Math.Atan2(t.Im, t.Re) - System.Math.Atan2(fi, fr), 2 * System.Math.PI) * 180 / System.Math.PI,
            };
        })];
        reflection.TopSiteShare = reflection.SiteContributions.Max(c => c.Share);
        reflection.TopSiteIndex = Array.FindIndex(reflection.SiteContributions, c => c.Share == reflection.TopSiteShare);
        reflection.CancellationIndex = System.Math.Sqrt(f2) / reflection.SiteContributions.Sum(c => c.FSite);
    }

    /// <summary>The share of |F|² of a reflection that the atom j of the cell gives, at the current values.</summary>
    private static double Share(CellModel cell, ReflectionState r, int j)
    {
        (double Re, double Im)[] terms = PatternCalculator.Terms(cell, r.H, r.K, r.L, r.D);
        double fr = terms.Sum(t => t.Re), fi = terms.Sum(t => t.Im);
        return (terms[j].Re * fr + terms[j].Im * fi) / (fr * fr + fi * fi);
    }

    /// <summary>The share of a phase's calculated pattern that the atom j of its cell gives: its share of |F|² over the reflections, weighed by their intensities.</summary>
    private static double PatternShare(CellModel cell, PhaseModel phase, int j)
    {
        double mine = 0, all = 0;
        foreach (ReflectionState r in phase.Reflections.Where(r => r.F2 > 0))
        {
            (double Re, double Im)[] terms = PatternCalculator.Terms(cell, r.H, r.K, r.L, r.D);
            double fr = terms.Sum(t => t.Re), fi = terms.Sum(t => t.Im), w = r.Intensity / r.F2;
            (mine, all) = (mine + w * (terms[j].Re * fr + terms[j].Im * fi), all + w * (fr * fr + fi * fi));
        }
        return all > 0 ? mine / all : double.NaN;
    }

    /// <summary>The wavelength of the first source line of a phase (its own, else its experimental's).</summary>
    private static double MainLambda(ExperimentalModel e, PhaseModel phase) =>
        (phase.Radiations.Count > 0 ? phase.Radiations : e.Radiations) is { Count: > 0 } lines ? lines[0].Lambda.GetValue() : double.NaN;

    /// <summary>The area under a curve, Σ y·Δx over the points of each data file.</summary>
    private static double Area(double[][] x, double[][] y) => x.Select((s, k) => s.Skip(1).Select((v, j) => y[k][j + 1] * (v - s[j])).Sum()).Sum();

    /// <summary>The elements' μ/ρ against photon energy, from the table of the program's folder.</summary>
    private static readonly Lazy<AtomServices> attenuations = new(() =>
    {
        var services = new AtomServices();
        services.SetPelreniaFolder(AppContext.BaseDirectory);
        return services;
    });

    /// <summary>The mass attenuation coefficient μ/ρ (cm²/g) of a cell at a wavelength: its atoms' weighted by their mass in the cell; NaN for an element the table lacks.</summary>
    private static double MassAttenuation(CellModel cell, double lambda)
    {
        double mass = 0, attenuation = 0;
        foreach (AtomModel atom in cell.Atoms)
        {
            AtomicWeightInfo element = AtomicWeight.AtomicInfos.First(a => a.Symbol == atom.Element);
            var info = new AtomInfo(element.AtomicNumber, element.Symbol);
            attenuations.Value.SetAbsorption(info, 12398.419840550368 / lambda);
            double m = PatternCalculator.Positions(cell, atom).Count * atom.Occupancy.GetValue() * element.Weigth;
            (mass, attenuation) = (mass + m, attenuation + m * info.Abs);
        }
        return attenuation / mass;
    }

    private static double Volume(CellModel cell)
    {
        PatternCalculator.ReciprocalMetric(cell.GetLattice(), out double volume);
        return volume;
    }

    /// <summary>Z, the formula units in the cell: the greatest common divisor of the atoms of each element (of its site multiplicities where the count is not whole).</summary>
    private static int FormulaUnits(CellModel cell)
    {
        int z = 0;
        foreach (IGrouping<string, AtomModel> element in cell.Atoms.GroupBy(a => a.Element))
        {
            int[] multiplicities = element.Select(a => PatternCalculator.Positions(cell, a).Count).ToArray();
            double count = element.Select((a, k) => multiplicities[k] * a.Occupancy.GetValue()).Sum();
            foreach (int n in System.Math.Abs(count - System.Math.Round(count)) < 1e-3 ? [(int)System.Math.Round(count)] : multiplicities)
                z = (int)System.Numerics.BigInteger.GreatestCommonDivisor(z, n);
        }
        return System.Math.Max(z, 1);
    }

    private ResultsCell Cell(CellModel cell, out double mass)
    {
        mass = 0;
        var result = new ResultsCell
        {
            A = Number(() => cell.GetLattice()[0]), B = Number(() => cell.GetLattice()[1]), C = Number(() => cell.GetLattice()[2]),
            Alpha = Number(() => cell.GetLattice()[3]), Beta = Number(() => cell.GetLattice()[4]), Gamma = Number(() => cell.GetLattice()[5]),
            Volume = Number(() => Volume(cell)),
            Lattice = cell.Lattice.ToString(), SGHM = cell.SpaceGroup.HermannMauguin, SGHall = cell.SpaceGroup.Hall, SGNum = cell.SpaceGroup.ITCNumber,
            SymmetryOperations = cell.Operations.Operations.Select(o => o.ToXyzString()).ToList(),
        };
        foreach (AtomModel atom in cell.Atoms)
        {
            List<double[]> positions = PatternCalculator.Positions(cell, atom);
            int multiplicity = positions.Count;
            double weight = AtomicWeight.AtomicInfos.First(a => a.Symbol == atom.Element).Weigth;
            mass += multiplicity * atom.Occupancy.GetValue() * weight;
            WyckoffInfo? wyckoff = new WyckoffServices().GetWyckoffInfo(cell.SpaceGroup.WyckoffInfos, positions[0][0], positions[0][1], positions[0][2]);
            result.Atoms.Add(new ResultsAtom
            {
                Label = atom.Label, Type = atom.Type, Multiplicity = multiplicity,
                Wyckoff = wyckoff?.Letter ?? '\0', Symmetry = wyckoff?.Symmetry, AllPositions = [.. positions],
                PositionRotations = [.. PatternCalculator.Sites(cell, atom).Select(p => Enumerable.Range(0, 9).Select(i => (double)p.Operation.R(i / 3, i % 3)).ToArray())],
                X = Number(() => atom.Position()[0]), Y = Number(() => atom.Position()[1]), Z = Number(() => atom.Position()[2]),
                Occupation = Number(atom.Occupancy.GetValue), Uiso = atom.Uiso is null ? new NumberESD(0, double.NaN) : Number(atom.Uiso.GetValue),
                Uanis = atom.Uanis?.Select(n => n.GetValue()).ToArray(),
            });
        }
        // The bonds and angles about each atom: neighbours within 1.2 times the sum of the covalent radii.
        BondGeometryMethods.Compute(BondValenceTable.ForUser(),
            [.. cell.Atoms.Select((a, k) => new BondSite(a.Label, a.Type, (short)AtomicWeight.AtomicInfos.First(w => w.Symbol == a.Element).AtomicNumber, result.Atoms[k].AllPositions, a.Labeled))],
            Pelrenia.Math.CrystallographyMethods.BuildMetric(cell.GetLattice()), result.BondDistances, result.BondAngles, 1.2);
        // The elements of a Site share its one position (its line): no angle between two of them at the same image.
        result.BondAngles.RemoveAll(a => cell.Atoms[a.Neighbor1SiteIndex].PositionLine == cell.Atoms[a.Neighbor2SiteIndex].PositionLine
            && a.Neighbor1PositionIndex == a.Neighbor2PositionIndex && a.Neighbor1Shift.SequenceEqual(a.Neighbor2Shift));
        // Each neighbour's symmetry code n_pqr (operation n of SymmetryOperations, 1 based, on its declared coordinates, then
        // the lattice translation, 5 for none) and the bond's vector from the central atom as the refined variables move it.
        Func<double[]> Bond(int central, int site, int position, int[] shift, out string code)
        {
            code = BondGeometryMethods.SymmetryCode(cell.Operations.Operations, cell.Atoms[central].Position(), result.Atoms[central].AllPositions[0],
                cell.Atoms[site].Position(), result.Atoms[site].AllPositions[position], position, shift, out var op, out int[] t);
            return op is null ? () => [double.NaN, double.NaN, double.NaN] : () => BondVector(cell.Atoms[central], cell.Atoms[site], op, t);
        }
        // The esds, carried from the covariance of the refined variables (cell and coordinates) through the distance and the
        // angle, each to 1e-9 (Å, °) so that one that symmetry fixes takes none from round-off. Their source: a refining pass's covariance, else the
        // diagonal of the esds the text writes, none when no refined variable moves the bond.
        string Source(double esd) => !(esd > 0) ? "nothing refined" : refined ? "full covariance of the last joint pass" : "diagonal only (the text's esds)";
        foreach (ResultsBondDistance bond in result.BondDistances)
        {
            Func<double[]> v = Bond(bond.CentralSiteIndex, bond.NeighborSiteIndex, bond.NeighborPositionIndex, bond.LatticeShift, out string code);
            bond.Symmetry = code;
            Func<double> distance = () => System.Math.Round(Length(cell, v()), 9);
            (bond.DistanceEsd, bond.DistanceEsdCorrected) = (Esd(distance), Esd(distance, Robust));
            bond.EsdSource = Source(bond.DistanceEsd);
        }
        foreach (ResultsBondAngle angle in result.BondAngles)
        {
            Func<double[]> v1 = Bond(angle.CentralSiteIndex, angle.Neighbor1SiteIndex, angle.Neighbor1PositionIndex, angle.Neighbor1Shift, out string code1);
            Func<double[]> v2 = Bond(angle.CentralSiteIndex, angle.Neighbor2SiteIndex, angle.Neighbor2PositionIndex, angle.Neighbor2Shift, out string code2);
            (angle.Symmetry1, angle.Symmetry2) = (code1, code2);
            Func<double> at = () => System.Math.Round(Angle(cell, v1(), v2()), 9);
            (angle.AngleEsd, angle.AngleEsdCorrected) = (Esd(at), Esd(at, Robust));
            angle.EsdSource = Source(angle.AngleEsd);
        }
        // The bond valence sums and coordination polyhedra of the sites, the oxidation state of a type without a charge from its Nox line.
        var sites = Pelrenia.Objects.Crystallography.CoordinationPolyhedraAnalyzer.Default.Analyze(result, BondValenceTable.ForUser(), [.. cell.Atoms.Select(a => a.Nox)]);
        result.ThermalInput = ThermalInput(result, sites, [.. cell.Atoms.Select(a => double.IsFinite(BondValenceTable.Oxidation(a.Type)) ? BondValenceTable.Oxidation(a.Type) : a.Nox)]);
        if (result.ThermalInput.Bonds.Count > 0)
        {
            Node? kelvin = model!.Experimentals.FirstOrDefault(e => e.Phases.Any(p => ReferenceEquals(p.Cell, cell)))?.Temperature;
            result.Thermal = new ThermalBondAnalyzer().Analyze(result.ThermalInput,
                new ThermalAnalysisOptions(kelvin?.GetValue() ?? double.NaN, kelvin is null ? "not given" : "the Temperature line of the inscription"));
        }
        // The elements of a Site share its position and so its bonds: the sums and the thermal input above took each element's, the
        // tables keep one row per site position (the Site's label and the neighbour's symmetry code tell them apart).
        int Position(int k) => cell.Atoms[k].PositionLine;
        result.BondDistances = [.. result.BondDistances.DistinctBy(b => (Position(b.CentralSiteIndex), Position(b.NeighborSiteIndex), b.Symmetry))];
        result.BondAngles = [.. result.BondAngles.DistinctBy(a => (Position(a.CentralSiteIndex), Position(a.Neighbor1SiteIndex), a.Symmetry1, Position(a.Neighbor2SiteIndex), a.Symmetry2))];
        if (cell.RigidBodies.Count > 0)
            result.RigidBodies = [.. cell.RigidBodies.Select(b => new ResultsRigidBody
            {
                Name = b.Name, Origin = b.Origin,
                Members = [new ResultsRigidBodyMember { Label = b.Origin, Symmetry = string.Empty, IsOrigin = true },
                    .. b.Placements.Select((p, k) => new ResultsRigidBodyMember { Label = p.Label, Symmetry = RigidBodies.Code(b, k) })],
                Rotation = [.. b.Rotation.Select(n => Number(n.GetValue))], Shift = [.. b.Shift.Select(n => Number(n.GetValue))],
                Distortion = b.Distortion?.Select(n => Number(n.GetValue)).ToArray(),
                ReferenceCell = b.ReferenceCell?.Select(n => n.GetValue()).ToArray(), ReferenceCellSource = b.ReferenceCell is null ? null : "reference cell",
            })];
        double cellMass = mass;
        // 1 g/mol per Å³ is 1.66054 g/cm³.
        result.Density = Number(() => cellMass * 1.66053907 / Volume(cell));
        return result;
    }

    /// <summary>The vector from the central atom to the image of another by a symmetry operation and a lattice translation, at the current values.</summary>
    internal static double[] BondVector(AtomModel central, AtomModel site, Pelrenia.Crystallography.SymmetryOperation op, int[] t)
    {
        double[] y = site.Position(), p = central.Position();
        var (u, v, w) = op.ApplyToPointRaw(y[0], y[1], y[2]);
        return [u + t[0] - p[0], v + t[1] - p[1], w + t[2] - p[2]];
    }

    /// <summary>The length (Å) of a vector of fractions of the cell's current axes.</summary>
    internal static double Length(CellModel cell, double[] u) => System.Math.Sqrt(Pelrenia.Math.CrystallographyMethods.MetricDot(
        Pelrenia.Math.CrystallographyMethods.MetricArray(cell.GetLattice()), u[0], u[1], u[2], u[0], u[1], u[2]));

    /// <summary>The angle (°) between two bonds as 2 atan2(|p̂ - q̂|, |p̂ + q̂|), which keeps to round-off at 180°, where the arc cosine does not.</summary>
    internal static double Angle(CellModel cell, double[] p, double[] q)
    {
        double lp = Length(cell, p), lq = Length(cell, q);
        double[] d = [.. p.Select((c, k) => c / lp - q[k] / lq)], s = [.. p.Select((c, k) => c / lp + q[k] / lq)];
        return 2 * System.Math.Atan2(Length(cell, d), Length(cell, s)) * 180 / System.Math.PI;
    }

    /// <summary>
    /// What the thermal analysis of a cell works from: each position (an atom, or the elements of a Site together) with its U in
    /// Cartesian axes, its mean mass and oxidation state, and one bond from it to each neighbour of the other sign, with the Cartesian
    /// vector, the esd and R0, b (for mixed positions b the occupancy-weighted mean of the pairs' own and the R0 that gives the
    /// occupancy-weighted valence at the bond's distance d: d + b ln Σ w exp((R0ᵢ - d) / bᵢ), which is b ln Σ w exp(R0ᵢ / b) where
    /// the pairs share b; a pair without parameters is left out, and a bond with none has R0 NaN).
    /// </summary>
    private static ThermalInput ThermalInput(ResultsCell result, List<(ResultsSiteValence Site, int[] Rows)> positions, double[] nox)
    {
        DisplacementTensors tensors = new DisplacementTensorService().Compute(result);
        iMatrix metric = Pelrenia.Math.CrystallographyMethods.BuildMetric([result.A.Value, result.B.Value, result.C.Value, result.Alpha.Value, result.Beta.Value, result.Gamma.Value]);
        double Occupancy(int k) => double.IsFinite(result.Atoms[k].Occupation.Value) ? result.Atoms[k].Occupation.Value : 1;
        string Element(int k) => result.Atoms[k].Type.GetNeutralElement();
        int[] positionOf = new int[result.Atoms.Count];
        for (int p = 0; p < positions.Count; p++)
            foreach (int k in positions[p].Rows) positionOf[k] = p;
        var input = new ThermalInput();
        foreach ((ResultsSiteValence site, int[] rows) in positions)
            input.Sites.Add(new ThermalInputSite
            {
                Labels = site.Labels, IsMixedSite = site.IsMixedSite, Ion = site.Ion, Nox = site.Nox != 0 ? site.Nox : double.NaN,
                Mass = rows.Sum(k => Occupancy(k) * AtomicWeight.AtomicInfos.First(w => w.Symbol == Element(k)).Weigth) / rows.Sum(Occupancy),
                U = tensors.Atoms[rows[0]].HasU ? tensors.Atoms[rows[0]].Positions[0].Total.Cartesian6 : null,
                IsAnisotropic = result.Atoms[rows[0]].Uanis is { Length: 6 },
            });
        foreach (var vertex in result.BondDistances.GroupBy(b => (positionOf[b.CentralSiteIndex], positionOf[b.NeighborSiteIndex], b.NeighborPositionIndex, string.Join(" ", b.LatticeShift))))
        {
            (int central, int neighbor) = (vertex.Key.Item1, vertex.Key.Item2);
            if (!(input.Sites[central].Nox * input.Sites[neighbor].Nox < 0)) continue;
            ResultsBondDistance bond = vertex.First();
            double total = positions[central].Rows.Sum(Occupancy), sum = 0, weight = 0, mean = 0;
            foreach (ResultsBondDistance b in vertex)
            {
                (double r0, double bb, _) = BondValenceTable.ForUser().Parameters(Element(b.CentralSiteIndex), (int)System.Math.Round(nox[b.CentralSiteIndex]),
                    Element(b.NeighborSiteIndex), (int)System.Math.Round(nox[b.NeighborSiteIndex]));
                if (double.IsNaN(r0)) continue;
                double w = Occupancy(b.CentralSiteIndex) / total * Occupancy(b.NeighborSiteIndex);
                (sum, weight, mean) = (sum + w * System.Math.Exp((r0 - bond.Distance) / bb), weight + w, mean + w * bb);
            }
            double bMean = weight > 0 ? mean / weight : 0.37;
            double[] from = result.Atoms[bond.CentralSiteIndex].AllPositions[0], to = result.Atoms[bond.NeighborSiteIndex].AllPositions[bond.NeighborPositionIndex];
            input.Bonds.Add(new ThermalInputBond
            {
                Central = central, Neighbor = neighbor, DistanceEsd = bond.DistanceEsd, Symmetry = bond.Symmetry, R0 = weight > 0 ? bond.Distance + bMean * System.Math.Log(sum) : double.NaN, B = bMean,
                Vector = Pelrenia.Math.CrystallographyMethods.PointFromLatticeToCartesian([.. Enumerable.Range(0, 3).Select(k => to[k] + bond.LatticeShift[k] - from[k])], metric, 1),
            });
        }
        return input;
    }

    private double RProfile()
    {
        double num = 0, den = 0;
        for (int i = 0; i < model!.Experimentals.Count; i++)
        {
            ExperimentalModel e = model.Experimentals[i];
            if (!e.HasData) continue;
            for (int s = 0; s < e.X.Length; s++)
                for (int k = 0; k < e.X[s].Length; k++) { num += System.Math.Abs(e.Y[s][k] - yc[i][s][k]); den += System.Math.Abs(e.Y[s][k]); }
        }
        return den > 0 ? num / den : double.NaN;
    }

    /// <summary>r² = 1 - Σ w (y - yc)² / Σ w (y - ȳ)², ȳ the weighted mean of the observed counts.</summary>
    private double RSquared()
    {
        double sw = 0, swy = 0, swyy = 0, residual = 0;
        for (int i = 0; i < model!.Experimentals.Count; i++)
        {
            ExperimentalModel e = model.Experimentals[i];
            if (!e.HasData) continue;
            for (int s = 0; s < e.X.Length; s++)
                for (int k = 0; k < e.X[s].Length; k++)
                {
                    double w = 1 / (e.Sigma[s][k] * e.Sigma[s][k]), y = e.Y[s][k];
                    (sw, swy, swyy) = (sw + w, swy + w * y, swyy + w * y * y);
                    residual += w * (y - yc[i][s][k]) * (y - yc[i][s][k]);
                }
        }
        double total = swyy - swy * swy / sw;
        return total > 0 ? 1 - residual / total : double.NaN;
    }

    /// <summary>Rexp = sqrt((N - P) / Σ w y²).</summary>
    private double Merit(Func<double, double, double, double> term, int freedom)
    {
        double sum = 0;
        for (int i = 0; i < model!.Experimentals.Count; i++)
        {
            ExperimentalModel e = model.Experimentals[i];
            if (!e.HasData) continue;
            for (int s = 0; s < e.X.Length; s++)
                for (int k = 0; k < e.X[s].Length; k++) sum += term(e.Y[s][k], yc[i][s][k], 1 / (e.Sigma[s][k] * e.Sigma[s][k]));
        }
        return sum > 0 && freedom > 0 ? System.Math.Sqrt(freedom / sum) : double.NaN;
    }
}
