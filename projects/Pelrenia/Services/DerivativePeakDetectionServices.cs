/*
 * Finds peaks in a sampled profile y(x) from Savitzky–Golay first and second derivatives computed
 * over one odd window. DetectPeaks turns a noise sigma, scaled by the L2 norm of the
 * second-derivative weights, into a depth threshold. Downward zero crossings of the first
 * derivative that are deep enough become primary peaks. Deep local minima of the second derivative
 * are then added, unless they lie within tolerance of a position already accepted. Each peak gets
 * an interpolated position and height, plus a width from the Gaussian relation between amplitude
 * and curvature, and the list is returned sorted with both derivative arrays.
 */
#nullable enable
namespace Pelrenia.Services;
using Math = System.Math;

using System;
using System.Collections.Generic;

public static class DerivativePeakDetectionServices
{
  private const int DefaultConvolutePoints = 15;
  /// <summary>
  /// Gaussian FWHM in units of sigma, 2√(2 ln 2); EstimateFwhm multiplies its sigma by this.
  /// </summary>
  private const double FwhmPerSigma = 2.354_820_045_030_949_3;

  public enum DerivativePeakSource
  {
    FirstDerivative,
    SecondDerivative
  }

  /// <summary>
  /// Curvature is the second-derivative value at detection; Width is NaN when EstimateFwhm finds no
  /// positive amplitude or non-negative curvature.
  /// </summary>
  public sealed record DerivativePeak(double Position, double Intensity, double Width, double Curvature, DerivativePeakSource Source);

  public sealed record DerivativePeakResult(
    IReadOnlyList<DerivativePeak> Peaks,
    double[] FirstDerivative,
    double[] SecondDerivative,
    int ConvolutePoints,
    double NoiseSigma);

  public static DerivativePeakResult DetectPeaks(
    double[] x,
    double[] y,
    int? convolutePoints = null,
    double noiseSigma = double.NaN,
    double noiseFactor = 4.0,
    bool detectOverlaps = true,
    double overlapMergeFactor = 0.5,
    int firstDerivativePolynomialDegree = 3,
    int secondDerivativePolynomialDegree = 3)
  {
    ArgumentNullException.ThrowIfNull(x);
    ArgumentNullException.ThrowIfNull(y);
    if (x.Length != y.Length)
      throw new ArgumentException("x e y devem ter o mesmo comprimento.", nameof(y));

    var n = x.Length;
    // Fewer than five samples give no peaks, zero-filled derivative arrays and ConvolutePoints 0.
    if (n < 5)
      return new DerivativePeakResult(Array.Empty<DerivativePeak>(), new double[n], new double[n], 0, 0);

    // One mean step from the endpoints; every filter receives this single value as its spacing.
    var dx = (x[n - 1] - x[0]) / (n - 1);
    if (dx <= 0)
      throw new ArgumentException("x deve ser crescente (passo positivo).", nameof(x));

    // Janela (mínimo ~5, ímpar, não excede n).
    var maxOdd = (n & 1) == 1 ? n : n - 1;
    var points = convolutePoints ?? DefaultConvolutePoints;
    if (points < 5)
      points = 5;
    if ((points & 1) == 0)
      points++;
    // Example: n = 10 with the default 15 gives maxOdd 9, so points 9 and half 4; a request of 8
    // is also raised to 9.
    if (points > maxOdd)
      points = maxOdd;
    var half = points / 2;

    // Degrees stay below the window size; the second derivative needs at least degree 2.
    var degree1 = Math.Clamp(firstDerivativePolynomialDegree, 1, points - 1);
    var degree2 = Math.Clamp(secondDerivativePolynomialDegree, 2, points - 1);

    var d1 = BaseLibrary.Math.NumericMethods.SavitzkyGolaySmooth(y, points, degree1, derivativeOrder: 1, step: dx);
    var d2 = BaseLibrary.Math.NumericMethods.SavitzkyGolaySmooth(y, points, degree2, derivativeOrder: 2, step: dx);

    // Estimativa do ruído (diferenças de ordem 1) — na profundidade de detecção, sem
    // seção fixa de baixo sinal. Se o usuário informou noiseSigma, ele é usado em todo o perfil.
    if (double.IsNaN(noiseSigma))
      noiseSigma = EstimateNoiseFromFirstDifferences(y);
    var amplitude = MaxValue(y) - MinValue(y);
    var floor = 1e-9 * (amplitude > 0 ? amplitude : 1.0);
    // The floor keeps sigma positive; a flat profile (amplitude 0) with a zero estimate gets 1e-9.
    if (noiseSigma < floor)
      noiseSigma = floor;

    // Depth-detection threshold: a minimum of 2nd derivative is accepted
    // only where it sticks out noiseFactor × σ̂ × ∥w∥ below zero (∥w∥ = L2 norm of the weights).
    var w = BaseLibrary.Math.NumericMethods.SavitzkyGolayWeights(half, degree2, derivativeOrder: 2, offset: 0.0, step: dx);
    var sigmaDepth = noiseSigma * L2Norm(w);
    // Example: sigma 0.1, weight norm 2 and factor 4 give a limit of −0.8.
    var depthLimit = -noiseFactor * sigmaDepth;

    var mMin = half;
    var mMax = n - 1 - half;
    var peaks = new List<DerivativePeak>();
    var fdPositions = new List<double>();
    // Example: factor 0.5 with 15 points allows 7.5 dx between a candidate and an accepted peak.
    var overlapTolerance = overlapMergeFactor * points * dx;

    // Picos primários: zeros de descida da 1ª derivada, com profundidade da 2ª forte.
    var zeros = BaseLibrary.Math.NumericMethods.FindDownwardZeroCrossings(d1);
    foreach (var k in zeros)
    {
      // Both samples bracketing the crossing must lie where the full window fits, half ≤ k and k+1
      // ≤ n−1−half.
      if (k < mMin || k + 1 > mMax)
        continue;
      var depth = Math.Min(d2[k], d2[k + 1]);
      if (depth >= depthLimit)
        continue; // pico raso (vale/dobra de shoulder)

      var d1a = d1[k];
      var d1b = d1[k + 1];
      // Linear root of d1 between k and k+1; example d1a = 2, d1b = −1 gives frac ≈ 0.667, so the
      // peak sits two thirds of a step past x[k].
      var frac = (d1a - d1b) != 0 ? d1a / (d1a - d1b) : 0.0;
      var xq = x[k] + frac * dx;
      var yq = BaseLibrary.Math.NumericMethods.Interpolation(ref x[k], ref y[k], ref x[k + 1], ref y[k + 1], ref xq);
      // The nearer sample centres the window used for the width baseline.
      var nearest = frac < 0.5 ? k : k + 1;
      var width = EstimateFwhm(y, nearest, half, yq, depth);
      peaks.Add(new DerivativePeak(xq, yq, width, depth, DerivativePeakSource.FirstDerivative));
      fdPositions.Add(xq);
    }

    // Picos sobrepostos: vertice dos mínimos locais da 2ª derivada (vecinos envolvidos), com
    // profundidade forte e não cobertos pelos picos primários.
    if (detectOverlaps)
    {
      var local = BaseLibrary.Math.NumericMethods.FindLocalMinima(d2, depthLimit);
      foreach (var k in local)
      {
        // Since half is at least 2, this range keeps k−1 and k+1 in bounds for the parabola.
        if (k < mMin || k > mMax)
          continue;
        var offset = BaseLibrary.Math.NumericMethods.ParabolicVertexOffset(d2[k - 1], d2[k], d2[k + 1]);
        var xv = x[k] + offset * dx;
        // Overlap positions are appended below too, so a later candidate near an earlier overlap
        // peak is skipped as well.
        if (IsWithinTolerance(fdPositions, xv, overlapTolerance))
          continue;
        var yv = InterpolateAt(x, y, k, offset);
        var cv = d2[k];
        var width = EstimateFwhm(y, k, half, yv, cv);
        peaks.Add(new DerivativePeak(xv, yv, width, cv, DerivativePeakSource.SecondDerivative));
        fdPositions.Add(xv);
      }
    }

    // Primary and overlap passes append independently, so order is restored here.
    peaks.Sort(static (p, q) => p.Position.CompareTo(q.Position));
    return new DerivativePeakResult(peaks, d1, d2, points, noiseSigma);
  }

