/*
 * Corrects bond lengths for thermal motion and derives bond valence sums, instability indices and
 * apparent Debye temperatures. Analyze makes two passes over the bonds with Groups between them.
 * The first pass runs the Hirshfeld test and records a riding correction as each bond's shift.
 * Groups replaces the shift of every bond in a rigid cation group with its libration correction.
 * The last pass writes the corrected and differential distances. The per-bond arrays shift, model
 * and passed are shared with Groups. Site sums and the indices are computed from the final
 * distances.
 */
namespace Pelrenia.Results;

/// <summary>Makes the thermal analysis of a cell at a temperature.</summary>
public interface IThermalBondAnalyzer
{
    ResultsThermalAnalysis Analyze(ThermalInput input, ThermalAnalysisOptions options);
}

/// <summary>
/// The thermal analysis of a cell. Every bond gets the Hirshfeld rigid-bond test (both atoms
/// anisotropic; tolerance the larger of 0.001 Å² and three esd of the difference) and the riding
/// correction (the lighter atom rides: Δd = (P_rider - P_base) / 2d, P the mean-square displacement
/// perpendicular to the bond). A cation whose Pauling strength nox/CN reaches 1 v.u. heads a rigid
/// group of its anions: a TLS fit about the cation when all are anisotropic and pass the Hirshfeld
/// test, an isotropic libration fit (Ueq = t + 2/3 l r²) otherwise; its bonds are corrected for the
/// libration, Δd = d/2 (tr L - nᵀLn). The differential correction keeps the part beyond 295 K
/// (U ∝ T). Sites get bond valence sums from the corrected distances and an apparent Debye
/// temperature from Ueq, the mass and the temperature.
/// </summary>
public sealed class ThermalBondAnalyzer : IThermalBondAnalyzer
{
    /// <summary>
    /// ReferenceK is the temperature whose share the differential correction removes; Degree turns
    /// radians into degrees for reporting.
    /// </summary>
    private const double ReferenceK = 295, HirshfeldFloor = 0.001, Degree = 180 / System.Math.PI;
    // 3ħ²/(u k_B) in Å² K.
    private const double DebyeConstant = 145.5273;

    public ResultsThermalAnalysis Analyze(ThermalInput input, ThermalAnalysisOptions options)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Only a finite positive temperature is kept; null switches off the differential
        // distances, the differential sums and the Debye temperatures.
        double? kelvin = options is { TemperatureK: > 0 } && double.IsFinite(options.TemperatureK) ? options.TemperatureK : null;
        ResultsThermalAnalysis result = new()
        {
            TemperatureK = kelvin,
            TemperatureSource = options?.TemperatureSource,
            HasDecomposition = input.Sites.Any(s => s.HasStaticPart)
        };
        List<ThermalInputSite> sites = input.Sites;
        int count = input.Bonds.Count;
        // Per bond: the shift added to the distance, the riding correction, the model used, and
        // the Hirshfeld outcome, which stays null when the test was not made.
        double[] shift = new double[count], riding = new double[count];
        ThermalBondModel[] model = new ThermalBondModel[count];
        bool?[] passed = new bool?[count];

