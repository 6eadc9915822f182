using System.Numerics;
using System.Runtime.CompilerServices;
using BaseLibrary.Numbers;
namespace BaseLibrary.Math;

public static class NumericMethods
{
    public static bool ToInitialize;

    /// <summary>
    /// ∫ψ² dx of the continuous Ricker wavelet ψ(x) = a^(−3/2)·(1 − (x/a)²)·exp(−(x/a)²/2)
    /// for a = 1, i.e. 3√π/4. For a general scale the energy is this constant divided by a².
    /// </summary>
    private const double LoGEnergyConstant = 1.329340388179137;
    /// <summary>Consistency constant converting a MAD to a Gaussian σ.</summary>
    private const double MadToSigma = 0.6745;
    #region Calculate

    #region Interpolisations

    /// <summary>
    /// Straight line through (x1, y1) and (x2, y2); x outside [x1, x2] extrapolates, and x1 == x2
    /// divides by zero.
    /// </summary>
    public static double Interpolation(in double x1, in double y1, in double x2, in double y2, in double x)
        => y1 + (y2 - y1) * (x - x1) / (x2 - x1);

    public static double InterpolationLogLog(in double x1, in double y1, in double x2, in double y2, in double x)
    {
        // Logarithms need strictly positive inputs; otherwise, or when x1 and x2 give the same
        // log, the plain linear form is used.
        if (x1 > 0 && x2 > 0 && x > 0 && y1 > 0 && y2 > 0)
        {
            var lx1 = System.Math.Log(x1);
            var lx2 = System.Math.Log(x2);
            if (lx1 != lx2)
            {
                // Linear in log-log space, i.e. a power law y = y1·(x/x1)^k with k =
                // ln(y2/y1)/ln(x2/x1); e.g. (1, 1), (10, 100) at x = 3 gives 9.
                return System.Math.Exp(System.Math.Log(y1) + (System.Math.Log(y2) - System.Math.Log(y1)) * (System.Math.Log(x) - lx1) / (lx2 - lx1));
            }
        }
        return Interpolation(in x1, in y1, in x2, in y2, in x);
    }

    /// <summary>
    /// Only the real parts of ys are interpolated; index + 1 must be a valid element of both
    /// arrays.
    /// </summary>
    public static double Interpolation(in double[] xs, in Complex[] ys, in int index, in double x)
        => ys[index].Real + (ys[index + 1].Real - ys[index].Real) * (x - xs[index]) / (xs[index + 1] - xs[index]);

    #endregion

    #region Math

    // Returns the GreatestCommomDivisor of a array of ints by the Euclid's algorithm:
    private static uint GreatestCommomDivisor(params uint[] integers)
    {
        // Zero is returned for an empty list; a single value is returned unchanged.
        if (integers.Length == 0)
        {
            return 0;
        }
        else if (integers.Length == 1)
        {
            return integers[0];
        }
        else if (integers.Length == 2)
        {
            // The two elements of the passed array are overwritten as the remainders are taken.
            while (integers[0] != 0 && integers[1] != 0)
            {
                if (integers[0] > integers[1])
                {
                    integers[0] %= integers[1];
                }
                else
                {
                    integers[1] %= integers[0];
                }
            }
            // When the loop ends one of the two values is zero, so the bitwise OR yields the other
            // one, the divisor; e.g. 12 and 18 leave 0 and 6, giving 6.
            return integers[0] | integers[1];
        }
        else
        {
            // For more than two values the divisor is folded pairwise into fresh arrays, so the
            // caller's array is only changed in the two-value case.
            var result = GreatestCommomDivisor(new uint[] { integers[0], integers[1] });
            for (var i = 2; i < integers.Length; i++)
            {
                result = GreatestCommomDivisor(new uint[] { result, integers[i] });
            }
            return result;
        }
    }

    public static void CopyArray(double[] initial, double[] final, int start, int length)
    {
        // Copies initial[start .. start + length − 1] into the start of final; the checks keep
        // both ranges inside their arrays, and a zero length copies nothing.
        if (initial == null || final == null || start < 0 || length < 0 || length > final.Length || start + length > initial.Length)
        {
            throw new System.ArgumentException($"CopyArray argumentos inválidos: initial={(initial == null ? "null" : initial.Length.ToString())}, " +
                $"final={(final == null ? "null" : final.Length.ToString())}, start={start}, length={length}.");
        }
        for (var i = 0; i < length; ++i)
        {
            final[i] = initial[start + i];
        }
    }

    /// <summary>Converts an <see cref="int"/> array to <see cref="double"/> elementwise.</summary>
    public static double[] ToDouble(this int[] ints)
    {
        var result = new double[ints.Length];
        for (var i = 0; i < ints.Length; i++)
        {
            result[i] = ints[i];
        }
        return result;
    }

    /// <summary>Legendre polynomial of degree <paramref name="n"/> (0–10) at <paramref name="x"/> (closed forms).</summary>
    public static double Legendre(byte n, double x)
    {
        // Degrees above 10 give NaN rather than an exception.
        return n switch
        {
            0 => 1,
            1 => x,
            2 => (3 * System.Math.Pow(x, 2) - 1) / 2,
            3 => (5 * System.Math.Pow(x, 3) - 3 * x) / 2,
            4 => (35 * System.Math.Pow(x, 4) - 30 * System.Math.Pow(x, 2) + 3) / 8,
            5 => (63 * System.Math.Pow(x, 5) - 70 * System.Math.Pow(x, 3) + 15 * x) / 8,
            6 => (231 * System.Math.Pow(x, 6) - 315 * System.Math.Pow(x, 4) + 105 * System.Math.Pow(x, 2) - 5) / 16,
            7 => (429 * System.Math.Pow(x, 7) - 693 * System.Math.Pow(x, 5) + 315 * System.Math.Pow(x, 3) - 35 * x) / 16,
            8 => (6435 * System.Math.Pow(x, 8) - 12012 * System.Math.Pow(x, 6) + 6930 * System.Math.Pow(x, 4) - 1260 * System.Math.Pow(x, 2) + 35) / 128,
            9 => (12155 * System.Math.Pow(x, 9) - 25740 * System.Math.Pow(x, 7) + 18018 * System.Math.Pow(x, 5) - 4620 * System.Math.Pow(x, 3) + 315 * x) / 128,
            10 => (46189 * System.Math.Pow(x, 10) - 109395 * System.Math.Pow(x, 8) + 90090 * System.Math.Pow(x, 6) - 30030 * System.Math.Pow(x, 4) + 3465 * System.Math.Pow(x, 2) - 63) / 256,
            _ => double.NaN,
        };
    }

    /// <summary>
    /// Locate the index of <paramref name="x"/> for the 2-D axis data <paramref name="xs"/>
    /// (one ragged row per branch). Uses the uniform <paramref name="Steps"/> fast path
    /// when available, otherwise a binary search.
    /// </summary>
    public static int[] GetIndexX(in double[][] xs, in double x, double[] Steps)
    {
        int[] indexes = new int[2];
        // The branch picked is the last one whose first abscissa lies strictly below x, so the
        // rows are expected to be ordered by their first value; when no row starts below x, branch
        // 0 is used.
        for (var i = 0; i < xs.Length; i++)
        {
            if (xs[i][0] < x)
            {
                indexes[0] = i;
            }
        }

        if (Steps != null && !double.IsNaN(Steps[indexes[0]]) && Steps[indexes[0]] != 0)
        {
            // The step estimate is clamped into [0, Length − 1] before indexing, so an x below or
            // above the row cannot index outside it; the sample found there is divided by the step
            // again to give an integer index.
            var index = (int)((xs[indexes[0]][(int)((x - xs[indexes[0]][0]) / Steps[indexes[0]] < xs[indexes[0]].Length - 1 ? (x - xs[indexes[0]][0]) / Steps[indexes[0]] > 0 ? (x - xs[indexes[0]][0]) / Steps[indexes[0]] : 0 : xs[indexes[0]].Length - 1)] - xs[indexes[0]][0]) / Steps[indexes[0]]);

            // The estimate from a uniform step can land one or more samples off on a grid that is
            // only nearly uniform, so it is walked up or down until the sample at index is not
            // greater than x where possible.
            if (xs[indexes[0]][index] < x)
            {
                while (index + 1 < xs[indexes[0]].Length && xs[indexes[0]][index + 1] < x)
                {
                    index++;
                }
            }
            else
            {
                while (index - 1 >= 0 && xs[indexes[0]][index] > x)
                {
                    index--;
                }
            }

            indexes[1] = index;
        }
        else
        {
            var closeTo = 0;
            var maxCloseTo = xs[indexes[0]].Length - 1;
            var previousCloseTo = closeTo;
            var previousMaxCloseTo = maxCloseTo;
            do
            {

                if ((xs[indexes[0]][((closeTo + maxCloseTo) / 2)]) < x)
                {
                    previousCloseTo = closeTo;
                    closeTo = (closeTo + maxCloseTo) / 2;
                }
                else
                {
                    previousMaxCloseTo = maxCloseTo;
                    maxCloseTo = (closeTo + maxCloseTo) / 2;
                }
            }
            // && binds tighter than ||, so the loop goes on while the lower bound still moves, or
            // while the upper bound moves and the bracket is wider than one sample.
            while (closeTo != previousCloseTo || maxCloseTo != previousMaxCloseTo
                && maxCloseTo - closeTo > 1);

            // The bisection can stop with a bracket wider than one sample; this sweep settles on
            // the last j − 1 whose samples straddle x strictly.
            for (int j = closeTo + 1; j <= maxCloseTo; j++)
            {
                if ((xs[indexes[0]][j - 1]) < x
                        && (xs[indexes[0]][j]) > x)
                {
                    closeTo = j - 1;
                }
            }
            indexes[1] = closeTo;
        }
        // When the next sample matches x within DoubleZero, that sample's index is returned, so an
        // x on a grid point maps to that point and not to the one before it.
        if (indexes[1] + 1 < xs[indexes[0]].Length && System.Math.Abs(xs[indexes[0]][indexes[1] + 1] - x) < DoubleZero)
        {
            indexes[1]++;
        }

        return indexes;
    }

