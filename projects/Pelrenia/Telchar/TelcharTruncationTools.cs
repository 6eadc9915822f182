using System;
using System.Globalization;
using System.Linq;
using Pelrenia.Basic;

namespace Pelrenia.Telchar
{
    /// <summary>
    /// This is a static class with helper methods used to perform truncations in Telchar for powder and single crystal fits
    /// </summary>
    internal static class TelcharTruncationTools
    {
        /// <summary>
        /// Default Cutoff for experimental profile truncation
        /// </summary>
        public const double DefaultCutoff = 0.001;
        
        /// <summary>
        /// Default Maxmimum two theta value 
        /// </summary>
        public const double DefaultProfileXMax = 4.0;

        #region Touching the experimental block

        /// <summary>
        /// The value of a property (say <c>gauss_fwhm</c>) in the script, or <c>null</c> when
        /// no line carries it or its value can't be read as a number.
        /// </summary>
        public static double? ReadExperimentalProperty(string sin, string name)
        {
            if (string.IsNullOrEmpty(sin))
            {
                return null;
            }

            // Only the first line whose word matches is read. A later line with the same word is
            // never looked at, even when this one has no readable value. Any line of the script
            // counts, not only those in the experimental block. A '\r' left by splitting on '\n'
            // is dropped because the value token stops at whitespace.
            foreach (string raw in sin.Split('\n'))
            {
                string word = TelcharTextTools.ReadIndentAndWord(raw).Item2;
                if (!word.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;

                string value = FirstValueToken(raw, word);
                return value != null
                     && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
                     ? v
                     : (double?)null;
            }
            return null;
        }
        
        /// <summary>
        /// Replaces the value of the first line carrying the property, or inserts the property
        /// into the experimental block when no line carries it.
        /// </summary>
        public static string SetExperimentalPropertyValue(string sin, string name, double value)
        {
            // A null or empty script comes back unchanged, and nothing is inserted.
            if (string.IsNullOrEmpty(sin))
            {
                return sin;
            }

            string number = FormatValue(value);
            string newline = TelcharTextTools.DetectNewLine(sin);
            // Splitting and joining with the script's own newline keeps its line endings as they
            // were.
            string[] lines = sin.Split(newline);

            for (int i = 0; i < lines.Length; i++)
            {
                string word = TelcharTextTools.ReadIndentAndWord(lines[i]).Item2;
                if (!word.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;

                string line = lines[i];
                int wordStart = IndexOfWord(line, word);
                if (wordStart < 0) continue;

                int valueStart = wordStart + word.Length;
                while (valueStart < line.Length && (line[valueStart] == ' ' || line[valueStart] == '\t'))
                {
                    valueStart++;
                }

                int valueEnd = valueStart;
                // The value ends at whitespace or at "//", so in "gauss_fwhm 0.5//fit" the token
                // is "0.5".
                while (valueEnd < line.Length && !char.IsWhiteSpace(line[valueEnd])
                       && !(line[valueEnd] == '/' && valueEnd + 1 < line.Length && line[valueEnd + 1] == '/'))
                {
                    valueEnd++;
                }

                // Only the value token is swapped. The indent, the word, the spacing and any
                // trailing text such as a // comment stay. Only the first matching line changes.
                lines[i] = line.Substring(0, valueStart) + number + line.Substring(valueEnd);
                return string.Join(newline, lines);
            }

            // No such entry: create it.
            return TelcharTextTools.InsertExperimentalChild(sin, FormattableString.Invariant($"{name} {number}"));
        }
        #endregion

        #region Residual measurements for the truncation decisions

        /// <summary>
        /// The background level and the peak height in one observed profile, estimated from the
        /// profile itself: the background as a low quantile of the counts (it is the level the
        /// tails settle on) and the height as the distance from that level up to the maximum.
        /// </summary>
        public static (double Background, double PeakHeight) EstimateBackgroundAndPeakHeight(
            double[] yc, double backgroundQuantile)
        {
            if (yc == null || yc.Length == 0)
            {
                return (0.0, 0.0);
            }

            // Example: counts {1, 2, 3, 10} with quantile 0.25 give background 1.75 and height 10
            // - 1.75 = 8.25.
            double background = Quantile(yc, backgroundQuantile);
            double max = double.NegativeInfinity;
            foreach (double v in yc)
            {
                if (v > max) max = v;
            }

            double peakHeight = max - background;
            // A height of zero or below is reported as 0. This happens, for instance, with
            // quantile 1, where the background is the maximum.
            return (background, peakHeight > 0.0 ? peakHeight : 0.0);
        }

        /// <summary>
        /// The single number the decisions are made of: the largest part of the simulation that
        /// the truncated calculation does <em>not</em> contain — that is to say, the most
        /// intensity that was thrown away, point by point over the whole profile. (Points beyond
        /// the arrays' common range are ignored.)
        /// </summary>
        public static double MaxDiscarded(double[] reference, double[] less)
        {
            if (reference == null || less == null) return 0.0;

            int len = System.Math.Min(reference.Length, less.Length);
            // Starting at 0 means points where less exceeds reference never count, and the result
            // is never negative.
            double worst = 0.0;
            for (int i = 0; i < len; i++)
            {
                double d = reference[i] - less[i];
                if (d > worst) worst = d;
            }
            return worst;
        }

        #endregion

        #region Which way to move the truncation knobs

        /// <summary>
        /// Which way the truncation cutoff may move, given the profile's own dispersion and its
        /// peak height.
        /// </summary>
        /// <param name="sigma">The dispersion of the measurements: their standard uncertainty, or
        /// the residual's standard deviation when the profile carries no uncertainties.</param>
        ///
        /// <see cref="KnobDecision"/>
        public static KnobDecision DecideCutoff(
            double sigma, double i0max, double cutoff0,
            double loosenSigma, double tightenSlack, double targetSigmaFactor,
            double floor, double ceil, double minRelativeChange)
        {
            // Written as !(x > 0) so that NaN inputs also leave the cutoff where it is.
            if (!(sigma > 0.0) || !(i0max > 0.0) || !(cutoff0 > 0.0))
            {
                return new KnobDecision(TruncationDirection.None, cutoff0);
            }

            // The residual the cutoff leaves: the largest part of the signal thrown away.
            double residual = cutoff0 * i0max;

            // The neutral target: the cutoff at which the remaining signal is just
            // targetSigmaFactor dispersion units above the profile's own noise.
            double neutral = targetSigmaFactor * sigma / i0max;

            // Example: cutoff0 0.001 and i0max 1000 give residual 1. With sigma 0.2 and
            // loosenSigma 3, that exceeds 0.6, so the cutoff loosens toward neutral = 3 * 0.2 /
            // 1000 = 0.0006 (targetSigmaFactor 3).
            if (residual > loosenSigma * sigma)
            {
                // The cutoff clips a part of the signal that is distinguishable from the noise —
                // the profile's tails are being cut: it must come down. It is never raised here
                // — above cutoff0 the profile's tails would be cut even harder than with the
                // original value.
                return Decide(cutoff0, Clamp(neutral, floor, cutoff0), TruncationDirection.Loosen, minRelativeChange);
            }

            if (residual * tightenSlack < sigma)
            {
                // The discarded signal is lost in the noise: the cutoff may go up.
                return Decide(cutoff0, Clamp(neutral, cutoff0, ceil), TruncationDirection.Tighten, minRelativeChange);
            }

            // Between the loosen and tighten thresholds the cutoff stays.
            return new KnobDecision(TruncationDirection.None, cutoff0);
        }

        /// <summary>
        /// Which way the wall — half the experimental profile's extent — may move.
        /// </summary>
        /// <param name="sigma">The dispersion of the measurements, see DecideCutoff</param>
        /// <param name="profileXMax0Eff">The limit the wall had during the evaluations.</param>
        /// <param name="wallExtentR">Half the profile's extent; a non-positive value means it
        /// can't be made out, and nothing moves.</param>
        /// <param name="wallLeftover">The largest part of the signal beyond the wall.</param>
        /// <param name="safety">The factor the extent is widened by to give the recommended wall.</param>
        /// <see cref="DecideCutoff"/>
        public static KnobDecision DecideWall(
            double sigma, double profileXMax0Eff, double wallExtentR, double wallLeftover,
            double loosenSigma, double tightenSlack, double safety, double floor, double cap,
            double minRelativeChange)
        {
            if (!(sigma > 0.0) || !(wallExtentR > 0.0))
            {
                return new KnobDecision(TruncationDirection.None, profileXMax0Eff);
            }

            // Example: extent 1.5 with safety 2 recommends 3, before clamping to [floor, cap].
            double recommended = Clamp(wallExtentR * safety, floor, cap);

            // Loosening is checked first. It needs both leftover signal above the noise threshold
            // and a recommended wall wider than the current one.
            if (wallLeftover > loosenSigma * sigma && recommended > profileXMax0Eff)
            {
                // The profile is still being sampled at its edge: it must grow.
                return Decide(profileXMax0Eff, recommended, TruncationDirection.Loosen, minRelativeChange);
            }

            // The wall is generous beyond the profile's extent: it may shrink.
            if (recommended < profileXMax0Eff
                && profileXMax0Eff > wallExtentR * tightenSlack)
            {
                // Example: current 4, extent 1.5, tightenSlack 2. Since 4 exceeds 3, the wall
                // shrinks to the recommended 3, a relative change of 0.25.
                return Decide(profileXMax0Eff, recommended, TruncationDirection.Tighten, minRelativeChange);
            }

            return new KnobDecision(TruncationDirection.None, profileXMax0Eff);
        }

        #endregion

        private static KnobDecision Decide(double current, double target, TruncationDirection direction, double minRelativeChange)
        {
            // The change is measured against the larger magnitude: moving 0.001 to 0.0006 is
            // 0.0004 / 0.001 = 0.4. A change below minRelativeChange, two zero values or a NaN
            // target give None with the current value.
            double scale = System.Math.Max(System.Math.Abs(current), System.Math.Abs(target));
            bool changes = scale > 0.0 && System.Math.Abs(current - target) / scale >= minRelativeChange;
            return changes
                ? new KnobDecision(direction, target)
                : new KnobDecision(TruncationDirection.None, current);
        }

        /// <summary>
        /// When min exceeds max, min wins.
        /// </summary>
        private static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);

        private static double Quantile(double[] data, double q)
        {
            // Sorting a copy keeps the caller's profile in its order.
            var sorted = (double[])data.Clone();
            Array.Sort(sorted);
            if (sorted.Length == 1) return sorted[0];

            // q is clamped to [0, 1], and the value is interpolated linearly between neighbours.
            // For example, four points with q 0.25 sit at position 0.75.
            double position = Clamp(q, 0.0, 1.0) * (sorted.Length - 1);
            int lower = (int)System.Math.Floor(position);
            int upper = (int)System.Math.Ceiling(position);
            double fraction = position - lower;
            return sorted[lower] + (sorted[upper] - sorted[lower]) * fraction;
        }

        /// <summary>
        /// Up to nine decimals and never exponent notation, so 1.23456789012 is written 1.23456789.
        /// </summary>
        private static string FormatValue(double value)
            // The invariant culture, and never "round-trip": a block's values are meant to be read.
            => value.ToString("0.#########", CultureInfo.InvariantCulture);

        #region One-line helpers (position-preserving, so the caller can rewrite in place)

        private static int IndexOfWord(string line, string word)
        {
            int start = 0;
            while (start < line.Length && (line[start] == ' ' || line[start] == '\t')) start++;

            // The word must start the line after spaces or tabs, compared case-insensitively;
            // otherwise -1. Only the word's own characters are compared, and what follows it is
            // not checked.
            return start + word.Length <= line.Length
                   && string.Compare(line, start, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                   ? start : -1;
        }

        /// The first token on the line, after the word: the knob's value, in its own spelling.
        private static string FirstValueToken(string line, string word)
        {
            int wordStart = IndexOfWord(line, word);
            if (wordStart < 0) return null;

            int valueStart = wordStart + word.Length;
            while (valueStart < line.Length && (line[valueStart] == ' ' || line[valueStart] == '\t')) valueStart++;

            int valueEnd = valueStart;
            while (valueEnd < line.Length && !char.IsWhiteSpace(line[valueEnd])
                   && !(line[valueEnd] == '/' && valueEnd + 1 < line.Length && line[valueEnd + 1] == '/'))
            {
                valueEnd++;
            }

            // No token after the word, as in "name" alone or "name // note", gives null.
            return valueEnd > valueStart ? line[valueStart..valueEnd] : null;
        }

        #endregion
    }
}