        for (int b = 0; b < count; b++)
        {
            ThermalInputBond bond = input.Bonds[b];
            // Bond ends are indices into Sites. Only products of pairs of the unit vector's
            // components are used later, so the direction of Vector does not matter.
            ThermalInputSite central = sites[bond.Central], neighbor = sites[bond.Neighbor];
            (double[] n, double d) = Unit(bond.Vector);
            ResultsThermalBond row = new()
            {
                CentralLabel = Label(central), NeighborLabel = Label(neighbor), Symmetry = bond.Symmetry,
                Distance = new ThermalQuantity(d, bond.DistanceEsd),
                StaticHint = central.HasStaticPart || neighbor.HasStaticPart ? "Part of U is static; the correction takes all of U as thermal." : null
            };
            if (central.IsAnisotropic && neighbor.IsAnisotropic && central.U is not null && neighbor.U is not null)
            {
                // Along gives nᵀUn, the mean-square displacement along the bond, from the six
                // components U11 U22 U33 U12 U13 U23.
                double delta = Along(central.U, n) - Along(neighbor.U, n);
                // The component esd are combined as independent. A missing esd on either atom
                // makes the esd NaN, and the tolerance then falls back to the floor. With an esd
                // of 0.0004 Å² the tolerance is max(0.001, 0.0012) = 0.0012 Å².
                double esd = System.Math.Sqrt(AlongVariance(central.UEsd, n) + AlongVariance(neighbor.UEsd, n));
                row.HirshfeldDelta = new ThermalQuantity(delta, esd);
                row.HirshfeldTolerance = double.IsFinite(esd) ? System.Math.Max(HirshfeldFloor, 3 * esd) : HirshfeldFloor;
                row.HirshfeldPassed = passed[b] = System.Math.Abs(delta) <= row.HirshfeldTolerance;
            }
            if (central.U is not null && neighbor.U is not null)
            {
                // The lighter atom rides; without masses the neighbour (the anion) does.
                bool neighborRides = !(central.Mass < neighbor.Mass);
                (ThermalInputSite rider, ThermalInputSite baseSite) = neighborRides ? (neighbor, central) : (central, neighbor);
                // Equal masses also let the neighbour ride. With P_rider 0.030 Å², P_base 0.020 Å²
                // and d = 2.0 Å, the bond lengthens by 0.010 / 4 = 0.0025 Å.
                riding[b] = (Perpendicular(rider.U, n) - Perpendicular(baseSite.U, n)) / (2 * d);
                row.RiderLabel = Label(rider);
                row.RidingCorrected = new ThermalQuantity(d + riding[b], bond.DistanceEsd);
                model[b] = ThermalBondModel.Riding;
                // The riding correction is the default shift, and Groups overwrites it for bonds
                // in a rigid group. A bond with a missing U keeps shift 0 and the default model.
                shift[b] = riding[b];
            }
            result.Bonds.Add(row);
        }

        // This call must come after the first pass, which fills passed, and before the distances
        // are written.
        Groups(input, result, shift, model, passed);

        for (int b = 0; b < count; b++)
        {
            ResultsThermalBond row = result.Bonds[b];
            // d is the length of the bond vector, and the distance esd is carried unchanged into
            // every corrected distance.
            double d = row.Distance.Value, esd = input.Bonds[b].DistanceEsd;
            row.Model = model[b];
            row.Corrected = new ThermalQuantity(d + shift[b], esd);
            // The differential value keeps shift · (1 − 295/T): zero at 295 K, half the shift at
            // 590 K, and −1.95 times the shift at 100 K.
            row.CorrectedDifferential = new ThermalQuantity(kelvin is { } t ? d + shift[b] * (1 - ReferenceK / t) : double.NaN, esd);
        }