    /// <summary>
    /// Locate the index of <paramref name="x"/> in the row <paramref name="IndexXs"/> of
    /// <paramref name="xs"/>, using the uniform <paramref name="Steps"/> fast path when
    /// available, otherwise a binary search.
    /// </summary>
    public static int GetIndexX(double[][] xs, double x, int IndexXs, double[] Steps)
    {
        int index;
        // Unlike the 2-D overload, a zero step is not excluded here, and the division then yields
        // an infinity or NaN that the int cast turns into an index the clamps below must absorb.
        if (Steps != null && !double.IsNaN(Steps[IndexXs]))
        {
            index = (int)((x - xs[IndexXs][0]) / Steps[IndexXs]);
            // Queries below the first sample give a negative estimate; the two clamps keep the
            // index inside the row before it is read.
            if (index < 0)
            {
                index = 0;
            }

            if (index >= xs[IndexXs].Length)
            {
                index = xs[IndexXs].Length - 1;
            }

            if (xs[IndexXs][index] < x)
            {
                while (index + 1 < xs[IndexXs].Length && xs[IndexXs][index + 1] < x)
                {
                    index++;
                }
            }
            else
            {
                while (index - 1 >= 0 && xs[IndexXs][index] > x)
                {
                    index--;
                }
            }
        }
        else
        {
            var closeTo = 0;
            var maxCloseTo = xs[IndexXs].Length - 1;

            var previousCloseTo = closeTo;
            var previousMaxCloseTo = maxCloseTo;
            do
            {

                if ((xs[IndexXs][((closeTo + maxCloseTo) / 2)]) < x)
                {
                    previousCloseTo = closeTo;
                    closeTo = (closeTo + maxCloseTo) / 2;
                }
                else
                {
                    previousMaxCloseTo = maxCloseTo;
                    maxCloseTo = (closeTo + maxCloseTo) / 2;
                }
            }
            while (closeTo != previousCloseTo || maxCloseTo != previousMaxCloseTo
                && maxCloseTo - closeTo > 1);

            for (int j = closeTo + 1; j <= maxCloseTo; j++)
            {
                if ((xs[IndexXs][j - 1]) < x
                        && (xs[IndexXs][j]) > x)
                {
                    closeTo = j - 1;
                }
            }
            index = closeTo;
        }
        // A match within DoubleZero with the next sample moves the index onto that sample, as in
        // the other overloads.
        if (index + 1 < xs[IndexXs].Length && System.Math.Abs(xs[IndexXs][index + 1] - x) < DoubleZero)
        {
            index++;
        }

        return index;
    }

    /// <summary>
    /// Locate the index of <paramref name="x"/> in a single 1-D axis by binary search.
    /// </summary>
    public static int GetIndexX(in double[] xs, in double x)
    {
        int index;
        var closeTo = 0;
        var maxCloseTo = xs.Length - 1;

        var previousCloseTo = closeTo;
        var previousMaxCloseTo = maxCloseTo;
        do
        {

            if ((xs[(closeTo + maxCloseTo) / 2]) < x)
            {
                previousCloseTo = closeTo;
                closeTo = (closeTo + maxCloseTo) / 2;
            }
            else
            {
                previousMaxCloseTo = maxCloseTo;
                maxCloseTo = (closeTo + maxCloseTo) / 2;
            }
        }
        // Same loop condition as in the other overloads: && is evaluated before ||.
        while (closeTo != previousCloseTo || maxCloseTo != previousMaxCloseTo
            && maxCloseTo - closeTo > 1);

        for (int j = closeTo + 1; j <= maxCloseTo; j++)
        {
            if ((xs[j - 1]) < x
                    && (xs[j]) > x)
            {
                closeTo = j - 1;
            }
        }
        index = closeTo;
        // For an x equal to a grid value within DoubleZero, the index of that value is returned.
        if (index + 1 < xs.Length && System.Math.Abs(xs[index + 1] - x) < DoubleZero)
        {
            index++;
        }

        return index;
    }

    /// <summary>
    /// Moves <paramref name="closeTo"/> from its current value, by a sweep up or down,
    /// to the index with <c>xs[closeTo] ≤ x &lt; xs[closeTo + 1]</c> where possible.
    /// </summary>
    public static void GetIndexX(in double[] xs, in double x, ref int closeTo)
    {
        // Starting from the caller's previous index keeps successive monotone queries cheap; when
        // x is below xs[0] the index stops at 0.
        if (xs[closeTo] > x)
        {
            while (xs[closeTo] > x)
            {
                if (closeTo > 0)
                {
                    closeTo--;
                }
                else
                {
                    break;
                }
            }
        }
        else if (xs[closeTo] < x)
        {
            // The upward sweep passes the first sample not below x; stepping back once restores
            // xs[closeTo] ≤ x when that sample is strictly greater.
            while (closeTo < xs.Length - 1 && xs[closeTo] < x)
            {
                closeTo++;
            }

            if (xs[closeTo] > x)
            {
                closeTo--;
            }
        }
    }

    #region Core Calactum

    public static double WaveletCoefficient(double[] y, double[] wavelet, int centralIndex, double step)
    {
        var result = 0d;
        // The wavelet is centred on centralIndex; samples before or after the signal are replaced
        // by the first or last value, holding the edge constant.
        var initial = centralIndex - wavelet.Length / 2;
        // Each of the Length − 1 intervals between consecutive wavelet samples is integrated with
        // both signal and wavelet taken as linear over one step.
        for (var j = 0; j < wavelet.Length - 1; ++j)
        {
            var start = initial + j;
            result += NumericIntegrationForWavelet(start < 0 ? y[0] : start >= y.Length ? y[y.Length - 1] : y[start], start + 1 < 0 ? y[0] : start + 1 >= y.Length ? y[y.Length - 1] : y[start + 1], wavelet[j], wavelet[j + 1], step, 3);
        }
        return result;
    }

    /// <summary>
    /// Samples of the Ricker / Mexican-hat wavelet centred at x = b, covering ±5·a
    /// on a uniform grid of step <paramref name="step"/> (odd number of points):
    ///
    /// ŵ(x) = a^(−3/2) · (1 − ((x − b)/a)²) · exp(−((x − b)/a)²/2).
    ///
    /// </summary>
    public static double[] RickerWavelet(double a, double b, double step)
    {
        // The support of ±5·a spans 10·a; e.g. a = 1 and step = 0.3 give 33.3, rounded up to 34
        // and made odd as 35, so one sample sits exactly at x = b.
        var threshold = 5 * a;
        var numbers = 2 * threshold / step;

        var numberPoints = (int)numbers;
        if (numbers > numberPoints)
        {
            numberPoints++;
        }

        // An odd count keeps a central sample with initialPoint samples on each side.
        if (numberPoints % 2d == 0d)
        {
            numberPoints++;
        }

        var wavelet = new double[numberPoints];
        var initialPoint = (numberPoints - 1) / 2;
        for (var j = 0; j < numberPoints; ++j)
        {
            wavelet[j] = CalculeRickerWaveletValue(a, b, b + (j - initialPoint) * step);
        }
        return wavelet;
    }

    public static double CalculeRickerWaveletValue(double a, double b, double x)
    {
        return System.Math.Pow(a, -1.5) * (1 - System.Math.Pow((x - b) / a, 2))
            * System.Math.Exp(-System.Math.Pow((x - b) / a, 2) / 2);
    }

    private static double NumericIntegrationForWavelet(double y1a, double y1b, double y2a, double y2b, double step, int n)
    {
        var yf = 0d;

        // Each interval is split into n + 1 sub-steps and the product of the two linear pieces is
        // summed by the trapezoid rule; n = 3 gives four sub-steps.
        var dx = step / (n + 1);
        for (var i = 0; i <= n; i++)
        {
            yf += dx *
                (
                Interpolation(0, y1a, step, y1b, i * dx) *
                Interpolation(0, y2a, step, y2b, i * dx) +
                Interpolation(0, y1a, step, y1b, (i + 1) * dx) *
                Interpolation(0, y2a, step, y2b, (i + 1) * dx)
                ) / 2;
        }
        return yf;
    }

