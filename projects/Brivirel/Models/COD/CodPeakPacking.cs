/*
 * Turns diffraction peak lists into compact blobs of three bytes per peak and decodes them back.
 * OrderedCandidates multiplies each stored intensity by a Lorentz-polarization factor at the Cu
 * wavelength, drops peaks below 1% of the strongest such value, and orders the rest strongest
 * first. SelectPeaks keeps the top 200 and divides their stored intensities by the largest stored
 * intensity. Pack then sorts by d and writes a little-endian milli-Å key and a log-scaled
 * intensity byte per peak. Unpack decodes with the linear or log rule chosen by the format version
 * the caller passes, and TopLineDKeys reuses the same ordering to pick the strongest d keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Math;

namespace Brivirel.Models.COD
{
    /// <summary>Dense per-entry dPeak packing for CifIndex.</summary>
    public static class CodPeakPacking
    {
        /// <summary>Cu Kα₁ (Å) — selection wavelength for DB peak tables.</summary>
        public const double SelectionWavelength = 1.5405929;

        /// <summary>Keep peaks with restored Iobs ≥ this fraction of strongest peak.</summary>
        public const double MinObservedFraction = 0.01;

        /// <summary>Hard cap per entry.</summary>
        public const int MaxPeaks = 200;

        /// <summary>D keys in milli-Å; 0 = missing D.</summary>
        public const int DScale = 1000;

        /// <summary>Max uint16 D key after scaling.</summary>
        public const int MaxDKey = 65535;

        /// <summary>
        /// Largest intensity byte code. Both encodings divide by it, and the log table is built
        /// over codes 0..255.
        /// </summary>
        public const int IntensityScale = 255;

        /// <summary>Bytes per packed peak (D + Iobs only).</summary>
        public const int BytesPerPeak = 3;

        /// <summary>Linear Iobs/max encoding (legacy).</summary>
        public const int LegacyLinearFormatVersion = 0;

        /// <summary>Log10 Iobs/max encoding.</summary>
        public const int ObservedLogFormatVersion = 1;

        /// <summary>Format for new writes.</summary>
        public const int CurrentFormatVersion = ObservedLogFormatVersion;

        /// <summary>Spans three decades above the floor (Iobs/max ≥ 10⁻³).</summary>
        public const double LogIntensityDecades = 3d;

        /// <summary>
        /// Built once when the type initializes and indexed directly by the stored byte. Code 0
        /// decodes to 10⁻³, not to zero.
        /// </summary>
        private static readonly float[] LogIntensityTable = BuildLogIntensityTable();

        /// <summary>
        /// Pack peaks for blob storage. Returns null when empty.
        /// D is sorted ascending for friendlier range scans downstream.
        /// </summary>
        public static byte[]? Pack(IReadOnlyList<CodPeak> peaks)
        {
            var selected = SelectPeaks(peaks);
            if (selected.Count == 0)
                return null;

            // Peaks arrive strongest first from SelectPeaks, so this reorders them by d before
            // writing.
            selected.Sort((a, b) => a.D.CompareTo(b.D));

            var blob = new byte[selected.Count * BytesPerPeak];
            var o = 0;
            for (var i = 0; i < selected.Count; i++)
            {
                var p = selected[i];
                // Example: d = 3.1415 Å gives key 3142 (0x0C46), written as 0x46 then 0x0C.
                var dKey = ToDKey(p.D);
                // SelectPeaks has already scaled intensity to the largest stored value, so it is
                // normally at most 1 and encodes near 255.
                var iByte = ToIntensityByte(p.Intensity);
                blob[o++] = (byte)(dKey & 0xFF);
                blob[o++] = (byte)(dKey >> 8);
                blob[o++] = iByte;
            }

            return blob;
        }

        public static IReadOnlyList<CodPeak> Unpack(byte[]? blob) =>
            Unpack(blob, CurrentFormatVersion);

        public static IReadOnlyList<CodPeak> Unpack(byte[]? blob, int formatVersion)
        {
            if (blob == null || blob.Length < BytesPerPeak)
                return Array.Empty<CodPeak>();
            // An unknown version gives an empty list rather than an exception.
            if (formatVersion is not (LegacyLinearFormatVersion or ObservedLogFormatVersion))
                return Array.Empty<CodPeak>();

            var useLegacy = formatVersion == LegacyLinearFormatVersion;
            // Trailing bytes that do not make up a whole peak are ignored.
            var n = blob.Length / BytesPerPeak;
            var peaks = new List<CodPeak>(n);
            for (var i = 0; i < n; i++)
            {
                var o = i * BytesPerPeak;
                var dKey = (ushort)(blob[o] | (blob[o + 1] << 8));
                // Resolution is 0.001 Å. A key of 0 decodes to d = 0.
                var d = dKey / (double)DScale;
                var ib = blob[o + 2];
                float intensity = useLegacy
                    ? (float)(ib / (double)IntensityScale)
                    : LogIntensityTable[ib];
                peaks.Add(new CodPeak((float)d, intensity));
            }

            return peaks;
        }

        /// <summary>
        /// Distinct top-N d keys (milli-Å) used for the peak-overlap filter.
        /// Orders by restored intensity desc, takes N, dedupes.
        /// </summary>
        public static IReadOnlyList<int> TopLineDKeys(
            IReadOnlyList<CodPeak>? peaks,
            int n = 5)
        {
            if (peaks == null || peaks.Count == 0)
                return Array.Empty<int>();

            // Take runs before Distinct, so fewer than n keys come back when strong peaks round to
            // the same milli-Å key.
            return OrderedCandidates(peaks)
                .Take(n)
                .Select(c => (int)ToDKey(c.Peak.D))
                .Distinct()
                .ToList();
        }

        /// <summary>Restored Iobs at Cu at D; NaN if not computable.</summary>
        public static double ObservedIntensityAtReference(CodPeak peak)
        {
            // The negated comparisons also reject NaN values, not only zero or negatives.
            if (!(peak.D > 0f) || !(peak.Intensity > 0f))
                return double.NaN;

            var twoTheta = DiffractionMethods.Calcule2ThetaBragg(peak.D, SelectionWavelength);
            if (double.IsNaN(twoTheta))
                return double.NaN;

            // LPFactor is called with zero for its two further arguments. A non-finite or
            // non-positive factor makes the peak uncomputable.
            var lp = DiffractionMethods.LPFactor(twoTheta, 0d, 0d);
            if (!double.IsFinite(lp) || lp <= 0)
                return double.NaN;

            return peak.Intensity * lp;
        }

        /// <summary>Keep restored Iobs ≥1% I_Cumax, cap 200, renormalize; strongest first.</summary>
        public static List<CodPeak> SelectPeaks(IReadOnlyList<CodPeak>? peaks)
        {
            if (peaks == null || peaks.Count == 0)
                return new List<CodPeak>();

            var ordered = OrderedCandidates(peaks).Take(MaxPeaks).ToList();
            if (ordered.Count == 0)
                return new List<CodPeak>();

            // The order is by restored intensity, so the first peak need not have the largest
            // stored intensity. The scan finds the true maximum, which is positive because
            // uncomputable peaks were already dropped.
            var maxObs = 0f;
            foreach (var o in ordered)
            {
                if (o.Peak.Intensity > maxObs)
                    maxObs = o.Peak.Intensity;
            }

            var selected = new List<CodPeak>(ordered.Count);
            foreach (var o in ordered)
            {
                var p = o.Peak;
                selected.Add(new CodPeak(p.D, (float)((double)p.Intensity / maxObs)));
            }

            return selected;
        }

        private static IEnumerable<(CodPeak Peak, double RestoredIntensity)> OrderedCandidates(
            IReadOnlyList<CodPeak> peaks)
        {
            var withRestored = new List<(CodPeak Peak, double RestoredIntensity)>(peaks.Count);
            var maxObs = 0.0;
            for (var i = 0; i < peaks.Count; i++)
            {
                var r = ObservedIntensityAtReference(peaks[i]);
                if (double.IsNaN(r))
                    continue;
                withRestored.Add((peaks[i], r));
                if (r > maxObs)
                    maxObs = r;
            }

            if (withRestored.Count == 0)
                return Array.Empty<(CodPeak, double)>();

            // Example: if the strongest restored value is 5000, peaks below 50 are dropped.
            var cut = MinObservedFraction * maxObs;
            return withRestored
                .Where(c => c.RestoredIntensity >= cut)
                .OrderByDescending(c => c.RestoredIntensity)
                .ThenBy(c => c.Peak.D);
        }

        private static ushort ToDKey(double d)
        {
            if (double.IsNaN(d) || d <= 0)
                return 0;

            // A d above 65.535 Å saturates at key 65535. Negative results cannot arise after the
            // guard but are clamped anyway.
            var key = (long)Math.Round(d * DScale);
            if (key < 0) key = 0;
            if (key > MaxDKey) key = MaxDKey;
            return (ushort)key;
        }

        private static byte ToIntensityByte(double intensity)
        {
            if (double.IsNaN(intensity) || intensity <= 0)
                return 0;

            // Map log10(I/I_max) from [−3, 0] to byte.
            var value = Math.Log10(intensity) / LogIntensityDecades;
            // Example: intensity 0.1 gives log10 = −1, value = −1/3, and q = round(255 × 2/3) =
            // 170. Intensities below 10⁻³ clamp to 0, and values above 1 clamp to 255.
            var q = (long)Math.Round(IntensityScale * (1d + value));
            if (q < 0) q = 0;
            if (q > IntensityScale) q = IntensityScale;
            return (byte)q;
        }

        private static float[] BuildLogIntensityTable()
        {
            var table = new float[256];
            for (var b = 0; b <= IntensityScale; b++)
            {
                var v = b / (double)IntensityScale;
                // This inverts ToIntensityByte. Byte 170 gives v ≈ 0.667 and 10^(3 × −0.333) ≈
                // 0.1, and byte 255 gives 1.
                table[b] = (float)Math.Pow(10d, LogIntensityDecades * (v - 1d));
            }

            return table;
        }
    }
}
