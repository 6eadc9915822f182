using BaseLibrary.Math;

namespace Pelrenia.Math;

/// <summary>Baseline (background) estimates of a powder pattern; each returns one value per point.</summary>
public static class BaselineMethods
{
    /// <summary>
    /// Asymmetrically reweighted penalized least squares (Baek et al., 2015): a Whittaker smoother
    /// whose weights fall, by a logistic of the residual, on points above the baseline. Stops when
    /// the relative change of the weights is below <paramref name="ratio"/>.
    /// </summary>
    public static double[] Arpls(double[] y, double lambda, double ratio, int maxIterations, int order)
    {
        var n = y.Length;
        var w = new double[n];
        Array.Fill(w, 1d);
        var z = y;
        for (var iteration = 0; iteration < maxIterations; iteration++)
        {
            z = NumericMethods.WhittakerSmooth(y, w, lambda, order);
            double sum = 0, sumSq = 0;
            var count = 0;
            for (var i = 0; i < n; i++)
            {
                var d = y[i] - z[i];
                if (d >= 0) continue;
                sum += d; sumSq += d * d; count++;
            }
            if (count < 2) break;
            var mean = sum / count;
            var sd = System.Math.Sqrt(System.Math.Max(sumSq / count - mean * mean, 0));
            if (sd == 0) break;
            double change = 0, norm = 0;
            for (var i = 0; i < n; i++)
            {
                var weight = 1 / (1 + System.Math.Exp(System.Math.Min(2 * (y[i] - z[i] - (2 * sd - mean)) / sd, 700)));
                change += (w[i] - weight) * (w[i] - weight);
                norm += w[i] * w[i];
                w[i] = weight;
            }
            if (System.Math.Sqrt(change / norm) < ratio) break;
        }
        return z;
    }

    /// <summary>
    /// Statistics-sensitive non-linear iterative peak clipping (SNIP) on the log-log-square-root scale:
    /// for half windows 1 to <paramref name="maxHalfWindow"/> each point is clipped to the mean of its
    /// two neighbours at that distance.
    /// </summary>
    public static double[] Snip(double[] y, int maxHalfWindow)
    {
        var n = y.Length;
        var v = new double[n];
        for (var i = 0; i < n; i++)
            v[i] = System.Math.Log(System.Math.Log(System.Math.Sqrt(System.Math.Max(y[i], 0) + 1) + 1) + 1);
        var work = new double[n];
        for (var p = 1; p <= maxHalfWindow; p++)
        {
            Array.Copy(v, work, n);
            for (var i = p; i < n - p; i++)
                work[i] = System.Math.Min(v[i], (v[i - p] + v[i + p]) / 2);
            (v, work) = (work, v);
        }
        var baseline = new double[n];
        for (var i = 0; i < n; i++)
        {
            var s = System.Math.Exp(System.Math.Exp(v[i]) - 1) - 1;
            baseline[i] = s * s - 1;
        }
        return baseline;
    }

    /// <summary>
    /// Modified polynomial fit (Lieber and Mahadevan-Jansen): a least-squares polynomial of
    /// <paramref name="degree"/> is fitted, the data above it are lowered onto it, and the fit is
    /// repeated until it no longer changes or <paramref name="maxIterations"/> is reached.
    /// </summary>
    public static double[] PolynomialIterative(double[] x, double[] y, int degree, int maxIterations)
    {
        var n = y.Length;
        double x0 = x[0], x1 = x[n - 1];
        var scale = x1 == x0 ? 1 : 2 / (x1 - x0);
        var u = new double[n];
        for (var i = 0; i < n; i++) u[i] = (x[i] - x0) * scale - 1;
        var work = (double[])y.Clone();
        var fit = new double[n];
        for (var iteration = 0; iteration < System.Math.Max(maxIterations, 1); iteration++)
        {
            var a = new double[degree + 1, degree + 1];
            var b = new double[degree + 1];
            var powers = new double[2 * degree + 1];
            for (var i = 0; i < n; i++)
            {
                double p = 1;
                for (var k = 0; k <= 2 * degree; k++) { powers[k] = p; p *= u[i]; }
                for (var r = 0; r <= degree; r++)
                {
                    b[r] += powers[r] * work[i];
                    for (var c = 0; c <= degree; c++) a[r, c] += powers[r + c];
                }
            }
            var coefficients = NumericMethods.SolveDenseLinearSystem(a, b);
            double change = 0, norm = 0;
            for (var i = 0; i < n; i++)
            {
                double value = 0;
                for (var k = degree; k >= 0; k--) value = value * u[i] + coefficients[k];
                fit[i] = value;
                var lowered = System.Math.Min(work[i], value);
                change += (work[i] - lowered) * (work[i] - lowered);
                norm += work[i] * work[i];
                work[i] = lowered;
            }
            if (norm == 0 || System.Math.Sqrt(change / norm) < 1e-9) break;
        }
        return fit;
    }

    /// <summary>
    /// Background from the pair distribution function: the pattern is put on a uniform Q = 4π sin θ / λ
    /// grid, the reduced structure function Q·(I − baseline) is transformed (optionally under a Lorch window)
    /// to G(r) at <paramref name="rPoints"/> radii below <paramref name="rCut"/> (Å), where no interatomic
    /// distance exists; that low-r part is transformed back and added to the baseline. The baseline is
    /// kept at or below the data; <paramref name="iterations"/> rounds.
    /// </summary>
    public static double[] Pdf(double[] twoTheta, double[] intensity, double wavelength, double rCut,
                               int rPoints, int qPoints, bool lorch, int iterations)
    {
        var n = intensity.Length;
        var q = new double[n];
        for (var i = 0; i < n; i++)
            q[i] = 4 * System.Math.PI * System.Math.Sin(twoTheta[i] * System.Math.PI / 360) / wavelength;
        var grid = NumericMethods.Linspace(q[0], q[n - 1], System.Math.Max(qPoints, 2));
        var iq = NumericMethods.LinearInterpolate(q, intensity, grid);
        var m = grid.Length;
        var dq = grid[1] - grid[0];
        var qMax = grid[m - 1];
        var window = new double[m];
        for (var k = 0; k < m; k++)
        {
            var t = System.Math.PI * grid[k] / qMax;
            window[k] = !lorch || t == 0 ? 1 : System.Math.Sin(t) / t;
        }
        var r = NumericMethods.Linspace(rCut / System.Math.Max(rPoints, 2), rCut, System.Math.Max(rPoints, 2));
        var dr = r[1] - r[0];
        var baseline = new double[m];
        var start = iq.Min();
        Array.Fill(baseline, start);
        var g = new double[r.Length];
        for (var iteration = 0; iteration < iterations; iteration++)
        {
            for (var j = 0; j < r.Length; j++)
            {
                double sum = 0;
                for (var k = 0; k < m; k++)
                    sum += grid[k] * (iq[k] - baseline[k]) * window[k] * System.Math.Sin(grid[k] * r[j]);
                g[j] = 2 / System.Math.PI * sum * dq;
            }
            for (var k = 0; k < m; k++)
            {
                double sum = 0;
                for (var j = 0; j < r.Length; j++)
                    sum += g[j] * System.Math.Sin(grid[k] * r[j]);
                var low = grid[k] > 0 ? sum * dr / grid[k] : 0;
                baseline[k] = System.Math.Min(baseline[k] + low, iq[k]);
            }
        }
        return NumericMethods.LinearInterpolate(grid, baseline, q);
    }
}