    /// <summary>Energy ∫ψ² dx of the continuous Ricker wavelet of scale <paramref name="a"/>: 3√π/(4·a²).</summary>
    public static double RickerWaveletContinuousEnergy(double a)
        => LoGEnergyConstant / (a * a);

    /// <summary>
    /// Scales from <paramref name="aMax"/> down to <paramref name="aMin"/>, each one
    /// <paramref name="ratio"/> times smaller than the previous (at least one scale).
    /// </summary>
    public static double[] LogSpacedDescending(double aMax, double aMin, double ratio)
    {
        // A ratio of 1 or less would never shrink the scale, so the loop below would not end.
        if (ratio <= 1d)
            throw new System.ArgumentOutOfRangeException(nameof(ratio), "A razão entre escalas deve ser > 1.");
        // Bounds given in reverse order are swapped rather than rejected.
        if (aMax < aMin)
        {
            (aMin, aMax) = (aMax, aMin);
        }
        if (aMin <= 0d)
            throw new System.ArgumentOutOfRangeException(nameof(aMin), "As escalas devem ser positivas.");

        var scales = new System.Collections.Generic.List<double>();
        // The tolerance factor keeps aMin itself when repeated division lands a hair below it;
        // e.g. 8, 1 and ratio 2 give 8, 4, 2, 1.
        for (var scale = aMax; scale >= aMin * 0.999999999; scale /= ratio)
        {
            scales.Add(scale);
        }
        if (scales.Count == 0)
        {
            scales.Add(aMax);
        }
        return scales.ToArray();
    }

    /// <summary>
    /// Ricker wavelet transform of <paramref name="y"/> (uniform grid of step <paramref name="step"/>)
    /// at every scale of <paramref name="scales"/>; the result is indexed [scale][point].
    /// The kernel spans ±<paramref name="supportFactor"/>·a and its positive and negative lobes are
    /// rescaled by <see cref="ComputeRickerAlphaBeta"/>; near the edges only the part of the kernel
    /// inside the signal is used. A coefficient is NaN when the raw energy of the kernel used differs
    /// from the continuous energy by more than <paramref name="energyTolerance"/> (relative).
    /// </summary>
    public static double[][] RickerWaveletTransform(double[] y, double[] scales, double step, double supportFactor = 5d, double energyTolerance = 0.12)
    {
        if (y is null)
            throw new System.ArgumentNullException(nameof(y));
        if (scales is null)
            throw new System.ArgumentNullException(nameof(scales));
        if (step <= 0d)
            throw new System.ArgumentOutOfRangeException(nameof(step), "O passo δx deve ser positivo.");

        var length = y.Length;
        var result = new double[scales.Length][];
        for (var s = 0; s < scales.Length; ++s)
        {
            var scale = scales[s];
            var row = new double[length];
            result[s] = row;

            // At least one sample on each side is kept so a very small scale still gives a
            // three-point kernel.
            var halfSupport = (int)System.Math.Ceiling(supportFactor * scale / step);
            if (halfSupport < 1)
                halfSupport = 1;
            var kernelLength = 2 * halfSupport + 1;
            var kernel = new double[kernelLength];
            for (var k = -halfSupport; k <= halfSupport; ++k)
                kernel[k + halfSupport] = CalculeRickerWaveletValue(scale, 0d, k * step);

            var continuousEnergy = RickerWaveletContinuousEnergy(scale);
            // The full kernel is rescaled once per scale and reused for every interior point.
            ComputeRickerAlphaBeta(kernel, 0, kernelLength - 1, step, continuousEnergy, out var alpha, out var beta, out var rawEnergy);
            // A truncated or coarsely sampled kernel whose raw energy strays from the analytic one
            // makes every interior coefficient NaN at this scale.
            var fullKernelValid = System.Math.Abs(rawEnergy - continuousEnergy) <= energyTolerance * continuousEnergy;
            var scaledKernel = new double[kernelLength];
            for (var j = 0; j < kernelLength; ++j)
                scaledKernel[j] = (kernel[j] >= 0d ? alpha : beta) * kernel[j];

            for (var i = 0; i < length; ++i)
            {
                // lo and hi are the kernel offsets that stay inside the signal; near an edge the
                // kernel is cut there and not padded.
                var lo = i - halfSupport < 0 ? -i : -halfSupport;
                var hi = i + halfSupport > length - 1 ? length - 1 - i : halfSupport;
                // Only points where the whole kernel fits use the precomputed scaled kernel.
                if (lo == -halfSupport && hi == halfSupport)
                {
                    if (!fullKernelValid)
                    {
                        row[i] = double.NaN;
                        continue;
                    }
                    var sum = 0d;
                    for (var j = 0; j < kernelLength; ++j)
                        sum += scaledKernel[j] * y[i + j - halfSupport];
                    // Multiplying by the step turns the sum into an approximation of the integral.
                    row[i] = sum * step;
                }
                else
                {
                    // The cut kernel is rescaled on its own so that its retained part again sums
                    // to zero with the continuous energy.
                    ComputeRickerAlphaBeta(kernel, lo + halfSupport, hi + halfSupport, step, continuousEnergy,
                        out var edgeAlpha, out var edgeBeta, out var edgeEnergy);
                    // When too little of the kernel remains inside the signal the coefficient is
                    // NaN and not a biased value.
                    if (System.Math.Abs(edgeEnergy - continuousEnergy) > energyTolerance * continuousEnergy)
                    {
                        row[i] = double.NaN;
                        continue;
                    }
                    var sum = 0d;
                    for (var k = lo; k <= hi; ++k)
                    {
                        var value = kernel[k + halfSupport];
                        sum += (value >= 0d ? edgeAlpha : edgeBeta) * value * y[i + k];
                    }
                    row[i] = sum * step;
                }
            }
        }
        return result;
    }

    /// <summary>Lobe scaling of the kernel samples <paramref name="w"/>[lo..hi]: with
    /// m = Σ_{w≥0} w / Σ_{w&lt;0} w and the step-weighted raw energies E₊, E₋ of the two lobes,
    ///   α = √(eCont / (E₊ + m²·E₋)),  β = −α·m,
    /// so that the rescaled kernel (α on w ≥ 0, β on w &lt; 0) sums to zero and has energy
    /// <paramref name="eCont"/>. <paramref name="rawEnergy"/> = E₊ + E₋. Without a negative
    /// lobe (or without energy) α = β = 1.</summary>
    private static void ComputeRickerAlphaBeta(double[] w, int lo, int hi, double step, double eCont,
        out double alpha, out double beta, out double rawEnergy)
    {
        var positiveSum = 0d;
        var negativeSum = 0d;
        var rawPositiveEnergy = 0d;
        var rawNegativeEnergy = 0d;
        for (var j = lo; j <= hi; ++j)
        {
            var value = w[j];
            if (value >= 0)
            {
                positiveSum += value;
                rawPositiveEnergy += value * value;
            }
            else
            {
                negativeSum += value;
                rawNegativeEnergy += value * value;
            }
        }
        rawPositiveEnergy *= step;
        rawNegativeEnergy *= step;
        rawEnergy = rawPositiveEnergy + rawNegativeEnergy;
        // With no negative lobe the zero-sum ratio cannot be formed, so the kernel is left
        // unscaled.
        if (negativeSum == 0d || rawPositiveEnergy == 0d && rawNegativeEnergy == 0d)
        {
            alpha = 1d;
            beta = 1d;
            return;
        }
        // a is negative, since negativeSum < 0 here, so beta = −alpha·a has the same sign as
        // alpha; Σα·w₊ + β·w₋ = α(P − a·N) = 0.
        var a = positiveSum / negativeSum;
        var target = rawPositiveEnergy + a * a * rawNegativeEnergy;
        // alpha² · (E₊ + a²·E₋) equals eCont, which gives the target energy.
        alpha = target > 0d ? System.Math.Sqrt(eCont / target) : 1d;
        beta = -alpha * a;
    }
    #endregion

    #region Discrete dyadic multiresolution transform (DWT)

