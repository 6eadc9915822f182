/*
 * Splits an X-ray diffraction profile into Kα₁ and Kα₂ parts, either by a penalized Poisson
 * composite-link fit or by a Rachinger subtraction. In the fit, one B-spline coefficient vector
 * beta gives log Kα₁ intensity. The modeled count at each point is exp(spline at x) plus tau times
 * exp(the same spline at x minus the doublet shift). BuildBasis precomputes both sparse basis rows
 * once. InitializeBeta gives a log-linear start, SolvePclm refines it by penalized IRLS, and
 * SelectPenaltyAic repeats that over a lambda grid when no penalty is given; BuildResult then
 * evaluates the chosen beta.
 */
using BaseLibrary.Math;
using Pelrenia.Math;

namespace Pelrenia.Services;

/// <summary>
/// Separação do dubleto Kα₁/Kα₂ em espectros de difração de raios X
/// </summary>
public static class KStripServices
{
    #region public api

    /// <summary>Separa o dubleto Kα em duas contribuições positivas suaves por máxima verossimilhança Poisson penalizada.</summary>
    public static KAlpha2Result StripKAlpha2(double[] x, double[] y, double lambda1, double lambda2, double tau = 0.5, int degree = 3, int? segments = null, double? penalty = null, int maxIterations = 30, double tolerance = 1e-5)
    {
        _ = x ?? throw new ArgumentNullException(nameof(x));
        _ = y ?? throw new ArgumentNullException(nameof(y));
        if (x.Length != y.Length) { throw new ArgumentException("x e y devem ter o mesmo comprimento.", nameof(y)); }
        if (lambda2 <= lambda1) { throw new ArgumentException("Espera-se lambda2 > lambda1 para o dubleto Kα.", nameof(lambda2)); }

        var n = x.Length;
        // At least degree + 2 points are required, so the default cubic fit needs 5 or more.
        if (n < degree + 2) { throw new ArgumentException("Poucos pontos para o ajuste por B-spline.", nameof(x)); }

        var x0 = x[0];
        var x1 = x[n - 1];
        // The default segment count is a quarter of the point count, kept within 10 to 1000: 2000
        // points give 500 segments, 20 points give 10.
        var nSegments = segments ?? System.Math.Clamp(n / 4, 10, 1000);
        // The grid runs from the first x to the last x, and the clamp in BuildBasis uses these
        // same ends.
        var h = (x1 - x0) / nSegments;

        var nBasis = NumericMethods.BSplineBasisCount(nSegments, degree);
        var data = BuildBasis(x, x0, x1, h, nSegments, degree, lambda1, lambda2);

        const int order = 2;
        // The band half-width must cover both the widest coefficient span of any data row and the
        // penalty's order superdiagonals, so the band arrays can hold every nonzero of the normal
        // matrix.
        var half = System.Math.Max(order, data.MaxRowSpan);
        var (penDiag, penSup) = NumericMethods.DifferencePenaltyBand(nBasis, order);

        var lambda = penalty ?? (double?)null;
        double[]? beta = null;
        // A given penalty is used directly and leaves beta null, so the fit below runs. Otherwise
        // the AIC search returns the chosen lambda together with its fitted beta, and no refit is
        // done.
        lambda = lambda ?? SelectPenaltyAic(y, data, tau, degree, half, nBasis, penDiag, penSup, order, maxIterations, tolerance, out beta);
        if (beta == null)
        {
            beta = InitializeBeta(y, data, tau, degree, nBasis, lambda.Value, penDiag, penSup, order, half);
            beta = SolvePclm(y, data, tau, degree, half, nBasis, lambda.Value, penDiag, penSup, order, beta, maxIterations, tolerance);
        }

        return BuildResult(data, beta, tau, degree, n, lambda.Value);
    }