        List<(double Corrected, double Differential, double Nox)> sums = [];
        for (int s = 0; s < sites.Count; s++)
        {
            ThermalInputSite site = sites[s];
            // A site's sum counts only the bonds listed with that site as centre.
            List<int> own = [.. Enumerable.Range(0, count).Where(b => input.Bonds[b].Central == s)];
            double corrected = double.NaN, differential = double.NaN;
            // Every bond of the site needs a finite R0; otherwise the sums stay NaN and the site
            // is left out of the instability index.
            if (own.Count > 0 && own.All(b => double.IsFinite(input.Bonds[b].R0)))
            {
                corrected = own.Sum(b => Valence(input.Bonds[b], result.Bonds[b].Corrected.Value));
                differential = kelvin is null ? double.NaN : own.Sum(b => Valence(input.Bonds[b], result.Bonds[b].CorrectedDifferential.Value));
                sums.Add((corrected, differential, site.Nox));
            }
            result.Sites.Add(new ResultsThermalSite
            {
                Labels = site.Labels, IsMixedSite = site.IsMixedSite,
                BondValenceSumCorrected = new ThermalQuantity(corrected, double.NaN),
                BondValenceSumDifferential = new ThermalQuantity(differential, double.NaN),
                ApparentDebyeTemperature = new ThermalQuantity(kelvin is { } t && site.U is not null ? Debye(Trace(site.U) / 3, site.Mass, t) : double.NaN, double.NaN)
            });
        }
        // Only sites with a finite, nonzero Nox enter the index, and each deviation is the sum
        // minus |Nox|.
        List<(double Corrected, double Differential, double Nox)> withNox = [.. sums.Where(v => double.IsFinite(v.Nox) && v.Nox != 0)];
        result.GiiCorrected = new ThermalQuantity(Gii(withNox.Select(v => v.Corrected - System.Math.Abs(v.Nox))), double.NaN);
        result.GiiDifferential = new ThermalQuantity(kelvin is null ? double.NaN : Gii(withNox.Select(v => v.Differential - System.Math.Abs(v.Nox))), double.NaN);
        if (kelvin is null)
            result.Notes.Add("Without the measurement temperature the differential distances, the differential bond valence sums and the apparent Debye temperatures are not made.");
        return result;
    }

    private static void Groups(ThermalInput input, ResultsThermalAnalysis result, double[] shift, ThermalBondModel[] model, bool?[] passed)
    {
        List<(ResultsRigidGroup Group, List<int> Members)> groups = [];
        for (int c = 0; c < input.Sites.Count; c++)
        {
            ThermalInputSite center = input.Sites[c];
            List<int> bonds = [.. Enumerable.Range(0, input.Bonds.Count).Where(b => input.Bonds[b].Central == c)];
            // The Pauling strength is Nox over the number of own bonds. Nox 4 with 4 bonds gives 1
            // and qualifies; Nox 2 with 6 bonds gives 0.33 and does not. The negated test with a
            // 1e-9 margin also rejects the NaN that comes from having no bonds.
            double strength = bonds.Count > 0 ? center.Nox / bonds.Count : double.NaN;
            if (!(strength >= 1 - 1e-9) || center.U is null || bonds.Any(b => input.Sites[input.Bonds[b].Neighbor].U is null))
                continue;
            // TLS needs the centre and every anion anisotropic and no failed Hirshfeld test; any
            // failure drops the group to isotropic libration.
            bool tls = center.IsAnisotropic && bonds.All(b => input.Sites[input.Bonds[b].Neighbor].IsAnisotropic) && bonds.All(b => passed[b] != false);
            ResultsRigidGroup group = new()
            {
                CentralLabel = Label(center), PaulingStrength = strength,
                Model = tls ? ThermalBondModel.Within_An_Polyhedron : ThermalBondModel.IsotropicLibration,
                MemberLabels = [.. bonds.Select(b => Label(input.Sites[input.Bonds[b].Neighbor]) + (string.IsNullOrEmpty(input.Bonds[b].Symmetry) ? "" : "_" + input.Bonds[b].Symmetry))],
                WeakTestViolations = [.. bonds.Where(b => Trace(input.Sites[input.Bonds[b].Neighbor].U) < Trace(center.U)).Select(b => Label(input.Sites[input.Bonds[b].Neighbor])).Distinct()],
                Note = bonds.Any(b => passed[b] == false) ? "The Hirshfeld test fails: isotropic libration." : null
            };
            // Positions are relative to the centre: the centre sits at the origin and each anion
            // at its bond vector, with the U list in the same order.
            double[][] r = [[0, 0, 0], .. bonds.Select(b => input.Bonds[b].Vector)];
            double[][] u = [center.U, .. bonds.Select(b => input.Sites[input.Bonds[b].Neighbor].U)];
            double[,] libration = tls ? FitTls(group, r, u) : FitIsotropic(group, r, u);
            foreach (int b in bonds)
            {
                (double[] n, double d) = Unit(input.Bonds[b].Vector);
                // Δd = d/2 (tr L − nᵀLn) replaces the riding shift. For an isotropic L = l·1 this
                // equals d·l, so l = 0.002 rad² and d = 2 Å give 0.004 Å.
                shift[b] = d / 2 * (libration[0, 0] + libration[1, 1] + libration[2, 2] - Along(Six(libration), n));
                model[b] = group.Model;
            }
            // Members are kept as site indices so that anions reached by several groups can be
            // found afterwards.
            groups.Add((group, [.. bonds.Select(b => input.Bonds[b].Neighbor)]));
        }
        foreach ((ResultsRigidGroup group, List<int> members) in groups)
        {
            // An anion counts as shared when more than one group lists it; each group reports only
            // the shared anions among its own members.
            group.SharedAnions = [.. members.Distinct().Where(m => groups.Count(g => g.Members.Contains(m)) > 1).Select(m => Label(input.Sites[m]))];
            result.Groups.Add(group);
        }
    }

    /// <summary>Ueq = t + 2/3 l r², least squares over the centre and its anions; gives L = l·1 in rad².</summary>
    private static double[,] FitIsotropic(ResultsRigidGroup group, double[][] r, double[][] u)
    {
        // One row per atom, [1, 2/3 r²] against Ueq; the centre row, with r = 0, fixes t alone.
        double[][] design = [.. r.Select(v => new[] { 1.0, 2.0 / 3.0 * Dot(v, v) })];
        double[] y = [.. u.Select(x => Trace(x) / 3)];
        (double[] p, double[] esd, List<int> singular, double wr) = LeastSquares(design, y);
        group.LibrationT = new ThermalQuantity(p[0], esd[0]);
        // l is reported in deg², while the returned matrix keeps rad² for the distance correction.
        group.LibrationL = new ThermalQuantity(p[1] * Degree * Degree, esd[1] * Degree * Degree);
        group.DataCount = y.Length;
        group.TlsParameterCount = 2 - singular.Count;
        // Undetermined index 0 is t, and index 1 is l.
        group.Indeterminate = [.. singular.Select(i => i == 0 ? "t" : "l")];
        group.FitWR = wr;
        return new[,] { { p[1], 0, 0 }, { 0, p[1], 0 }, { 0, 0, p[1] } };
    }

    /// <summary>
    /// Parameter names follow the order of the twenty columns; S33 is absent because it follows
    /// from the trace.
    /// </summary>
    private static readonly string[] TlsNames = ["T11", "T22", "T33", "T12", "T13", "T23", "L11", "L22", "L33", "L12", "L13", "L23",
        "S11", "S12", "S13", "S21", "S22", "S23", "S31", "S32"];

    /// <summary>U = T + A L Aᵀ + A S + Sᵀ Aᵀ about the cation (A from the position, tr S = 0); L in rad², S in Å rad.</summary>
    private static double[,] FitTls(ResultsRigidGroup group, double[][] r, double[][] u)
    {
        List<double[]> design = [];
        List<double> y = [];
        // Six rows per atom, one per component U11 U22 U33 U12 U13 U23, so a centre with four
        // anions gives 30 rows for 20 parameters.
        for (int atom = 0; atom < r.Length; atom++)
            for (int k = 0; k < 6; k++)
            {
                // The model is linear in its parameters, so column p is the model evaluated with
                // parameter p at 1 and all others at 0.
                design.Add([.. Enumerable.Range(0, 20).Select(p => Tls(Basis(p), r[atom])[k])]);
                y.Add(u[atom][k]);
            }
        (double[] x, double[] esd, List<int> singular, double wr) = LeastSquares([.. design], [.. y]);
        group.T = [.. Enumerable.Range(0, 6).Select(i => new ThermalQuantity(x[i], esd[i]))];
        group.L = [.. Enumerable.Range(6, 6).Select(i => new ThermalQuantity(x[i] * Degree * Degree, esd[i] * Degree * Degree))];
        // S33 follows from tr S = 0 and has no esd of its own, hence the NaN below.
        double[] s = [x[12], x[13], x[14], x[15], x[16], x[17], x[18], x[19], -x[12] - x[16]];
        group.S = [.. s.Select((v, i) => new ThermalQuantity(v * Degree, i < 8 ? esd[12 + i] * Degree : double.NaN))];
        group.DataCount = y.Count;
        group.TlsParameterCount = 20 - singular.Count;
        group.Indeterminate = [.. singular.Select(i => TlsNames[i])];
        group.FitWR = wr;
        // L is returned in rad² as a symmetric matrix for the libration correction.
        return new[,] { { x[6], x[9], x[10] }, { x[9], x[7], x[11] }, { x[10], x[11], x[8] } };
    }

    /// <summary>
    /// Unit vector that selects parameter p among the twenty.
    /// </summary>
    private static double[] Basis(int p)
    {
        double[] v = new double[20];
        v[p] = 1;
        return v;
    }

    private static double[] Tls(double[] p, double[] r)
    {
        double[,] t = Sym(p[0], p[1], p[2], p[3], p[4], p[5]), l = Sym(p[6], p[7], p[8], p[9], p[10], p[11]);
        double[,] s = { { p[12], p[13], p[14] }, { p[15], p[16], p[17] }, { p[18], p[19], -p[12] - p[16] } };
        // a·ω equals ω × r, the displacement of the atom under a small rotation ω about the
        // centre.
        double[,] a = { { 0, r[2], -r[1] }, { -r[2], 0, r[0] }, { r[1], -r[0], 0 } };
        double[,] result = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                double v = t[i, j];
                for (int k = 0; k < 3; k++)
                {
                    // Adds (A S)ij and (Sᵀ Aᵀ)ij here, then (A L Aᵀ)ij in the inner loop.
                    v += a[i, k] * s[k, j] + s[k, i] * a[j, k];
                    for (int m = 0; m < 3; m++) v += a[i, k] * l[k, m] * a[j, m];
                }
                result[i, j] = v;
            }
        return Six(result);
    }

    /// <summary>Normal equations with pivots below 1e-10 of the largest taken as undetermined (their parameters stay 0).</summary>
    private static (double[] X, double[] Esd, List<int> Singular, double WR) LeastSquares(double[][] design, double[] y)
    {
        int n = design[0].Length;
        double[,] a = new double[n, n];
        double[] rhs = new double[n];
        // Builds the normal equations DᵀD x = Dᵀy; the centre's rows guarantee at least one row.
        for (int row = 0; row < design.Length; row++)
            for (int i = 0; i < n; i++)
            {
                rhs[i] += design[row][i] * y[row];
                for (int j = 0; j < n; j++) a[i, j] += design[row][i] * design[row][j];
            }
        double scale = Enumerable.Range(0, n).Max(i => a[i, i]);
        double[,] inverse = new double[n, n];
        for (int i = 0; i < n; i++) inverse[i, i] = 1;
        List<int> singular = [];
        bool[] used = new bool[n];
        // Gauss-Jordan elimination on the diagonal without row exchanges, carrying an identity
        // along to form the inverse; a rejected column is skipped and its parameter stays 0.
        for (int col = 0; col < n; col++)
        {
            if (!(a[col, col] > 1e-10 * scale))
            {
                singular.Add(col);
                continue;
            }
            used[col] = true;
            double pivot = a[col, col];
            for (int j = 0; j < n; j++) { a[col, j] /= pivot; inverse[col, j] /= pivot; }
            for (int i = 0; i < n; i++)
            {
                if (i == col || a[i, col] == 0) continue;
                double f = a[i, col];
                for (int j = 0; j < n; j++) { a[i, j] -= f * a[col, j]; inverse[i, j] -= f * inverse[col, j]; }
            }
        }
        double[] x = new double[n];
        // Only determined parameters enter the solution, and only through determined right-hand
        // sides.
        for (int i = 0; i < n; i++)
            if (used[i])
                for (int j = 0; j < n; j++)
                    if (used[j]) x[i] += inverse[i, j] * rhs[j];
        double residual = 0, total = 0;
        for (int row = 0; row < design.Length; row++)
        {
            double fit = 0;
            for (int i = 0; i < n; i++) fit += design[row][i] * x[i];
            residual += (y[row] - fit) * (y[row] - fit);
            total += y[row] * y[row];
        }
        // Degrees of freedom are rows minus determined parameters, 30 − 20 = 10 for a four-anion
        // TLS fit; with none left, the variance and every esd are NaN.
        int freedom = design.Length - (n - singular.Count);
        double variance = freedom > 0 ? residual / freedom : double.NaN;
        double[] esd = [.. Enumerable.Range(0, n).Select(i => used[i] ? System.Math.Sqrt(variance * inverse[i, i]) : double.NaN)];
        // WR is the square root of the residual sum over the sum of squared observations.
        return (x, esd, singular, total > 0 ? System.Math.Sqrt(residual / total) : double.NaN);
    }

    /// <summary>Θ from Ueq = 3ħ²T/(m k_B Θ²) [φ(Θ/T) + Θ/4T], by bisection.</summary>
    private static double Debye(double ueq, double mass, double kelvin)
    {
        if (!(ueq > 0) || !(mass > 0)) return double.NaN;
        // DebyeConstant already holds 3ħ²/(u k_B), so the mass is in u and U(θ) comes out in Å².
        double U(double theta) => DebyeConstant * kelvin / (mass * theta * theta) * (Phi(theta / kelvin) + theta / kelvin / 4);
        double low = 1, high = 5000;
        // U falls as θ rises, so a Ueq outside U(5000)..U(1) has no root in the bracket and gives
        // NaN.
        if (U(high) > ueq || U(low) < ueq) return double.NaN;
        for (int i = 0; i < 80; i++)
        {
            double mid = (low + high) / 2;
            // A model value above Ueq means θ is too low, so the lower bound moves up; 80 halvings
            // shrink the 4999 K bracket far below any printed digit.
            if (U(mid) > ueq) low = mid; else high = mid;
        }
        return (low + high) / 2;
    }

    // φ(x) = (1/x) ∫₀ˣ t/(eᵗ - 1) dt, Simpson's rule.
    private static double Phi(double x)
    {
        // The step count is even, as Simpson's rule needs. The integrand tends to 1 at t = 0, and
        // ExpM1 keeps small t accurate.
        const int steps = 200;
        double h = x / steps, sum = 0;
        for (int i = 0; i <= steps; i++)
        {
            double t = i * h, f = t == 0 ? 1 : t / double.ExpM1(t);
            sum += f * (i == 0 || i == steps ? 1 : i % 2 == 1 ? 4 : 2);
        }
        return sum * h / 3 / x;
    }

    /// <summary>
    /// s = exp((R0 − d)/B); R0 1.80, d 1.90 and B 0.37 give exp(−0.27) ≈ 0.76 v.u.
    /// </summary>
    private static double Valence(ThermalInputBond bond, double distance) => System.Math.Exp((bond.R0 - distance) / bond.B);
    /// <summary>
    /// Root mean square of the finite deviations, NaN when none remain; 0.1 and −0.2 give √0.025 ≈
    /// 0.158.
    /// </summary>
    private static double Gii(IEnumerable<double> deviations)
    {
        double[] values = [.. deviations.Where(double.IsFinite)];
        return values.Length == 0 ? double.NaN : System.Math.Sqrt(values.Average(v => v * v));
    }

    /// <summary>
    /// A mixed site's labels are joined with "+".
    /// </summary>
    private static string Label(ThermalInputSite site) => string.Join("+", site.Labels);
    private static (double[] N, double D) Unit(double[] v)
    {
        double d = System.Math.Sqrt(Dot(v, v));
        return ([v[0] / d, v[1] / d, v[2] / d], d);
    }
    private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    private static double Trace(double[] u) => u[0] + u[1] + u[2];
    private static double Along(double[] u, double[] n)
        => u[0] * n[0] * n[0] + u[1] * n[1] * n[1] + u[2] * n[2] * n[2] + 2 * (u[3] * n[0] * n[1] + u[4] * n[0] * n[2] + u[5] * n[1] * n[2]);
    /// <summary>
    /// Variance of nᵀUn from the six esd, each with its coefficient squared and with covariances
    /// left out; NaN without six esd.
    /// </summary>
    private static double AlongVariance(double[] esd, double[] n)
    {
        if (esd is not { Length: 6 }) return double.NaN;
        double[] c = [n[0] * n[0], n[1] * n[1], n[2] * n[2], 2 * n[0] * n[1], 2 * n[0] * n[2], 2 * n[1] * n[2]];
        return Enumerable.Range(0, 6).Sum(i => c[i] * c[i] * esd[i] * esd[i]);
    }
    /// <summary>
    /// Trace minus the along part, which is the sum of the mean-square displacements in two
    /// directions perpendicular to the bond.
    /// </summary>
    private static double Perpendicular(double[] u, double[] n) => Trace(u) - Along(u, n);
    private static double[,] Sym(double a11, double a22, double a33, double a12, double a13, double a23)
        => new[,] { { a11, a12, a13 }, { a12, a22, a23 }, { a13, a23, a33 } };
    private static double[] Six(double[,] m) => [m[0, 0], m[1, 1], m[2, 2], m[0, 1], m[0, 2], m[1, 2]];
}