    /// <summary>
    /// Low-pass scaling filter h for a wavelet family (Σh = √2, Σh² = 1). The high-pass
    /// detail filter is obtained from the low-pass by the QMF relation
    /// <c>g[n] = (−1)^n · h[L−1−n]</c> (Mallat 1989).
    /// </summary>
    public static double[] GetWaveletScalingFilter(WaveletFamily family, int order)
    {
        switch (family)
        {
            // Haar and Daubechies order 1 return the same array.
            case WaveletFamily.Haar:
                // The shared static arrays are returned by reference, so a caller writing into the
                // result changes the filter for every later call.
                return _haar;
            case WaveletFamily.Daubechies:
                switch (order)
                {
                    case 1: return _haar;
                    case 2: return _db2;
                    case 3: return _db3;
                    case 4: return _db4;
                    case 5: return _db5;
                    case 6: return _db6;
                    case 7: return _db7;
                    case 8: return _db8;
                    case 10: return _db10;
                    default: throw new System.ArgumentException($"Daubechies de ordem {order} não suportada (disponíveis: 1-8, 10).", nameof(order));
                }
            case WaveletFamily.Symlet:
                switch (order)
                {
                    case 4: return _sym4;
                    case 5: return _sym5;
                    case 6: return _sym6;
                    case 8: return _sym8;
                    default: throw new System.ArgumentException($"Symlet de ordem {order} não suportada (disponíveis: 4, 5, 6, 8).", nameof(order));
                }
            case WaveletFamily.Coiflet:
                switch (order)
                {
                    case 1: return _coif1;
                    case 2: return _coif2;
                    case 3: return _coif3;
                    case 4: return _coif4;
                    case 5: return _coif5;
                    default: throw new System.ArgumentException($"Coiflet de ordem {order} não suportada (disponíveis: 1-5).", nameof(order));
                }
            default:
                throw new System.ArgumentException($"Família de wavelet desconhecida: {family}.", nameof(family));
        }
    }

    /// <summary>High-pass (detail) filter from a low-pass scaling filter via
    /// the QMF relation <c>g[n] = (−1)^n · h[L−1−n]</c> (Mallat 1989).</summary>
    public static double[] WaveletDetailFilter(double[] scalingFilter)
    {
        var length = scalingFilter.Length;
        var detail = new double[length];
        for (var n = 0; n < length; ++n)
        {
            // Even n keep the sign, odd n flip it, over the reversed low-pass taps; e.g. Haar (h,
            // h) gives (h, −h).
            detail[n] = ((n & 1) == 0 ? 1d : -1d) * scalingFilter[length - 1 - n];
        }
        return detail;
    }

    /// <summary>One analysis step with periodic (circular) boundary: splits the signal
    /// into approximation and detail coefficients at the next coarser level.</summary>
    public static void DiscreteWaveletStepForward(double[] signal, double[] lowPass, double[] highPass,
        double[] approximation, double[] detail)
    {
        var n = signal.Length;
        var L = lowPass.Length;
        // An odd sample count drops the last sample from the output pairs; the wrap below still
        // reads it through the modulo.
        var half = n / 2;
        for (var k = 0; k < half; ++k)
        {
            var approxSum = 0d;
            var detailSum = 0d;
            var twoK = 2 * k;
            for (var j = 0; j < L; ++j)
            {
                var index = twoK + j;
                // Indices past the end wrap to the start, which treats the signal as periodic.
                if (index >= n)
                    index %= n;
                var value = signal[index];
                approxSum += lowPass[j] * value;
                detailSum += highPass[j] * value;
            }
            approximation[k] = approxSum;
            detail[k] = detailSum;
        }
    }

    /// <summary>
    /// One synthesis (reconstruction) step with periodic boundary, the inverse
    /// of <see cref="DiscreteWaveletStepForward"/>: approximation and detail are spread
    /// one level finer through the filters (h, g) with stride-2 accumulation.
    /// </summary>
    public static void DiscreteWaveletStepInverse(double[] approximation, double[] detail,
        double[] lowPass, double[] highPass, double[] output)
    {
        var half = approximation.Length;
        var n = 2 * half;
        var L = lowPass.Length;
        // The output is cleared first because each coefficient adds into several outputs.
        System.Array.Clear(output, 0, n);
        for (var k = 0; k < half; ++k)
        {
            var approx = approximation[k];
            var det = detail[k];
            var twoK = 2 * k;
            for (var j = 0; j < L; ++j)
            {
                var index = twoK + j;
                if (index >= n)
                    index %= n;
                // Each output sample adds the contributions of every coefficient whose filter
                // reaches it, wrapping at the end as in the forward step.
                output[index] += lowPass[j] * approx + highPass[j] * det;
            }
        }
    }

    /// <summary>
    /// Multilevel dyadic DWT. Result: [approx, detailCoarsest, ..., detailFinest]; element 0 is the approximation at the coarsest level.
    /// </summary>
    public static double[][] WaveletDecompose(double[] signal, double[] lowPass, double[] highPass, int levels)
    {
        // Details are stored from the end backwards, so the finest level lands last and the
        // coarsest first, next to the approximation.
        var coefficients = new double[levels + 1][];
        var current = signal;
        for (var level = 0; level < levels; ++level)
        {
            // Each level halves the length with integer division, so lengths that are not a
            // multiple of 2^levels lose samples.
            var half = current.Length / 2;
            var approximation = new double[half];
            var detail = new double[half];
            DiscreteWaveletStepForward(current, lowPass, highPass, approximation, detail);
            coefficients[levels - level] = detail;
            current = approximation;
        }
        coefficients[0] = current;
        return coefficients;
    }

    /// <summary>
    /// Reconstructs a signal from its multilevel decomposition by iterative synthesis
    /// (<see cref="DiscreteWaveletStepInverse"/>), from the coarsest level to the finest.
    /// </summary>
    public static double[] WaveletReconstruct(double[][] coefficients, double[] lowPass, double[] highPass)
    {
        var approximation = coefficients[0];
        // coefficients[level] must have the same length as the current approximation; the output
        // doubles each level.
        for (var level = 1; level < coefficients.Length; ++level)
        {
            var detail = coefficients[level];
            var reconstructed = new double[2 * approximation.Length];
            DiscreteWaveletStepInverse(approximation, detail, lowPass, highPass, reconstructed);
            approximation = reconstructed;
        }
        return approximation;
    }

    /// <summary>Soft-thresholding: Z(x) = sign(x)·max(|x| − λ, 0).</summary>
    public static double SoftThreshold(double value, double threshold)
    {
        var magnitude = System.Math.Abs(value) - threshold;
        if (magnitude <= 0d)
        {
            return 0d;
        }

        return value < 0d ? -magnitude : magnitude;
    }

    /// <summary>Hard-thresholding: retains the coefficient only if |value| ≥ threshold (Donoho &amp; Johnstone 1994).</summary>
    public static double HardThreshold(double value, double threshold)
        => System.Math.Abs(value) < threshold ? 0d : value;

    /// <summary>Robust (MAD) noise estimate of a signal from its detail coefficients
    /// (Donoho &amp; Johnstone 1994): σ̂ = med|D|/0.6745.</summary>
    public static double EstimateNoiseStandardDeviation(double[] detailCoefficients)
    {
        // An empty detail array yields a noise estimate of zero.
        if (detailCoefficients.Length == 0)
        {
            return 0d;
        }

        // The absolute values are copied because Median sorts its argument in place.
        var absolute = new double[detailCoefficients.Length];
        for (var i = 0; i < detailCoefficients.Length; ++i)
        {
            absolute[i] = System.Math.Abs(detailCoefficients[i]);
        }
        return Median(absolute) / MadToSigma;
    }

    /// <summary>Universal threshold (Donoho &amp; Johnstone 1994): λ = σ · √(2 ln L).</summary>
    public static double UniversalThreshold(double sigma, int length)
        => length < 2 ? 0d : sigma * System.Math.Sqrt(2d * System.Math.Log(length));

    /// <summary>Maximum number of decomposition levels (greatest integer n such that 2ⁿ ≤ L).</summary>
    public static int MaxWaveletLevels(int length)
    {
        var levels = 0;
        // E.g. a length of 1000 gives 9 levels, since 2^10 = 1024 exceeds it.
        while ((1 << (levels + 1)) <= length)
        {
            ++levels;
        }
        return levels;
    }

    /// <summary>Median of <paramref name="values"/> (sorted in place); midpoint average for even count.</summary>
    public static double Median(double[] values)
    {
        // Sorting changes the caller's array; an empty array makes middle − 1 negative and throws.
        System.Array.Sort(values);
        var count = values.Length;
        var middle = count / 2;
        return (count & 1) == 1 ? values[middle] : (values[middle - 1] + values[middle]) / 2d;
    }

    /// <summary>Median or 0.0 when empty (defensive variant for guarded call sites).</summary>
    public static double MedianOrZeroWhenEmpty(double[] values)
        => values.Length == 0 ? 0d : Median(values);

    #endregion

    #region Features Finders