    /// <summary>Aproximação de Rachinger: subtrai uma escala local k·I(2θ₁) da intensidade em (2θ₂).</summary>
    public static RachingerResult StripKAlpha2Rachinger(double[] x, double[] y, double lambda1, double lambda2, double intensityRatio = .5)
    {
        _ = x ?? throw new ArgumentNullException(nameof(x));
        _ = y ?? throw new ArgumentNullException(nameof(y));
        if (x.Length != y.Length) { throw new ArgumentException("x e y devem ter o mesmo comprimento.", nameof(y)); }
        if (lambda2 <= lambda1) { throw new ArgumentException("Espera-se lambda2 > lambda1 para o dubleto Kα.", nameof(lambda2)); }
        if (intensityRatio <= 0 || intensityRatio >= 1) { throw new ArgumentOutOfRangeException(nameof(intensityRatio), "A razão de intensidade k = I(Kα₂)/I(Kα₁) deve estar em (0, 1)."); }

        // The library call gives the Kα₁ estimate, and Kα₂ is whatever remains, so the two parts
        // add back to y up to rounding.
        var kAlpha1 = DiffractionMethods.RachingerStripKAlpha2(x, y, lambda1, lambda2, intensityRatio);
        var kAlpha2 = new double[y.Length];
        for (var i = 0; i < y.Length; i++) { kAlpha2[i] = y[i] - kAlpha1[i]; }
        return new RachingerResult(kAlpha1, kAlpha2);
    }

    #endregion

    #region internal helpers

    /// <summary>
    /// The default grid has 16 evenly spaced log10(lambda) values from -2 to 8. That is lambda from
    /// 0.01 to 1e8, with each step multiplying lambda by 10^(2/3).
    /// </summary>
    private const double DefaultLogLambdaMin = -2;
    private const double DefaultLogLambdaMax = 8;
    private const int DefaultLambdaGridSize = 16;

    /// <summary>
    /// Sparse B-spline rows per point: Values1 holds the degree + 1 nonzero basis values at x[i],
    /// and First1 holds the index of the first coefficient they multiply. Values2 and First2 do the
    /// same at the shifted Kα₂ position. MaxRowSpan is the largest gap between the lowest and
    /// highest coefficient any point touches.
    /// </summary>
    private sealed class BasisData
    {
        public required double[][] Values1;
        public required int[] First1;
        public required double[][] Values2;
        public required int[] First2;
        public int MaxRowSpan;
        public int Count;
    }

    private static BasisData BuildBasis(double[] x, double xMin, double xMax, double dx, int nSeg, int degree, double lambda1, double lambda2)
    {
        var n = x.Length;
        var v1 = new double[n][];
        var v2 = new double[n][];
        var f1 = new int[n];
        var f2 = new int[n];
        var maxRowSpan = 0;
        var buf = new double[degree + 1];

        for (var i = 0; i < n; i++)
        {
            int first;
            NumericMethods.EvaluateBSplineNonZero(x[i], xMin, dx, nSeg, degree, buf, out first);
            f1[i] = first;
            // The shared buf is overwritten by the next evaluation, so each row keeps its own
            // copy.
            v1[i] = (double[])buf.Clone();

            // The Kα₂ contribution at x[i] is modeled from the Kα₁ profile evaluated at x[i] minus
            // the doublet shift.
            var x2 = x[i] - DiffractionMethods.KAlpha2DoubletShift(x[i], lambda1, lambda2);
            // Shifted positions outside the grid are clamped to its ends, so every evaluation
            // stays on the defined basis.
            if (x2 > xMax) { x2 = xMax; } else if (x2 < xMin) { x2 = xMin; }
            int second;
            NumericMethods.EvaluateBSplineNonZero(x2, xMin, dx, nSeg, degree, buf, out second);
            f2[i] = second;
            v2[i] = (double[])buf.Clone();

            var first0 = System.Math.Min(first, second);
            // Example: first = 10, second = 7, degree = 3 gives rowSpan 6, so coefficients 7
            // through 13 are touched.
            var rowSpan = System.Math.Max(first, second) + degree - first0;
            if (rowSpan > maxRowSpan) { maxRowSpan = rowSpan; }
        }

        return new BasisData { Values1 = v1, First1 = f1, Values2 = v2, First2 = f2, MaxRowSpan = maxRowSpan, Count = n };
    }

    // chute inicial por mínimos quadrados penalizados sobre log((y + 1) / (1 + τ))
    private static double[] InitializeBeta(double[] y, BasisData data, double tau, int degree, int nBasis, double lambda, double[] penDiag, double[][] penSup, int order, int half)
    {
        var n = data.Count;
        var m = new double[nBasis];
        var a = NewBand(nBasis, half);
        var r = new double[nBasis];
        var denominator = 1.0 + tau;

        for (var i = 0; i < n; i++)
        {
            // This target assumes both components are about equal, so y ≈ (1 + tau)·exp(eta).
            // Adding 1 keeps the log finite at zero counts: y = 0 with tau = 0.5 gives log(1/1.5)
            // ≈ -0.405.
            var target = System.Math.Log((y[i] + 1.0) / denominator);
            var v1 = data.Values1[i];
            var f1 = data.First1[i];
            for (var a0 = 0; a0 <= degree; a0++)
            {
                var row = f1 + a0;
                var v = v1[a0];
                r[row] += v * target;
                m[row] += v * v;
                // Only Kα₁ rows are used, and only offsets up to degree are filled; half is at
                // least degree because MaxRowSpan is.
                for (var b0 = a0 + 1; b0 <= degree; b0++) { a[b0 - a0 - 1][row] += v * v1[b0]; }
            }
        }

        AddPenalty(m, a, penDiag, penSup, order, lambda);
        return NumericMethods.SolveSymmetricBanded(m, a, r);
    }

