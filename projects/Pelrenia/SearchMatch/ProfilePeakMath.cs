namespace Pelrenia.SearchMatch
{
    using System.Globalization;

    /// <summary>
    /// Shared peak-math helpers: the Caglioti FWHM(2θ) formula of a <c>psVoigt</c>
    /// seed plus the continuous η(θ) = NA + NB·θ + NC·θ² model parsed from the
    /// same line.
    /// </summary>
    public static class ProfilePeakMath
    {
        /// <summary>Neutral Voigt/Gauss mix seeded when a row carries no parseable η.</summary>
        public const double DefaultEta = 0.5;

        /// <summary>FWHM² (deg² at 2θ) from a <c>psVoigt</c> seed's Caglioti U/V/W plus profile P.</summary>
        public static double CagliotiFwhmSquared(double u, double v, double w, double p, double twoThetaDeg)
        {
            // θ is half of 2θ and in radians here, unlike EtaAt, which takes θ in degrees. With
            // the default seed (U 0.0001, V 0, W 0.02, P 0) at 2θ = 90°: tan θ = 1, so FWHM² =
            // 0.0001 + 0.02 = 0.0201.
            var theta = (twoThetaDeg / 2d) * (System.Math.PI / 180d);
            var t = System.Math.Tan(theta);
            var c = System.Math.Cos(theta);
            // The result is FWHM squared, not FWHM. A negative V or U can drive it below zero, so
            // callers must check its sign before taking a square root.
            return (u * t * t) + (v * t) + w + (p / (c * c));
        }

        /// <summary>True if the U/V/W/P seed yields a positive FWHM² at every point of the 2–160° 2θ grid; seeds that don't must not be plot-aligned or line-masked.</summary>
        public static bool IsCagliotiSeedPositiveOverRange(double u, double v, double w, double p)
        {
            // The grid holds 159 integer points from 2° to 160° inclusive. Any single point that
            // is non-positive or NaN rejects the whole seed.
            for (double two = 2d; two <= 160d; two += 1d)
            {
                var fwhm2 = CagliotiFwhmSquared(u, v, w, p, two);
                // 1e-9 deg² is the floor, so a FWHM² that is only barely positive still counts as
                // degenerate.
                if (double.IsNaN(fwhm2) || fwhm2 <= 1e-9d)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True if the <c>psVoigt</c> Caglioti seed yields FWHM(2θ) in the usable range
        /// over the 2–160° grid (not degenerate negative or tens-of-degree blobs).
        /// </summary>
        public static bool IsProfileFwhmSane(string psVoigtLine)
        {
            if (string.IsNullOrWhiteSpace(psVoigtLine))
            {
                return false;
            }

            // A null separator array splits on any whitespace, so tabs and runs of spaces both
            // separate columns.
            var parts = psVoigtLine.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
            var inv = CultureInfo.InvariantCulture;
            var ns = NumberStyles.Float;
            double u, v, w, p;
            // Only the keyword and the first four numbers are needed. The η columns are not
            // checked here, so a line with just U/V/W/P can pass.
            if (parts.Length < 5
                || !parts[0].Equals("psVoigt", StringComparison.OrdinalIgnoreCase)
                || !double.TryParse(parts[1], ns, inv, out u)
                || !double.TryParse(parts[2], ns, inv, out v)
                || !double.TryParse(parts[3], ns, inv, out w)
                || !double.TryParse(parts[4], ns, inv, out p))
            {
                return false;
            }

            for (double two = 2d; two <= 160d; two += 1d)
            {
                var fwhm2 = CagliotiFwhmSquared(u, v, w, p, two);
                // The upper bound of 25 deg² means a FWHM above 5° anywhere on the grid fails. The
                // lower bound matches IsCagliotiSeedPositiveOverRange.
                if (double.IsNaN(fwhm2) || fwhm2 <= 1e-9d || fwhm2 > 25d)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the continuous η model η(θ) = NA + NB·θ + NC·θ² (θ = 2θ/2, deg) from the
        /// coefficients in columns 6–8 of a <c>psVoigt</c> profile line. Returns [NA, NB, NC],
        /// or null when the line is not such a line or NA does not parse; NB and NC default to 0.
        /// </summary>
        public static double[] ParsePsVoigtEtaCoef(string psVoigtLine)
        {
            if (string.IsNullOrWhiteSpace(psVoigtLine))
            {
                return null;
            }

            var parts = psVoigtLine.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
            // All eight columns must be present, even though NB and NC fall back to 0 when they
            // fail to parse. A shorter line yields null instead of zero defaults.
            if (parts.Length < 8 || !parts[0].Equals("psVoigt", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var inv = CultureInfo.InvariantCulture;
            if (!double.TryParse(parts[5], NumberStyles.Float, inv, out var na))
            {
                return null;
            }

            // A present but unparseable NB or NC becomes 0 rather than rejecting the line. Only NA
            // is mandatory.
            var nb = double.TryParse(parts[6], NumberStyles.Float, inv, out var pb) ? pb : 0.0;
            var nc = double.TryParse(parts[7], NumberStyles.Float, inv, out var pc) ? pc : 0.0;
            return [na, nb, nc];
        }

        /// <summary>Evaluates the η quadratic model at 2θ: η(θ) = NA + NB·θ + NC·θ² with θ = 2θ/2, clamped to [0, 1].</summary>
        public static double EtaAt(double[] coef, double twoTheta, double defaultEta = DefaultEta)
        {
            if (coef == null || coef.Length == 0)
            {
                return defaultEta;
            }

            // θ stays in degrees, so NB and NC are per degree. With NA 0.3 and NB 0.01 at 2θ =
            // 40°: t = 20, so η = 0.5.
            var t = twoTheta / 2.0;
            var eta = coef[0]
                      + (coef.Length > 1 ? coef[1] * t : 0.0)
                      + (coef.Length > 2 ? coef[2] * t * t : 0.0);
            // The clamp keeps η a valid Lorentz fraction, because the quadratic can leave [0, 1]
            // at high or low angles.
            return System.Math.Clamp(eta, 0.0, 1.0);
        }
    }
}