    /// <summary>Solves a symmetric banded linear system by banded Cholesky factorisation in
    /// O(n · p²) (p = number of super-diagonals). <paramref name="diagonal"/> and
    /// <paramref name="superDiagonals"/> (element <c>[k]</c> is the A[i][i+k+1] array) are copied,
    /// so the inputs are never modified.</summary>
    public static double[] SolveSymmetricBanded(double[] diagonal, double[][] superDiagonals, double[] rhs)
    {
        var length = diagonal.Length;
        var bandwidth = superDiagonals.Length;
        // The inputs are cloned so the factorisation can overwrite the copies.
        var lowerDiagonal = (double[])diagonal.Clone();
        var lowerBands = new double[bandwidth][];
        for (var k = 0; k < bandwidth; ++k)
        {
            lowerBands[k] = (double[])superDiagonals[k].Clone();
        }

        // Banded Cholesky A = L·Lᵀ, overwriting the lowerDiagonal / lowerBands.
        for (var i = 0; i < length; ++i)
        {
            var pivot = lowerDiagonal[i];
            for (var k = 1; k <= bandwidth; ++k)
            {
                var j = i - k;
                if (j < 0)
                {
                    break;
                }
                var lower = lowerBands[k - 1][j];
                pivot -= lower * lower;
            }
            // A non-positive pivot means the matrix is not positive definite; the square root
            // below needs pivot > 0.
            if (pivot <= 0d)
            {
                throw new System.InvalidOperationException("Matriz não é positiva-definida (Cholesky em banda).");
            }
            var lIi = System.Math.Sqrt(pivot);
            lowerDiagonal[i] = lIi;
            var innerBound = System.Math.Min(bandwidth, length - 1 - i);

            for (var k = 1; k <= innerBound; ++k)
            {
                var row = i + k;
                var value = lowerBands[k - 1][i];
                for (var m = 1; m <= bandwidth; ++m)
                {
                    var j = i - m;
                    if (j < 0)
                    {
                        break;
                    }
                    // delta is the distance from the eliminated row j to row; terms farther than
                    // the bandwidth are zero in L and are skipped.
                    var delta = row - j;
                    if (delta <= bandwidth)
                    {
                        value -= lowerBands[m - 1][j] * lowerBands[delta - 1][j];
                    }
                }
                // lowerBands[k − 1][i] now holds L[i + k][i], the same layout as the input
                // super-diagonals.
                lowerBands[k - 1][i] = value / lIi;
            }
        }

        var x = (double[])rhs.Clone();

        // Forward substitution L·y = b
        for (var i = 0; i < length; ++i)
        {
            var value = x[i];
            for (var k = 1; k <= bandwidth; ++k)
            {
                var j = i - k;
                if (j < 0)
                {
                    break;
                }
                // lowerBands[k − 1][j] is L[i][j] with i − j = k.
                value -= lowerBands[k - 1][j] * x[j];
            }
            x[i] = value / lowerDiagonal[i];
        }

        // Backward substitution Lᵀ·x = y
        for (var i = length - 1; i >= 0; --i)
        {
            var value = x[i];
            var innerBound = System.Math.Min(bandwidth, length - 1 - i);
            for (var k = 1; k <= innerBound; ++k)
            {
                // The transpose uses the same stored values read along the column: L[i + k][i].
                value -= lowerBands[k - 1][i] * x[i + k];
            }
            x[i] = value / lowerDiagonal[i];
        }

        return x;
    }

    private static readonly double DoubleZero = 1e-12;

    #endregion

    #region Whittaker & Eilers Smoothing

    /// <summary>
    /// Bands of the difference penalty DᵀD (D = difference matrix of order
    /// <paramref name="order"/>) on a uniform, unit-spaced grid: <c>Diagonal</c> is the
    /// main diagonal and <c>Bands[k - 1][j]</c> the k-th super-diagonal starting at row
    /// <c>j</c>. Computed analytically in O(n).
    /// </summary>
    public static (double[] Diagonal, double[][] Bands) DifferencePenaltyBand(int length, int order = 2)
    {
        var diagonal = new double[length];
        var bands = new double[order][];
        for (var k = 1; k <= order; ++k)
            bands[k - 1] = new double[System.Math.Max(length - k, 0)];

        // lastRow is the last row of D; with fewer than order + 1 points D has no rows, so the
        // penalty is all zeros.
        var lastRow = length - order - 1;
        if (lastRow < 0)
            return (diagonal, bands);

        var stencil = new double[order + 1];
        var binomial = 1L;
        for (var j = 0; j <= order; ++j)
        {
            stencil[j] = ((j & 1) == 0 ? 1d : -1d) * binomial;
            // The binomial is updated after use, so stencil holds (−1)^j·C(order, j); e.g. order 2
            // gives 1, −2, 1.
            binomial = binomial * (order - j) / (j + 1);   // C(order, j + 1)
        }

        for (var i = 0; i < length; ++i)
        {
            for (var k = 0; k <= order; ++k)
            {
                var j = i + k;
                if (j >= length)
                    break;

                // Sums only over rows m of D that contain both columns i and i + k; for order 2
                // the diagonal is 1, 5, 6, …, 6, 5, 1.
                var low = System.Math.Max(0, i - lastRow);
                var high = System.Math.Min(order - k, i);
                var value = 0d;
                for (var m = low; m <= high; ++m)
                    value += stencil[m] * stencil[m + k];

                if (k == 0)
                    diagonal[i] = value;
                else
                    bands[k - 1][i] = value;
            }
        }
        return (diagonal, bands);
    }

    /// <summary>
    /// Whittaker &amp; Eilers smoothing: minimises Σ wᵢ(yᵢ − zᵢ)² + λ‖D_order·z‖² by the
    /// banded normal equations (W + λ·DᵀD)·z = W·y. <paramref name="weights"/>
    /// = null means unit weights. O(n).
    /// </summary>
    public static double[] WhittakerSmooth(double[] y, double[] weights, double lambda, int order = 2)
    {
        var length = y.Length;
        var (penaltyDiagonal, penaltyBands) = DifferencePenaltyBand(length, order);
        var bandwidth = penaltyBands.Length;
        var diagonal = new double[length];
        var rhs = new double[length];
        for (var i = 0; i < length; ++i)
        {
            var weight = weights == null ? 1d : weights[i];
            // The penalty is scaled by lambda here; the weights add only to the diagonal.
            diagonal[i] = weight + lambda * penaltyDiagonal[i];
            rhs[i] = weight * y[i];
        }
        var bands = new double[bandwidth][];
        for (var k = 0; k < bandwidth; ++k)
        {
            var penaltyBand = penaltyBands[k];
            var band = new double[penaltyBand.Length];
            for (var j = 0; j < penaltyBand.Length; ++j)
                band[j] = lambda * penaltyBand[j];
            bands[k] = band;
        }
        return SolveSymmetricBanded(diagonal, bands, rhs);
    }

    /// <summary>Poisson deviance D(y, μ) = 2·Σ [μᵢ − yᵢ·ln μᵢ] (term yᵢ·ln μᵢ dropped when yᵢ ≤ 0).</summary>
    public static double PoissonDeviance(double[] y, double[] mu)
    {
        var sum = 0d;
        for (var i = 0; i < y.Length; ++i)
        {
            // mu must be positive wherever y is positive, or the logarithm is −∞ or NaN.
            sum += mu[i] - (y[i] > 0d ? y[i] * System.Math.Log(mu[i]) : 0d);
        }
        return 2d * sum;
    }

    /// <summary>Quadratic form vᵀA·v for a symmetric banded A given by
    /// <paramref name="diagonal"/> and super-diagonals <paramref name="superDiagonals"/>.</summary>
    public static double BandQuadraticForm(double[] diagonal, double[][] superDiagonals, double[] v)
    {
        var total = 0d;
        for (var i = 0; i < diagonal.Length; ++i)
            total += diagonal[i] * v[i] * v[i];
        for (var k = 0; k < superDiagonals.Length; ++k)
        {
            var band = superDiagonals[k];
            var offset = k + 1;
            for (var j = 0; j < band.Length; ++j)
                total += 2d * band[j] * v[j] * v[j + offset];
        }
        return total;
    }

    #endregion

    #region Eilers & Marx P-spline machinery

    /// <summary>Number of B-spline basis functions for <paramref name="segments"/> equal segments
    /// of degree <paramref name="degree"/> (Eilers &amp; Marx 1996).</summary>
    public static int BSplineBasisCount(int segments, int degree) => segments + degree;

    /// <summary>
    /// Evaluates, at a single abscissa <paramref name="u"/>, the <paramref name="degree"/>+1
    /// B-spline basis functions that can be non-zero there, by the Cox-de Boor recursion over
    /// the equidistant knot sequence t_i = xMin + i·knotSpacing. The knot span is clamped
    /// into [0, segments − 1].
    /// </summary>
    /// <param name="basis">Output, length at least degree+1,
    /// <c>basis[j]</c> = basis function <c>firstIndex + j</c>.</param>
    public static void EvaluateBSplineNonZero(double u, double xMin, double knotSpacing,
        int segments, int degree, double[] basis, out int firstIndex)
    {
        // Abscissae outside the range fall into the first or last span, extrapolating the end
        // polynomials.
        var span = (int)System.Math.Floor((u - xMin) / knotSpacing);
        if (span < 0)
            span = 0;
        else if (span > segments - 1)
            span = segments - 1;

        var tSpan = span + degree;      // basis functions non-zero on this span are indices span … span+degree
        firstIndex = span;
        basis[0] = 1d;
        for (var j = 1; j <= degree; ++j)
        {
            var saved = 0d;
            for (var r = 0; r < j; ++r)
            {
                var right = xMin + (tSpan + r + 1 - degree) * knotSpacing - u;
                var left = u - (xMin + (tSpan - (j - r) + 1 - degree) * knotSpacing);
                // right + left is the knot distance (j)·knotSpacing, which is never zero on an
                // equidistant grid with positive spacing.
                var term = basis[r] / (right + left);
                basis[r] = saved + right * term;
                saved = left * term;
            }
            basis[j] = saved;
        }
    }

