using BaseLibrary.Math;

namespace Pelrenia.Services;
using Math = System.Math;

/// <summary>
///     Detecção de picos pela transformada de ondinha contínua Mexican Hat (Ricker) e pelo
///     método das cristas (<c>ridges</c>).
/// </summary>
public static class WaveletPeakDetectionServices
{
    private const double DefaultCumulativeNoiseFactor = 3.0;

    // FWHM da gaussiana a partir do seu desvio-padrão: FWHM = 2 sqrt(2 ln 2) σ (≈ 2,355 σ),
    // aplicado à escala vencedora da ondinha.
    private const double GaussianFwhmPerSigma = 2.3548200450309493;

    /// <summary>
    ///     Detecta os picos de um sinal <paramref name="y" />(x) por transformada de
    ///     ondinha contínua Mexican Hat e cristas.
    /// </summary>
    public static WaveletPeakResult DetectPeaks(
        double[] x,
        double[] y,
        double? minScale = null,
        double? maxScale = null,
        double scaleRatio = 1.18,
        double noiseSigma = double.NaN,
        double noiseThresholdFactor = 1.0,
        double ridgeGapFactor = 1.5,
        double minRidgeCumulative = double.NaN,
        double zeta1 = 0.0,
        int maxScaleSkip = 0)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        if (x.Length != y.Length) throw new ArgumentException("x e y devem ter o mesmo comprimento.", nameof(y));
        if (scaleRatio <= 1.0)
            throw new ArgumentOutOfRangeException(nameof(scaleRatio), "A razão de escalas deve ser > 1.");
        if (maxScaleSkip < 0)
            throw new ArgumentOutOfRangeException(nameof(maxScaleSkip), "O nº de escalas puladas deve ser ≥ 0.");

        var m = x.Length;
        if (m < 3)
            return new WaveletPeakResult([], [], [], 0.0);

        // The step is the mean spacing between the endpoints, so the grid is treated as uniform. A
        // decreasing or constant x gives a step ≤ 0 and is rejected below.
        var step = (x[^1] - x[0]) / (m - 1);
        if (step <= 0.0) throw new ArgumentException("x deve ser crescente (passo positivo).", nameof(x));
        var span = x[^1] - x[0];

        // Escalas (em unidades de x), da maior para a menor.
        var smin = minScale ?? 2.0 * step;
        // Scales below one sample step are raised to the step, so the smallest wavelet always
        // spans at least one sample.
        if (smin < step) smin = step;
        // By default the grid spans about 20 ratio steps, capped at a tenth of the x range.
        // Example: with step 0.01, smin is 0.02; 1.18^20 ≈ 27.4 gives 0.548; a span of 10 caps at
        // 1.0, so smax = 0.548.
        var smax = maxScale ?? Math.Min(smin * Math.Pow(scaleRatio, 20.0), span / 10.0);
        // If a small span or an explicit maxScale falls below smin, the grid collapses to the
        // single scale smin.
        if (smax < smin) smax = smin;
        var scales = NumericMethods.LogSpacedDescending(smax, smin, scaleRatio);
        var scaleCount = scales.Length;

        // -- Ruído e limiares.
        // Sem σ informado, estima-o dos dados; um piso relativo à amplitude de y evita σ
        // numericamente nulo.
        if (double.IsNaN(noiseSigma))
            noiseSigma = EstimateNoiseFromData(y);
        var yRange = MaxValue(y) - MinValue(y);
        // Example: a y range of 5000 gives a floor of 5e-6. A flat y (range 0) falls back to 1e-9,
        // so thresholds never become zero.
        var noiseFloor = 1e-9 * (yRange > 0 ? yRange : 1.0);
        if (noiseSigma < noiseFloor) noiseSigma = noiseFloor;

        var transform = NumericMethods.RickerWaveletTransform(y, scales, step, 5.0, 0.12);

        var localThreshold = new double[scaleCount];
        var cumulativeThreshold = 0.0;
        for (var k = 0; k < scaleCount; k++)
        {
            // White noise of deviation σ, passed through the sampled wavelet, has deviation
            // σ·sqrt(step·energy). Each scale's threshold is therefore a multiple of that expected
            // noise response.
            localThreshold[k] = noiseThresholdFactor * noiseSigma
                                                     * Math.Sqrt(step * NumericMethods.RickerWaveletContinuousEnergy(scales[k]));
            cumulativeThreshold += localThreshold[k];
        }