    // IRLS para PCLM: minimiza o desvio de Poisson mais a penalidade P-spline
    private static double[] SolvePclm(double[] y, BasisData data, double tau, int degree, int half, int nBasis, double lambda, double[] penDiag, double[][] penSup, int order, double[] beta, int maxIterations, double tolerance)
    {
        var n = data.Count;
        var rowSize = degree + 1;
        // A combined row touches at most MaxRowSpan + 1 coefficients, which sets this size.
        var buf = new double[data.MaxRowSpan + 1];

        for (var iteration = 0; iteration < maxIterations; iteration++)
        {
            var xty = new double[nBasis];
            var a = NewBand(nBasis, half);
            var delta = new double[nBasis];

            for (var i = 0; i < n; i++)
            {
                var v1 = data.Values1[i];
                var v2 = data.Values2[i];
                var f1 = data.First1[i];
                var f2 = data.First2[i];

                double l1 = 0, l2 = 0;
                for (var a0 = 0; a0 <= degree; a0++)
                {
                    l1 += v1[a0] * beta[f1 + a0];
                    l2 += v2[a0] * beta[f2 + a0];
                }
                var m1 = System.Math.Exp(l1);
                var m2 = System.Math.Exp(l2);
                // mu = m1 + tau·m2 is the modeled count; the exponentials keep both components
                // positive.
                var m = m1 + tau * m2;
                var rowFirst = System.Math.Min(f1, f2);
                var rowSpan = System.Math.Max(f1 + degree, f2 + degree) - rowFirst + 1;
                System.Array.Clear(buf, 0, rowSpan);
                for (var a0 = 0; a0 < rowSize; a0++)
                {
                    // buf becomes the derivative of mu with respect to beta, laid out from
                    // rowFirst. Where the two supports overlap, their contributions add into the
                    // same cells.
                    buf[f1 + a0 - rowFirst] += m1 * v1[a0];
                    buf[f2 + a0 - rowFirst] += tau * m2 * v2[a0];
                }

                var weightedEta = m1 * l1 + tau * m2 * l2;
                var invM = 1.0 / m;
                // weightedEta equals buf·beta. Summing value·z over points therefore gives A'W(y −
                // mu + A·beta) with W = 1/mu, the IRLS right-hand side, which delta accumulates.
                var z = (y[i] - m + weightedEta) * invM;
                for (var j = 0; j < rowSpan; j++)
                {
                    var value = buf[j];
                    // Zero entries add nothing, so skipping them only saves work.
                    if (value == 0.0) { continue; }
                    var col = rowFirst + j;
                    delta[col] += value * z;
                    // xty accumulates the diagonal of A'WA, and a accumulates its superdiagonals.
                    xty[col] += value * value * invM;
                    // offset − j never exceeds MaxRowSpan, which is at most half, so the half
                    // limit never drops a term.
                    for (var offset = j + 1; offset < rowSpan && offset <= j + half; offset++)
                    {
                        a[offset - j - 1][col] += value * buf[offset] * invM;
                    }
                }
            }

            AddPenalty(xty, a, penDiag, penSup, order, lambda);

            var solution = NumericMethods.SolveSymmetricBanded(xty, a, delta);
            var maxChange = 0.0;
            for (var i = 0; i < nBasis; i++)
            {
                var change = System.Math.Abs(solution[i] - beta[i]);
                if (change > maxChange) { maxChange = change; }
            }
            beta = solution;
            // The iteration stops once no coefficient moves by tolerance or more, or when
            // maxIterations is reached; the last solution is returned either way.
            if (maxChange < tolerance) { break; }
        }
        return beta;
    }