    /// <summary>
    /// L-curve corner: finds the pair of consecutive (<paramref name="phi"/>, <paramref name="psi"/>)
    /// points that lie closest together and returns the mean of their two λ values.
    /// </summary>
    public static double LCurveCorner(double[] lambdas, double[] phi, double[] psi)
    {
        var best = 0;
        var bestScore = double.MaxValue;
        // With fewer than two lambdas the loop does not run and the call reads lambdas[1], which
        // must exist.
        for (var i = 0; i < lambdas.Length - 1; ++i)
        {
            var dx = phi[i + 1] - phi[i];
            var dy = psi[i + 1] - psi[i];
            var score = dx * dx + dy * dy;
            if (score < bestScore)
            {
                bestScore = score;
                best = i;
            }
        }
        return 0.5 * (lambdas[best] + lambdas[best + 1]);
    }
    #endregion

    #region Banded inverse (selected inversion)

    /// <summary>
    /// Band of the inverse of a symmetric banded matrix: LDLᵀ factorisation (L unit lower
    /// triangular) followed by selected inversion restricted to the same bandwidth p.
    /// Cost O(n·p²) where p = number of super-diagonals.
    /// </summary>
    public static (double[] DiagonalInv, double[][] UpperBandsInv) BandedSelectedInverse(
        double[] diagonal, double[][] superDiagonals)
    {
        var n = diagonal.Length;
        var p = superDiagonals.Length;
        var d = new double[n];
        var u = new double[p][];
        for (var k = 0; k < p; ++k)
            u[k] = new double[superDiagonals[k].Length];

        for (var i = 0; i < n; ++i)
        {
            var pivot = diagonal[i];
            for (var k = 1; k <= p; ++k)
            {
                var j = i - k;
                if (j < 0)
                    break;
                var l = u[k - 1][j];
                pivot -= l * l * d[j];
            }
            // Only an exact zero pivot is rejected; LDLᵀ accepts indefinite matrices.
            if (pivot == 0d)
                throw new System.InvalidOperationException("Matriz singular na fatoração LDLᵀ em banda.");
            d[i] = pivot;

            var innerBound = System.Math.Min(i + p, n - 1);
            for (var k = i + 1; k <= innerBound; ++k)
            {
                // value starts from A[i][k], stored as superDiagonals[k − i − 1][i].
                var value = superDiagonals[k - i - 1][i];
                for (var m = 1; m <= p; ++m)
                {
                    var j = i - m;
                    if (j < 0)
                        break;
                    var q = k - j;
                    if (q <= p)
                        value -= u[q - 1][j] * u[m - 1][j] * d[j];
                }
                // u[k − i − 1][i] holds L[k][i], the unit lower factor below the diagonal.
                u[k - i - 1][i] = value / pivot;
            }
        }

        // Selected inversion: Z = A⁻¹ on the band only.
        var sDiag = new double[n];
        var sUp = new double[p][];
        for (var k = 0; k < p; ++k)
            sUp[k] = new double[superDiagonals[k].Length];

        // Rows are filled from the last one up, so every entry Z[l][j] with l > i that the
        // recurrence reads is already stored.
        for (var i = n - 1; i >= 0; --i)
        {
            var innerBound = System.Math.Min(p, n - 1 - i);
            // Within a row columns go from far to near, so Z[i][i] is computed after the
            // off-diagonal entries of its own row it depends on.
            for (var k = innerBound; k >= 0; --k)
            {
                var j = i + k;
                var value = k == 0 ? 1d / d[i] : 0d;
                for (var m = 1; m <= innerBound; ++m)
                {
                    var l = i + m;
                    var umi = u[m - 1][i];
                    // For m ≥ k, l and j both lie inside the band of a later row;
                    // SelectedInverseEntry maps the pair to the symmetric stored entry.
                    value -= umi * SelectedInverseEntry(sDiag, sUp, l, j);
                }
                if (k == 0)
                    sDiag[i] = value;
                else
                    sUp[k - 1][i] = value;
            }
        }
        return (sDiag, sUp);
    }

    /// <summary>
    /// The stored bands keep only the upper half, so (a, b) is read as (min, max) with offset |a −
    /// b|.
    /// </summary>
    private static double SelectedInverseEntry(double[] sDiag, double[][] sSup, int a, int b)
    {
        var i = a < b ? a : b;
        var k = a < b ? b - a : a - b;
        return k == 0 ? sDiag[i] : sSup[k - 1][i];
    }

    #endregion

    #region Savitzky-Golay filter

    /// <summary>
    /// Solves a dense linear system A·x = b by Gaussian elimination with partial pivoting.
    /// Used for the small (degree+1)×(degree+1) least-squares systems of
    /// <see cref="SavitzkyGolayWeights"/>. The inputs are copied, so neither is modified.
    /// </summary>
    public static double[] SolveDenseLinearSystem(double[,] a, double[] b)
    {
        var n = b.Length;
        var matrix = (double[,])a.Clone();
        var vector = (double[])b.Clone();
        for (var col = 0; col < n; ++col)
        {
            // Partial pivoting improves stability for higher polynomial degrees.
            var pivot = col;
            var pivotAbs = System.Math.Abs(matrix[col, col]);
            for (var row = col + 1; row < n; ++row)
            {
                var rowAbs = System.Math.Abs(matrix[row, col]);
                if (rowAbs > pivotAbs)
                {
                    pivotAbs = rowAbs;
                    pivot = row;
                }
            }
            // An exact zero in the pivot column means the system is singular.
            if (pivotAbs == 0d)
                throw new System.InvalidOperationException("Sistema linear singular (Gauss denso).");
            if (pivot != col)
            {
                for (var k = col; k < n; ++k)
                {
                    (matrix[col, k], matrix[pivot, k]) = (matrix[pivot, k], matrix[col, k]);
                }
                (vector[col], vector[pivot]) = (vector[pivot], vector[col]);
            }

            var diag = matrix[col, col];
            for (var row = col + 1; row < n; ++row)
            {
                var factor = matrix[row, col] / diag;
                // Rows with a zero in the pivot column need no update.
                if (factor == 0d)
                    continue;
                for (var k = col; k < n; ++k)
                {
                    matrix[row, k] -= factor * matrix[col, k];
                }
                vector[row] -= factor * vector[col];
            }
        }

        for (var row = n - 1; row >= 0; --row)
        {
            var value = vector[row];
            for (var col = row + 1; col < n; ++col)
            {
                value -= matrix[row, col] * vector[col];
            }
            // Back substitution overwrites vector in place, reading only entries already solved
            // below row.
            vector[row] = value / matrix[row, row];
        }
        return vector;
    }