        // By default a ridge must beat three times the sum of all per-scale thresholds, so its
        // total response has to exceed accumulated noise across the whole grid.
        var cumulativeMin = double.IsNaN(minRidgeCumulative)
            ? DefaultCumulativeNoiseFactor * cumulativeThreshold
            : minRidgeCumulative;

        // -- Máximos locais por escala.
        var maxima = new int[scaleCount][];
        for (var k = 0; k < scaleCount; k++)
            maxima[k] = NumericMethods.FindLocalMaxima(transform[k], localThreshold[k]);

        // -- Cristas: cadeias de máximos locais através das escalas (maior para menor).
        var ridges = BuildRidges(x, scales, maxima, ridgeGapFactor, maxScaleSkip);

        // -- Identificação final.
        var peaks = IdentifyPeaks(ridges, transform, x, scales, zeta1, cumulativeMin);

        // Ridges come out in build order, not x order. The result promises peaks sorted by
        // position.
        peaks.Sort((p, q) => p.Position.CompareTo(q.Position));
        return new WaveletPeakResult(peaks, scales, transform, noiseSigma);
    }

    /// <summary>
    ///     FWHM, em unidades de <c>x</c>, estimado em cada posição de
    ///     <paramref name="positions" /> a partir da escala de maior resposta da transformada
    ///     Mexican Hat de <paramref name="y" /> no ponto de <paramref name="x" /> mais próximo.
    /// </summary>
    public static double[] EstimateFwhmAtPositions(
        double[] x,
        double[] y,
        IReadOnlyList<double> positions,
        double? minScale = null,
        double? maxScale = null,
        double scaleRatio = 1.18)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        ArgumentNullException.ThrowIfNull(positions);
        if (x.Length != y.Length) throw new ArgumentException("x e y devem ter o mesmo comprimento.", nameof(y));
        if (scaleRatio <= 1.0)
            throw new ArgumentOutOfRangeException(nameof(scaleRatio), "A razão de escalas deve ser > 1.");

        var fwhm = new double[positions.Count];
        var m = x.Length;
        if (m < 3)
        {
            for (var k = 0; k < fwhm.Length; k++) fwhm[k] = double.NaN;
            return fwhm;
        }

        var step = (x[^1] - x[0]) / (m - 1);
        if (step <= 0.0) throw new ArgumentException("x deve ser crescente (passo positivo).", nameof(x));
        var span = x[^1] - x[0];

        // Mesma grade de escalas de DetectPeaks.
        var smin = minScale ?? 2.0 * step;
        if (smin < step) smin = step;
        var smax = maxScale ?? Math.Min(smin * Math.Pow(scaleRatio, 20.0), span / 10.0);
        if (smax < smin) smax = smin;
        var scales = NumericMethods.LogSpacedDescending(smax, smin, scaleRatio);
        var scaleCount = scales.Length;

        var transform = NumericMethods.RickerWaveletTransform(y, scales, step, 5.0, 0.12);

        // Em cada posição (índice mais próximo em x), escolhe a escala de maior resposta
        // da transformada.
        for (var k = 0; k < positions.Count; k++)
        {
            var j = NearestIndex(x, positions[k]);
            var best = double.NegativeInfinity;
            var bestScale = -1;
            for (var s = 0; s < scaleCount; s++)
            {
                var z = transform[s][j];
                // NaN responses are skipped. The strict comparison keeps the first, larger scale
                // on ties because scales run in descending order.
                if (double.IsNaN(z) || z <= best) continue;
                best = z;
                bestScale = s;
            }

            // When every response at this point is NaN, no scale wins and the width is NaN.
            fwhm[k] = bestScale >= 0 ? GaussianFwhmPerSigma * scales[bestScale] : double.NaN;
        }

        return fwhm;
    }

    private static int NearestIndex(double[] x, double target)
    {
        var n = x.Length;
        // Targets outside the x range clamp to the end indices, so the search below always has
        // x[lo] < target ≤ x[hi].
        if (target <= x[0]) return 0;
        if (target >= x[n - 1]) return n - 1;

        int lo = 0, hi = n - 1;
        while (hi - lo > 1)
        {
            var mid = (lo + hi) / 2;
            if (x[mid] < target) lo = mid;
            else hi = mid;
        }

        // An exact midpoint resolves to the lower index.
        return target - x[lo] <= x[hi] - target ? lo : hi;
    }

    // ---------------------------------------------------------------------
    // Construção e arrazoamento das cristas
    // ---------------------------------------------------------------------

    private static List<Ridge> BuildRidges(double[] x, double[] scales, int[][] maxima, double ridgeGapFactor, int maxScaleSkip)
    {
        var k = scales.Length;
        var result = new List<Ridge>();

        // Every maximum at the largest scale starts a root ridge with no mother.
        if (k > 0)
            foreach (var t in maxima[0])
            {
                var ridge = new Ridge();
                ridge.Points.Add((0, t));
                result.Add(ridge);
            }

        for (var scaleIndex = 1; scaleIndex < k; scaleIndex++)
        {
            var maximaHere = maxima[scaleIndex];
            if (maximaHere.Length == 0) continue;

            // The allowed jump is measured with the previous, larger scale, so it shrinks as the
            // walk moves to finer scales.
            var gap = ridgeGapFactor * scales[scaleIndex - 1];
            // A ridge stays open for up to maxScaleSkip scales without a maximum. With 0, only
            // ridges extended at the previous scale qualify.
            var oldestAllowed = scaleIndex - 1 - maxScaleSkip;

            // Cristas que podem receber um prolongamento nesta escala.
            var candidates = new List<Ridge>();
            foreach (var g in result)
                if (!g.Terminated && g.LastScaleIndex >= oldestAllowed && g.LastScaleIndex <= scaleIndex - 1)
                    candidates.Add(g);

            // Associa cada máximo à crista cuja última posição lhe cai mais perto, dentro
            // de gap; máximos sem candidato geram cristas novas (picos ainda isolados).
            var assigned = new Dictionary<Ridge, List<int>>();
            foreach (var posIndex in maximaHere)
            {
                Ridge best = null;
                // Starting at gap makes the limit strict: a maximum exactly gap away opens a new
                // ridge. Among equal distances the earlier candidate wins.
                var bestDist = gap;
                var pos = x[posIndex];
                foreach (var g in candidates)
                {
                    var d = Math.Abs(x[g.LastPositionIndex] - pos);
                    if (d >= bestDist) continue;
                    bestDist = d;
                    best = g;
                }

                // Unmatched maxima start ridges with no mother, so their cumulatives are not
                // nested under any ancestor.
                if (best == null)
                {
                    var fresh = new Ridge();
                    fresh.Points.Add((scaleIndex, posIndex));
                    result.Add(fresh);
                }
                else
                {
                    if (!assigned.TryGetValue(best, out var list))
                    {
                        list = new List<int>();
                        assigned[best] = list;
                    }

                    list.Add(posIndex);
                }
            }

            // Cristas com exatamente um filho prolongam-se; com dois ou mais, terminam
            // e cada filho inicia uma crista própria, de genealogia arrazoada.
            foreach (var (g, children) in assigned)
                if (children.Count == 1)
                {
                    // The single child extends the same ridge, so the ridge keeps its identity
                    // down the scales.
                    g.Points.Add((scaleIndex, children[0]));
                }
                else
                {
                    // A split ridge is terminated and never takes further points. Its children
                    // carry the rest, each linked back through Mother.
                    g.Terminated = true;
                    foreach (var posIndex in children)
                    {
                        var child = new Ridge { Mother = g };
                        child.Points.Add((scaleIndex, posIndex));
                        g.Descendants.Add(child);
                        result.Add(child);
                    }
                }
        }

        return result;
    }

    // ---------------------------------------------------------------------
    // Identificação de picos a partir das cristas
    // ---------------------------------------------------------------------

    private static List<WaveletPeak> IdentifyPeaks(
        List<Ridge> ridges,
        double[][] transform,
        double[] x,
        double[] scales,
        double zeta1,
        double zeta2)
    {
        var peaks = new List<WaveletPeak>();
        foreach (var ridge in ridges)
        {
            var cumulative = RidgeSum(ridge, transform);
            // zeta1 is a floor on the ridge's own sum. With the default 0, only ridges with a net
            // positive response continue.
            if (cumulative <= zeta1) continue;

            // Soma ao cumulativo o de todas as cristas ancestrais (mãe, avó, ...) antes de
            // comparar com zeta2.
            var nested = cumulative;
            for (var m = ridge.Mother; m != null; m = m.Mother)
                nested += RidgeSum(m, transform);
            // Ancestor sums are added so a child of a strong split can pass zeta2 even when its
            // own sum is small.
            if (nested <= zeta2) continue;

            // Descarta a crista se algum descendente tiver cumulativo maior que ζ1.
            if (AnyDescendantAboveThreshold(ridge, transform, zeta1)) continue;

            var lastIndex = ridge.Points[^1];
            // The position comes from the last point, the smallest scale reached, where
            // localisation in x is sharpest.
            var position = x[lastIndex.PositionIndex];
            var maxTransform = double.NegativeInfinity;
            var maxScaleIdx = lastIndex.ScaleIndex;
            foreach (var (scaleIndex, posIndex) in ridge.Points)
            {
                var z = transform[scaleIndex][posIndex];
                // Written as a negated comparison so NaN values never win. If all are NaN, the
                // amplitude stays −∞ and the scale falls back to the last point's scale.
                if (!(z > maxTransform)) continue;
                maxTransform = z;
                maxScaleIdx = scaleIndex;
            }

            peaks.Add(new WaveletPeak(position, scales[maxScaleIdx], maxTransform, cumulative, ridge.Points.Count));
        }

        return peaks;
    }

    private static double RidgeSum(Ridge ridge, double[][] transform)
    {
        var sum = 0.0;
        foreach (var (scaleIndex, posIndex) in ridge.Points)
            sum += transform[scaleIndex][posIndex];
        return sum;
    }

    private static bool AnyDescendantAboveThreshold(Ridge ridge, double[][] transform, double zeta1)
    {
        foreach (var child in ridge.Descendants)
        {
            // Checks the whole subtree depth-first, not only direct children, and stops at the
            // first match.
            if (RidgeSum(child, transform) > zeta1) return true;
            if (AnyDescendantAboveThreshold(child, transform, zeta1)) return true;
        }

        return false;
    }

    private static double EstimateNoiseFromData(double[] y)
    {
        return NoiseSigmaEstimator.FromFirstDifferences(y);
    }

    private static double MaxValue(double[] v)
    {
        var max = double.NegativeInfinity;
        foreach (var d in v)
            if (d > max) max = d;
        return max;
    }

    private static double MinValue(double[] v)
    {
        var min = double.PositiveInfinity;
        foreach (var d in v)
            if (d < min) min = d;
        return min;
    }

    /// <summary>
    /// Points run from larger to smaller scale indices, and are never empty once the ridge is added
    /// to the list.
    /// </summary>
    private sealed class Ridge
    {
        public readonly List<(int ScaleIndex, int PositionIndex)> Points = [];

        public readonly List<Ridge> Descendants = [];
        /// <summary>
        /// Null for root ridges and for ridges started by unmatched maxima.
        /// </summary>
        public Ridge? Mother;
        public bool Terminated;

        public int LastScaleIndex => Points[^1].ScaleIndex;
        public int LastPositionIndex => Points[^1].PositionIndex;
    }

    /// <summary>
    ///     Pico detectado: posição em <c>x</c>, escala da ondinha contínua vencedora,
    ///     resposta máxima <paramref name="Amplitude" /> e cumulativo (área da crista).
    /// </summary>
    public sealed record WaveletPeak(
        double Position,
        double Scale,
        double Amplitude,
        double CumulativeAmplitude,
        int RidgeLength)
    {
        /// <summary>
        ///     FWHM da Gaussiana com desvio-padrão igual à escala vencedora
        ///     (<see cref="GaussianFwhmPerSigma" /><c> · Scale</c>), em unidades de <c>x</c>.
        /// </summary>
        public double Fwhm => GaussianFwhmPerSigma * Scale;
    }

    /// <summary>
    ///     Resultado da detecção: picos ordenados por posição, grade de escalas, campo
    ///     transformado <c>[escala][posição]</c> e desvio-padrão de ruído usado.
    /// </summary>
    public sealed record WaveletPeakResult(
        IReadOnlyList<WaveletPeak> Peaks,
        double[] Scales,
        double[][] Transform,
        double NoiseSigma);
}