    // varredura de lambda em grade logarítmica, escolhendo o menor AIC
    private static double SelectPenaltyAic(double[] y, BasisData data, double tau, int degree, int half, int nBasis, double[] penDiag, double[][] penSup, int order, int maxIterations, double tolerance, out double[] betaOut)
    {
        var gridSize = DefaultLambdaGridSize;
        var bestAic = double.MaxValue;
        var bestLambda = 1.0;
        double[]? bestBeta = null;

        for (var k = 0; k < gridSize; k++)
        {
            // Example: k = 3 gives log10(lambda) = -2 + 10·3/15 = 0, so lambda = 1.
            var logLambda = DefaultLogLambdaMin + (DefaultLogLambdaMax - DefaultLogLambdaMin) * k / (gridSize - 1);
            var lambda = System.Math.Pow(10, logLambda);
            // Each lambda starts fresh from the least-squares guess rather than from the previous
            // fit.
            var beta0 = InitializeBeta(y, data, tau, degree, nBasis, lambda, penDiag, penSup, order, half);
            var bk = SolvePclm(y, data, tau, degree, half, nBasis, lambda, penDiag, penSup, order, beta0, maxIterations, tolerance);

            var m = ComputeSmoothed(data, bk, tau, degree);
            var deviance = NumericMethods.PoissonDeviance(y, m);
            var edf = EffectiveDimension(y, data, tau, degree, half, nBasis, bk, lambda, penDiag, penSup, order);
            var aic = deviance + 2.0 * edf;
            // AIC is the Poisson deviance plus twice the effective dimension. The strict
            // comparison keeps the smaller lambda on ties.
            if (aic < bestAic) { bestAic = aic; bestLambda = lambda; bestBeta = bk; }
        }

        // If no AIC compared below MaxValue, for example when every AIC is NaN, the un-iterated
        // least-squares guess at lambda 1 is returned.
        betaOut = bestBeta ?? InitializeBeta(y, data, tau, degree, nBasis, bestLambda, penDiag, penSup, order, half);
        return bestLambda;
    }

    /// <summary>
    /// Evaluates mu at every point for a given beta; this is the same sum BuildResult stores as
    /// Smoothed.
    /// </summary>
    private static double[] ComputeSmoothed(BasisData data, double[] beta, double tau, int degree)
    {
        var n = data.Count;
        var m = new double[n];
        for (var i = 0; i < n; i++)
        {
            var f1 = data.First1[i];
            var f2 = data.First2[i];
            var v1 = data.Values1[i];
            var v2 = data.Values2[i];
            double l1 = 0, l2 = 0;
            for (var a = 0; a <= degree; a++)
            {
                l1 += v1[a] * beta[f1 + a];
                l2 += v2[a] * beta[f2 + a];
            }
            m[i] = System.Math.Exp(l1) + tau * System.Math.Exp(l2);
        }
        return m;
    }

    /// <summary>
    /// Splits mu into exp(eta1) as Kα₁ and tau·exp(eta2) as Kα₂, and stores their sum as Smoothed.
    /// </summary>
    private static KAlpha2Result BuildResult(BasisData data, double[] beta, double tau, int degree, int fullN, double lambda)
    {
        var kAlpha1 = new double[data.Count];
        var kAlpha2 = new double[data.Count];
        var smoothed = new double[data.Count];
        for (var i = 0; i < data.Count; i++)
        {
            var f1 = data.First1[i];
            var f2 = data.First2[i];
            var v1 = data.Values1[i];
            var v2 = data.Values2[i];
            double l1 = 0, l2 = 0;
            for (var a = 0; a <= degree; a++)
            {
                l1 += v1[a] * beta[f1 + a];
                l2 += v2[a] * beta[f2 + a];
            }
            var m1 = System.Math.Exp(l1);
            var m2 = tau * System.Math.Exp(l2);
            kAlpha1[i] = m1;
            kAlpha2[i] = m2;
            smoothed[i] = m1 + m2;
        }
        return new KAlpha2Result(kAlpha1, kAlpha2, smoothed, lambda);
    }