    /// <summary>
    /// Savitzky-Golay weights w that evaluate (or differentiate, order
    /// <paramref name="derivativeOrder"/>) at position <paramref name="offset"/> the
    /// least-squares polynomial of degree <paramref name="polynomialOrder"/> fitted over a
    /// centred window of 2·halfWindow+1 points with grid step <paramref name="step"/>.
    /// </summary>
    public static double[] SavitzkyGolayWeights(int halfWindow, int polynomialOrder,
        int derivativeOrder = 0, double offset = 0d, double step = 1d)
    {
        if (halfWindow < 1)
            throw new System.ArgumentOutOfRangeException(nameof(halfWindow), "A meia-janela deve ser ≥ 1.");
        if (polynomialOrder < 0)
            throw new System.ArgumentOutOfRangeException(nameof(polynomialOrder), "O grau do polinômio deve ser ≥ 0.");
        // A degree above 2·halfWindow would leave more unknowns than window points and a singular
        // normal matrix.
        if (polynomialOrder > 2 * halfWindow)
            throw new System.ArgumentException("O grau do polinômio deve ser ≤ 2·halfWindow (n < 2m+1).", nameof(polynomialOrder));
        if (derivativeOrder < 0 || derivativeOrder > polynomialOrder)
            throw new System.ArgumentOutOfRangeException(nameof(derivativeOrder), "A ordem da derivada deve estar em [0, grau].");
        if (step <= 0d)
            throw new System.ArgumentOutOfRangeException(nameof(step), "O passo deve ser positivo.");

        var half = halfWindow;
        var degree = polynomialOrder;
        var terms = degree + 1;
        var derivative = derivativeOrder;

        // Σ_{j ∈ window} j^p for p = 0 .. 2·degree
        var powerSums = new double[2 * degree + 1];
        // The window abscissae are the integers −half … half; step enters only in the derivative
        // scale below.
        for (var j = -half; j <= half; ++j)
        {
            var power = 1d;
            for (var p = 0; p <= 2 * degree; ++p)
            {
                powerSums[p] += power;
                power *= j;
            }
        }

        // Normal-equations matrix M[a, b] = Σ_j j^(a+b)
        var matrix = new double[terms, terms];
        for (var a = 0; a < terms; ++a)
            for (var b = 0; b < terms; ++b)
                matrix[a, b] = powerSums[a + b];

        // Right-hand side: derivative of order `derivative` of the monomials x^l at the evaluation point
        var rhs = new double[terms];
        // Row index holds dⁿ/dxⁿ of x^index at offset, i.e. index!/(index − n)!·offset^(index −
        // n); lower powers differentiate to zero.
        for (var index = derivative; index < terms; ++index)
        {
            var factor = 1d;
            for (var k = 0; k < derivative; ++k)
                factor *= index - k;
            // Math.Pow(0, 0) is 1, so at offset 0 only the row index = derivative is non-zero.
            rhs[index] = factor * System.Math.Pow(offset, index - derivative);
        }

        var coefficients = SolveDenseLinearSystem(matrix, rhs);

        var w = new double[2 * half + 1];
        // Derivatives are taken per grid index, so dividing by step^order converts them to per
        // unit of x.
        var scale = derivativeOrder == 0 ? 1d : 1d / System.Math.Pow(step, derivativeOrder);
        for (var j = -half; j <= half; ++j)
        {
            var value = 0d;
            var power = 1d;
            for (var r = 0; r < terms; ++r)
            {
                value += coefficients[r] * power;
                power *= j;
            }
            w[j + half] = value * scale;
        }
        return w;
    }

    /// <summary>
    /// Sliding-window Savitzky-Golay smoothing/derivative: convolution of <paramref name="y"/>
    /// with <see cref="SavitzkyGolayWeights"/> per point; the first and last halfWindow points
    /// are evaluated on the polynomial fitted over the first or last full window.
    /// </summary>
    public static double[] SavitzkyGolaySmooth(double[] y, int windowLength, int polynomialOrder,
        int derivativeOrder = 0, double step = 1d)
    {
        if (y is null)
            throw new System.ArgumentNullException(nameof(y));
        if (windowLength < 3)
            throw new System.ArgumentOutOfRangeException(nameof(windowLength), "A janela deve ter ≥ 3 pontos.");
        if ((windowLength & 1) == 0)
            throw new System.ArgumentException("A janela deve ter um número ímpar de pontos (2m+1).", nameof(windowLength));
        if (polynomialOrder >= windowLength)
            throw new System.ArgumentException("O grau do polinômio deve ser menor que a janela.", nameof(polynomialOrder));
        if (polynomialOrder < derivativeOrder)
            throw new System.ArgumentException("O grau do polinômio deve ser ≥ ordem da derivada.", nameof(polynomialOrder));

        var length = y.Length;
        // The edges reuse the first and last full windows, so the signal must hold at least one
        // window.
        if (length < windowLength)
            throw new System.ArgumentException("O sinal é mais curto que a janela.", nameof(y));

        var halfWindow = windowLength / 2;
        var smoothed = new double[length];

        // Interior: smoothed[i] = Σₖ y[i + k]·h[k], k ∈ [-halfWindow, halfWindow].
        var interiorWeights = SavitzkyGolayWeights(halfWindow, polynomialOrder, derivativeOrder, 0d, step);
        for (var i = halfWindow; i < length - halfWindow; ++i)
        {
            var acc = 0d;
            for (var k = -halfWindow; k <= halfWindow; ++k)
            {
                acc += interiorWeights[k + halfWindow] * y[i + k];
            }
            smoothed[i] = acc;
        }

        // Boundary points: the polynomial fitted over the nearest full window is
        // evaluated/differentiated at the point itself.
        for (var i = 0; i < halfWindow; ++i)
        {
            // Left edge
            var leftWeights = SavitzkyGolayWeights(halfWindow, polynomialOrder, derivativeOrder, i - halfWindow, step);
            var leftSum = 0d;
            for (var j = 0; j < windowLength; ++j)
            {
                leftSum += leftWeights[j] * y[j];
            }
            smoothed[i] = leftSum;

            // Right edge
            var rightWeights = SavitzkyGolayWeights(halfWindow, polynomialOrder, derivativeOrder, halfWindow - i, step);
            var rightSum = 0d;
            var start = length - windowLength;
            for (var j = 0; j < windowLength; ++j)
            {
                rightSum += rightWeights[j] * y[start + j];
            }
            smoothed[length - 1 - i] = rightSum;
        }

        return smoothed;
    }

    #endregion

    #region Peak detection (local maxima)

    /// <summary>Discrete local maxima / minima finders.</summary>
    public static int[] FindLocalMaxima(double[] values, double threshold)
    {
        var indexes = new System.Collections.Generic.List<int>();
        var count = values.Length;
        for (var i = 0; i < count; ++i)
        {
            var value = values[i];
            // NaN values and values not above the threshold are never reported; a NaN neighbour
            // counts as −∞.
            if (double.IsNaN(value) || value <= threshold)
                continue;
            var left = i > 0 ? values[i - 1] : double.NegativeInfinity;
            var right = i < count - 1 ? values[i + 1] : double.NegativeInfinity;
            if (double.IsNaN(left))
                left = double.NegativeInfinity;
            if (double.IsNaN(right))
                right = double.NegativeInfinity;
            // Strict comparison on both sides means flat-topped peaks of equal samples are not
            // reported; the end samples need only beat their single neighbour.
            if (value > left && value > right)
                indexes.Add(i);
        }
        return indexes.ToArray();
    }

    public static int[] FindLocalMinima(double[] values, double threshold)
    {
        var indexes = new System.Collections.Generic.List<int>();
        var count = values.Length;
        for (var i = 0; i < count; ++i)
        {
            var value = values[i];
            if (double.IsNaN(value) || value >= threshold)
                continue;
            var left = i > 0 ? values[i - 1] : double.PositiveInfinity;
            var right = i < count - 1 ? values[i + 1] : double.PositiveInfinity;
            if (double.IsNaN(left))
                left = double.PositiveInfinity;
            if (double.IsNaN(right))
                right = double.PositiveInfinity;
            // Strict comparison: plateaus of equal minima are skipped; ends need only beat their
            // one neighbour.
            if (value < left && value < right)
                indexes.Add(i);
        }
        return indexes.ToArray();
    }

    public static int[] FindDownwardZeroCrossings(double[] values)
    {
        var indexes = new System.Collections.Generic.List<int>();
        for (var i = 0; i + 1 < values.Length; ++i)
        {
            var a = values[i];
            var b = values[i + 1];
            // The index returned is the last positive sample; a run that lands exactly on zero
            // counts as one crossing.
            if (!double.IsNaN(a) && !double.IsNaN(b) && a > 0d && b <= 0d)
                indexes.Add(i);
        }
        return indexes.ToArray();
    }

    /// <summary>Offset in [−½, +½] of the vertex within a three-point neighbourhood:
    /// parabola through (−h, yl), (0, yc), (+h, yr),
    /// vertex = (yl − yr) / (2·(yl − 2·yc + yr)), clamped to the bracket.</summary>
    public static double ParabolicVertexOffset(double yLeft, double yCenter, double yRight)
    {
        var denominator = yLeft - (2 * yCenter) + yRight;
        // Three collinear points have no vertex; offset 0 keeps the centre sample.
        if (denominator == 0d)
            return 0d;
        // The result is in units of the sample spacing; e.g. 1, 3, 2 gives −1/(2·−3) ≈ 0.17 toward
        // the right.
        var offset = (yLeft - yRight) / (2d * denominator);
        if (offset > 0.5)
            offset = 0.5;
        else if (offset < -0.5)
            offset = -0.5;
        return offset;
    }
    #endregion

    #region Interpolations

    /// <summary>
    /// Creates an array of <paramref name="count"/> evenly-spaced values from
    /// <paramref name="start"/> to <paramref name="end"/> (inclusive).
    /// </summary>
    public static double[] Linspace(double start, double end, int count)
    {
        if (count < 2)
            throw new System.ArgumentOutOfRangeException(nameof(count), "São necessários ao menos 2 pontos.");

        var result = new double[count];
        // E.g. 0 to 1 with 5 points gives step 0.25.
        var step = (end - start) / (count - 1);
        for (int i = 0; i < count; i++)
            result[i] = start + step * i;

        // Guarantee exact endpoints (avoid accumulated rounding error).
        result[count - 1] = end;
        return result;
    }