  private static double L2Norm(double[] weights)
  {
    var s = 0.0;
    foreach (var v in weights) s += v * v;
    return Math.Sqrt(s);
  }

  private static double EstimateFwhm(double[] y, int center, int half, double intensity, double curvature)
  {
    // A Gaussian of height A has second derivative −A/σ² at its top, so σ = √(−A/curvature);
    // example A = 4, curvature −1 gives σ = 2 and FWHM ≈ 4.71.
    if (curvature >= 0) return double.NaN;
    var lo = Math.Max(0, center - half);
    var hi = Math.Min(y.Length - 1, center + half);
    // Baseline is the lowest y within the window around the centre, clipped to the array.
    var baseline = double.PositiveInfinity;
    for (var k = lo; k <= hi; k++)
    {
      if (y[k] < baseline) baseline = y[k];
    }
    var amplitude = intensity - baseline;
    if (amplitude <= 0) return double.NaN;
    var sigma = Math.Sqrt(-amplitude / curvature);
    return FwhmPerSigma * sigma;
  }

  private static double InterpolateAt(double[] x, double[] y, int index, double offset)
  {
    // The sign of offset chooses the neighbouring interval; at an array edge the sample value
    // itself is returned.
    if (offset >= 0 && index + 1 < x.Length)
    {
      var px = x[index];
      var py = y[index];
      var qx = x[index + 1];
      var qy = y[index + 1];
      var xq = x[index] + offset * (x[index + 1] - x[index]);
      return BaseLibrary.Math.NumericMethods.Interpolation(ref px, ref py, ref qx, ref qy, ref xq);
    }
    if (offset < 0 && index - 1 >= 0)
    {
      var px = x[index - 1];
      var py = y[index - 1];
      var qx = x[index];
      var qy = y[index];
      var xq = x[index] + offset * (x[index] - x[index - 1]);
      return BaseLibrary.Math.NumericMethods.Interpolation(ref px, ref py, ref qx, ref qy, ref xq);
    }
    return y[index];
  }

  private static bool IsWithinTolerance(List<double> positions, double position, double tolerance)
  {
    foreach (var p in positions)
    {
      // Strict comparison: a distance exactly equal to the tolerance does not count as covered.
      if (Math.Abs(p - position) < tolerance)
        return true;
    }
    return false;
  }

  private static double EstimateNoiseFromFirstDifferences(double[] y)
  {
    return NoiseSigmaEstimator.FromFirstDifferences(y);
  }

  private static double MaxValue(double[] v)
  {
    // An empty array would yield −∞, but DetectPeaks only calls this with at least five samples.
    var m = double.NegativeInfinity;
    foreach (var d in v) if (d > m) m = d;
    return m;
  }

  private static double MinValue(double[] v)
  {
    var m = double.PositiveInfinity;
    foreach (var d in v) if (d < m) m = d;
    return m;
  }
}