    // dimensão efetiva: tr((A'WA + λP)⁻¹·A'WA)
    private static double EffectiveDimension(double[] y, BasisData data, double tau, int degree, int half, int nBasis, double[] beta, double lambda, double[] penDiag, double[][] penSup, int order)
    {
        var (gdiag, gsup) = BuildNormalMatrix(data, tau, degree, half, nBasis, beta);
        // The penalty is added to copies because gdiag and gsup must stay unpenalized for the
        // trace.
        var adiag = (double[])gdiag.Clone();
        var asup = new double[half][];
        for (var i = 0; i < half; i++) { asup[i] = (double[])gsup[i].Clone(); }
        AddPenalty(adiag, asup, penDiag, penSup, order, lambda);

        var (invDiag, invSup) = NumericMethods.BandedSelectedInverse(adiag, asup);
        var edf = 0.0;
        // For symmetric matrices, tr(H⁻¹G) is the sum of H⁻¹ᵢⱼGᵢⱼ over all i and j. G is zero
        // outside the band, so the diagonal products plus twice each superdiagonal product give
        // the whole trace, and only band entries of the inverse are needed.
        for (var i = 0; i < nBasis; i++) { edf += invDiag[i] * gdiag[i]; }
        for (var band = 0; band < half; band++)
        {
            var invRow = invSup[band];
            var gRow = gsup[band];
            for (var j = 0; j < invRow.Length; j++) { edf += 2.0 * invRow[j] * gRow[j]; }
        }
        return edf;
    }

    /// <summary>
    /// Rebuilds the A'WA band of SolvePclm at a fixed beta, without the right-hand side or the
    /// penalty.
    /// </summary>
    private static (double[] Diag, double[][] Sup) BuildNormalMatrix(BasisData data, double tau, int degree, int half, int nBasis, double[] beta)
    {
        var n = data.Count;
        var rowSize = degree + 1;
        var diag = new double[nBasis];
        var sup = NewBand(nBasis, half);
        var buf = new double[data.MaxRowSpan + 1];

        for (var i = 0; i < n; i++)
        {
            var v1 = data.Values1[i];
            var v2 = data.Values2[i];
            var f1 = data.First1[i];
            var f2 = data.First2[i];
            double l1 = 0, l2 = 0;
            for (var a = 0; a <= degree; a++)
            {
                l1 += v1[a] * beta[f1 + a];
                l2 += v2[a] * beta[f2 + a];
            }
            var m1 = System.Math.Exp(l1);
            var m2 = System.Math.Exp(l2);
            var invM = 1.0 / (m1 + tau * m2);
            var rowFirst = System.Math.Min(f1, f2);
            var rowSpan = System.Math.Max(f1 + degree, f2 + degree) - rowFirst + 1;
            System.Array.Clear(buf, 0, rowSpan);
            for (var a = 0; a < rowSize; a++)
            {
                buf[f1 + a - rowFirst] += m1 * v1[a];
                buf[f2 + a - rowFirst] += tau * m2 * v2[a];
            }
            for (var j = 0; j < rowSpan; j++)
            {
                var value = buf[j];
                if (value == 0.0) { continue; }
                var col = rowFirst + j;
                diag[col] += value * value * invM;
                for (var offset = j + 1; offset < rowSpan && offset <= j + half; offset++)
                {
                    sup[offset - j - 1][col] += value * buf[offset] * invM;
                }
            }
        }
        return (diag, sup);
    }

    /// <summary>
    /// Band storage: row p − 1 holds the entries (i, i + p), so it has n − p elements, or none when
    /// p ≥ n. For example, n = 5 with half = 2 gives row lengths 4 and 3.
    /// </summary>
    private static double[][] NewBand(int n, int half)
    {
        var result = new double[half][];
        for (var p = 1; p <= half; p++) { result[p - 1] = new double[n - p > 0 ? n - p : 0]; }
        return result;
    }

    /// <summary>
    /// Adds lambda times the penalty band in place. Only the first order superdiagonals are
    /// touched, so sup needs at least order rows, which half ≥ order ensures.
    /// </summary>
    private static void AddPenalty(double[] diag, double[][] sup, double[] penDiag, double[][] penSup, int order, double lambda)
    {
        for (var i = 0; i < diag.Length; i++) { diag[i] += lambda * penDiag[i]; }
        for (var i = 0; i < order; i++)
        {
            var penRow = penSup[i];
            var aRow = sup[i];
            for (var j = 0; j < penRow.Length; j++) { aRow[j] += lambda * penRow[j]; }
        }
    }

    #endregion

    #region result types

    /// <summary>Resultado de <see cref="StripKAlpha2"/>.</summary>
    public sealed record KAlpha2Result(double[] KAlpha1, double[] KAlpha2, double[] Smoothed, double Lambda);

    /// <summary>Resultado de <see cref="StripKAlpha2Rachinger"/>.</summary>
    public sealed record RachingerResult(double[] KAlpha1, double[] KAlpha2);

    #endregion
}