    /// <summary>
    /// Linearly interpolates the known points (<paramref name="xKnown"/>, 
    /// <paramref name="yKnown"/>) — whose abscissae must be sorted in
    /// strictly increasing order — at each value in <paramref name="xQuery"/>.
    /// </summary>
    public static double[] LinearInterpolate(double[] xKnown, double[] yKnown, double[] xQuery)
    {
        if (xKnown is null) throw new System.ArgumentNullException(nameof(xKnown));
        if (yKnown is null) throw new System.ArgumentNullException(nameof(yKnown));
        if (xQuery is null) throw new System.ArgumentNullException(nameof(xQuery));
        if (xKnown.Length != yKnown.Length)
            throw new System.ArgumentException("xKnown e yKnown devem ter o mesmo tamanho.");
        if (xKnown.Length < 2)
            throw new System.ArgumentException("São necessários ao menos 2 pontos conhecidos.", nameof(xKnown));

        var result = new double[xQuery.Length];
        int segment = 0;

        for (int q = 0; q < xQuery.Length; q++)
        {
            double x = xQuery[q];

            // Queries outside the known range are clamped to the end values, never extrapolated.
            if (x <= xKnown[0])
            {
                result[q] = yKnown[0];
            }
            else if (x >= xKnown[xKnown.Length - 1])
            {
                result[q] = yKnown[yKnown.Length - 1];
            }
            else
            {
                // Advance the segment index. A lower query resets the scan.
                if (x < xKnown[segment])
                    segment = 0;

                // The loop stops on the segment with x0 < x ≤ x1, since the clamps above exclude
                // both ends.
                while (segment < xKnown.Length - 1 && xKnown[segment + 1] < x)
                    segment++;

                double x0 = xKnown[segment];
                double x1 = xKnown[segment + 1];
                double t = (x - x0) / (x1 - x0);
                result[q] = yKnown[segment] + t * (yKnown[segment + 1] - yKnown[segment]);
            }
        }

        return result;
    }

    #endregion
    #endregion
    #endregion

    #region Orthogonal Wavelet Filter Banks

    /// <summary>Haar (Daubechies order 1): h = (1/√2, 1/√2).</summary>
    private static readonly double[] _haar = { 0.7071067811865476, 0.7071067811865476 };

    // Daubechies orders 2-8 and 10 low-pass filters.
    private static readonly double[] _db2 = { -0.12940952255126037, 0.2241438680420134, 0.8365163037378079, 0.48296291314453416 };
    private static readonly double[] _db3 = { 0.03522629188570953, -0.08544127388202666, -0.13501102001025458, 0.45987750211849154, 0.8068915093110925, 0.33267055295008263 };
    private static readonly double[] _db4 = { -0.010597401785069032, 0.0328830116668852, 0.030841381835560764, -0.18703481171909309, -0.027983769416859854, 0.6308807679298589, 0.7148465705529157, 0.2303778133088965 };
    private static readonly double[] _db5 = { 0.0033357252854737712, -0.012580751999081999, -0.006241490212798274, 0.07757149384004572, -0.032244869584638375, -0.24229488706638203, 0.13842814590132074, 0.7243085284377729, 0.6038292697971896, 0.16010239797419293 };
    private static readonly double[] _db6 = { -0.0010773010853084796, 0.004777257510945511, 0.0005538422011614961, -0.03158203931748603, 0.027522865530305727, 0.09750160558732304, -0.12976686756726194, -0.22626469396543983, 0.31525035170919763, 0.7511339080210954, 0.49462389039845306, 0.11154074335010947 };
    private static readonly double[] _db7 = { 0.00035371379997452024, -0.0018016407040474908, 0.0004295779729213665, 0.01255099855609984, -0.01657454163066688, -0.03802993693501441, 0.08061260915108308, 0.07130921926683026, -0.22403618499387498, -0.14390600392856498, 0.4697822874051931, 0.7291320908462351, 0.3965393194819173, 0.07785205408500918 };
    private static readonly double[] _db8 = { -0.00011747678412476953, 0.0006754494064505693, -0.00039174037337694705, -0.004870352993451574, 0.008746094047405777, 0.013981027917398282, -0.044088253930794755, -0.017369301001807547, 0.12874742662047847, 0.0004724845739132828, -0.2840155429615469, -0.015829105256349306, 0.5853546836542067, 0.6756307362972898, 0.31287159091429995, 0.05441584224310401 };
    private static readonly double[] _db10 = { -1.3264202894521244e-05, 9.358867032006959e-05, -0.00011646685512928545, -0.0006858566949597116, 0.001992405295185056, 0.001395351747052901, -0.010733175483330575, 0.0036065535669561697, 0.033212674059341, -0.029457536821875813, -0.07139414716639708, 0.09305736460357235, 0.12736934033579325, -0.19594627437737705, -0.24984642432731538, 0.2811723436605775, 0.6884590394536035, 0.5272011889317256, 0.1881768000776915, 0.026670057900555554 };

    // Symlet orders 4, 5, 6, 8 low-pass filters (least-asymmetric family).
    //   sym4: 8 taps
    //   sym5: 10 taps
    //   sym6: 12 taps
    //   sym8: 16 taps
    private static readonly double[] _sym4 = { -0.07576571478927333, -0.02963552764599851, 0.49761866763201545, 0.8037387518059161, 0.29785779560527736, -0.09921954357684722, -0.012603967262037833, 0.0322231006040427 };
    private static readonly double[] _sym5 = { 0.027333068345077982, 0.029519490925774643, -0.039134249302383094, 0.1993975339773936, 0.7234076904024206, 0.6339789634582119, 0.01660210576452232, -0.17532808990845047, -0.021101834024758855, 0.019538882735286728 };
    private static readonly double[] _sym6 = { 0.015404109327027373, 0.0034907120842174702, -0.11799011114819057, -0.048311742585633, 0.4910559419267466, 0.787641141030194, 0.3379294217276218, -0.07263752278646252, -0.021060292512300564, 0.04472490177066578, 0.0017677118642428036, -0.007800708325034148 };
    private static readonly double[] _sym8 = { -0.0033824159510061256, -0.0005421323317911481, 0.03169508781149298, 0.007607487324917605, -0.1432942383508097, -0.061273359067658524,
                                          0.4813596512583722, 0.7771857517005235, 0.3644418948353314, -0.05194583810770904, -0.027219029917056003, 0.049137179673607506,
                                          0.003808752013890615, -0.01495225833704823, -0.0003029205147213668, 0.0018899503327594609 };

    // Coiflet orders 1-5 low-pass filters (6N taps).
    private static readonly double[] _coif1 = { -0.015655728135791993, -0.07273261951252645, 0.3848648468648578, 0.8525720202116004, 0.3378976624574818, -0.07273261951252645 };
    private static readonly double[] _coif2 = { -0.000720549445520347, -0.0018232088709110323, 0.005611434819368834, 0.02368017194684777, -0.05943441864643109, -0.07648859907828076, 0.4170051844232391, 0.8127236354494135, 0.3861100668227629, -0.0673725547237256, -0.04146493678687178, 0.01638733646320364 };
    private static readonly double[] _coif3 = { -3.459977319727278e-05, -7.0983302506379e-05, 0.0004662169598204029, 0.0011175187708306303, -0.0025745176881367972, -0.009007976136730624, 0.015880544863669452, 0.03455502757329774, -0.08230192710629983, -0.07179982161915484, 0.42848347637737, 0.7937772226260872, 0.40517690240911824, -0.06112339000297255, -0.06577191128146936, 0.023452696142077168, 0.007782596425672746, -0.003793512864380802 };
    private static readonly double[] _coif4 = { -1.7849909144933469e-06, -3.259647940030751e-06, 3.1229861599195265e-05, 6.233885431278719e-05, -0.0002599743371222568, -0.0005890202246332165, 0.0012665610789256603, 0.0037514346971460866, -0.0056582838001308835, -0.015211728187697211, 0.02508225333794961, 0.03933442260558915, -0.09622042453595264, -0.06662747236681717, 0.43438603311435653, 0.7822389344242826, 0.41530842700068227, -0.05607731960356926, -0.08126671024919373, 0.02668230466960483, 0.01606894713157503, -0.007346167936268051, -0.001629492425226786, 0.000892313902537003 };
    private static readonly double[] _coif5 = { -9.604010112767894e-08, -1.6237995172048338e-07, 2.0612203985788783e-06, 3.7007277113394796e-06, -2.1270221672515614e-05, -4.12198619242655e-05, 0.00014035632812373243, 0.0003018579416682448, -0.0006375589261258812, -0.0016616273039298788, 0.0024315754425382886, 0.006761520220620417, -0.009159507338676163, -0.019758391600965465, 0.032674799467057355, 0.041287530472117834, -0.10556315130733723, -0.06203775157498196, 0.4379823066591634, 0.7742936228603274, 0.42157126673075435, -0.052046670253554764, -0.09192158806008609, 0.028169744270532353, 0.023408322118927783, -0.010131584846900276, -0.00415931262757864, 0.0021782943778456947, 0.0003585777411617577, -0.000212081862067494 };

    #endregion

}
