using System.Globalization;
using System.Text;
using Pelrenia.Analysis;
using Pelrenia.Objects;

namespace Pelrenia.Telchar;

/// <summary>
/// The production <see cref="ITelcharRestartPerturbation"/>: every '!' or '@' number in the editable template that
/// carries an uncertainty <c>σ</c> (value(esd) notation) is displaced by a seeded pseudo-random amount, uniform on
/// <c>±EsdMultiple·σ</c> (times an optional per-line scale), and clamped to any explicit limits of its field.
/// Numbers without a positive, finite uncertainty are left untouched. Each restart draws from SplitMix64 seeded at
/// <see cref="BaseSeed"/> + (restart - 1), so the sequence depends only on the order of the marked numbers.
/// </summary>
internal sealed class EsdBoxPerturbation : ITelcharRestartPerturbation
{
    /// <summary>Restart r's seed is <c>BaseSeed + (r - 1)</c>; fixed so that runs with equal inputs reproduce
    /// each other's perturbation.</summary>
    public const ulong BaseSeed = 0xE092;

    /// <param name="esdMultiple">Every value's displacement is uniform on <c>±esdMultiple·σ</c> — a "k·σ box";
    /// must be positive and finite (<see cref="ArgumentOutOfRangeException"/> otherwise).</param>
    public EsdBoxPerturbation(double esdMultiple)
    {
        // Written as !(x > 0) so that NaN, which fails every comparison, is rejected along with
        // zero and negative values.
        if (!(esdMultiple > 0.0) || !double.IsFinite(esdMultiple))
            throw new ArgumentOutOfRangeException(nameof(esdMultiple));
        EsdMultiple = esdMultiple;
    }

    /// <summary>k of the k·σ box: the half-width of each displacement in units of the value's σ.</summary>
    public double EsdMultiple { get; }

    /// <inheritdoc />
    public ulong SeedFor(int restart) => unchecked(BaseSeed + (ulong)(restart - 1));

    /// <inheritdoc />
    public string Perturb(
        IPelreniaTextServices services,
        string text,
        int restart,
        IReadOnlyDictionary<int, double>? lineScale = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(text);
        // tokens are visited in text order; explicit min(...)/max(...) limits are looked up by token offset.
        List<NumberToken> tokens = TelcharTextTools.EnumerateNumberTokens(services, text);
        Dictionary<int, (double? Min, double? Max)> limits = TelcharTextTools.ExplicitValueLimits(services, text);
        // A fresh generator is made on each call, so perturbing the same text for the same restart
        // always gives the same output.
        SplitMix64 rng = new(SeedFor(restart));
        // raw text spans pass through unchanged; each uncertain number gains its displacement.
        StringBuilder output = new(text.Length + 64);
        int copied = 0;
        // Line counting picks up where the previous token left off, which relies on tokens
        // arriving in ascending offset order.
        int scanLine = 0, scanPos = 0;
        foreach (NumberToken token in tokens)
        {
            if (token.Marker is not ('!' or '@'))
                continue;
            // every marked token consumes exactly one draw before parsing, so the sequence does not depend on
            // which tokens end up being displaced.
            double draw = rng.NextSymmetric();
            (double value, double? esd, bool _) = TelcharPeakListTools.ParseValueEsd(text[token.Offset..(token.End + 1)]);
            // A skipped token has already used its draw, so the draws for later tokens stay the
            // same.
            if (esd is not { } sigma || sigma <= 0.0 || !double.IsFinite(sigma) || !double.IsFinite(value))
                continue;
            // count line breaks up to this token to find its line index.
            while (scanPos < token.Offset)
            {
                if (text[scanPos] == '\n')
                    scanLine++;
                scanPos++;
            }

            // Line indices are zero-based, and a line missing from the map gets a scale of 1.0.
            double scale = lineScale is not null && lineScale.TryGetValue(scanLine, out double factor) ? factor : 1.0;
            // For example, value 1.234, σ 0.002, k 3, draw -0.5 and scale 1 give 1.234 - 0.003 =
            // 1.231.
            double perturbed = value + (EsdMultiple * sigma * draw * scale);
            if (limits.TryGetValue(token.Offset, out (double? Min, double? Max) limit))
            {
                if (limit.Max is { } maximum && perturbed > maximum)
                    perturbed = maximum;
                // Min is applied after Max, so if a field's Min exceeds its Max the result is Min.
                if (limit.Min is { } minimum && perturbed < minimum)
                    perturbed = minimum;
            }

            // The whole span, including its (esd) suffix, is rewritten as the marker plus a
            // round-trip invariant-culture value, so the rewritten number carries no uncertainty.
            output.Append(text, copied, token.Offset - copied)
                .Append(token.Marker)
                .Append(perturbed.ToString("R", CultureInfo.InvariantCulture));
            copied = token.End + 1;
        }

        // This copies the tail after the last rewritten token; when nothing is rewritten the
        // output equals the input.
        output.Append(text, copied, text.Length - copied);
        return output.ToString();
    }

    /// <summary>SplitMix64 (Steele et al. 2014) — a standard, well-distributed 64-bit mixer; no BCL PRNG is used
    /// because the perturbation's contract needs seed-identical sequences, which a sealed BCL generator's
    /// versioning does not promise.</summary>
    private struct SplitMix64
    {
        private ulong state;

        public SplitMix64(ulong seed) => state = seed;

        private ulong Next()
        {
            ulong z = state += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        /// <summary>A uniform sample on <c>[-1, 1)</c>: the top 53 bits of one draw, scaled by 2^-53 — the exact
        /// dyadic 53-bit grid, no rounding bias at the tails.</summary>
        public double NextSymmetric() => (Next() >> 11) * (1.0 / (1UL << 53)) * 2.0 - 1.0;
    }
}
