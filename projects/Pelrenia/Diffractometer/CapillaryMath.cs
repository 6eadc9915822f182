using System;
using BaseLibrary.Math;
using Pelrenia.Math;

namespace Pelrenia.Diffractometer;

/// <summary>
///     Absorption and illumination geometry of a cylindrical capillary sample, based on Sabine's absorption factors
///     from the library.
/// </summary>
internal static class CapillaryMath {
	/// <summary>
	///     Upper limit of the reduced absorption <c>muR</c> for the library's capillary absorption factors.
	/// </summary>
	public const double EngineAbsorptionMaxMuR = 7.0;

	private const int RadialNodes = 32;
	private const int AngularNodes = 64;
	private const double OptimumSearchMaxMuR = 6.0;
	private const int OptimumGridPoints = 600;

	/// <summary>
	/// Radial nodes are built once and shared by every Disc call.
	/// </summary>
	private static readonly (double[] X, double[] W) Radial = GaussLegendreOnUnitInterval(RadialNodes);

	/// <summary>
	/// Built on first use and cached, since it calls the Sabine factors 1200 times.
	/// </summary>
	private static readonly Lazy<(double[] Mu, double[] Al, double[] Ab)> OptimumTable = new(BuildOptimumTable);

	/// <summary>
	///     Absorption factor of a cylindrical capillary at diffraction angle <c>twoThetaDeg</c> and reduced absorption
	///     <c>muR</c>, from Sabine's <c>A_L</c> and <c>A_B</c>.
	/// </summary>
	public static double AbsorptionFactor(double twoThetaDeg, double muR)
		=> DiffractionMethods.Absorption(twoThetaDeg, double.NaN, double.NaN,
			DiffractionMethods.SabineAL(muR), DiffractionMethods.SabineAB(muR), false);

	/// <summary>
	///     Fraction of the cross-section of a capillary of diameter <c>diameterMm</c> inside a centred beam of width
	///     <c>beamWidthMm</c>: <c>(2 / pi) (asin w + w sqrt(1 - w^2))</c> with <c>w</c> the width over the diameter,
	///     unity when the beam is wider than the capillary.
	/// </summary>
	public static double IlluminatedFraction(double beamWidthMm, double diameterMm)
	{
		var w = beamWidthMm / diameterMm;
		// w at or above 1 means the beam covers the whole section; Asin would return NaN beyond 1.
		// Example: w = 0.5 gives about 0.609.
		return w >= 1.0 ? 1.0 : 2.0 / System.Math.PI * (System.Math.Asin(w) + w * System.Math.Sqrt(1.0 - w * w));
	}

	/// <summary>
	///     Root-mean-square extents, in mm, of the part of the capillary cross-section a centred beam of width
	///     <c>beamWidthMm</c> illuminates: X across the beam, Y along it.
	/// </summary>
	public static (double X, double Y) IlluminatedSigmasMm(double beamWidthMm, double diameterMm)
	{
		double R = diameterMm / 2.0;
		// Beam half-width is clamped to the radius so cs stays real and Asin stays in range.
		double W = System.Math.Min(beamWidthMm, diameterMm) / 2.0;
		double cs = System.Math.Sqrt(R * R - W * W);
		double angle = System.Math.Asin(W / R);
		double e = R * R * R * R;
		double area = (W * cs + R * R * angle) / 2.0;
		// Second moments of the band |x| <= W inside the disc, divided by half its area; the
		// halves cancel by symmetry.
		double m2x = (W / 8.0 * (2 * W * W - R * R) * cs + e / 8.0 * angle) / area;
		double m2y = (W / 8.0 * (5 * R * R - 2 * W * W) * cs + 3 * e / 8.0 * angle) / (3 * area);
		return (System.Math.Sqrt(m2x), System.Math.Sqrt(m2y));
	}

	/// <summary>
	///     Fraction of a beam of width <c>beamWidthMm</c> that falls on a capillary of diameter <c>diameterMm</c>.
	/// </summary>
	public static double BeamFractionOnSample(double beamWidthMm, double diameterMm)
		=> System.Math.Min(1.0, diameterMm / beamWidthMm);

	/// <summary>
	///     Peak shift, in degrees, caused by the absorption-weighted centroid of the illuminated cross-section being
	///     displaced from the capillary centre, for a detector at <c>detectorDistanceMm</c>.
	/// </summary>
	public static double AbsorptionShiftDeg(double twoThetaDeg, double muR, double capillaryRadiusMm, double detectorDistanceMm)
	{
		var (_, xCentroid, yCentroid) = Disc(twoThetaDeg, muR);
		return CentroidShiftDeg(twoThetaDeg, xCentroid, yCentroid, capillaryRadiusMm, detectorDistanceMm);
	}

	internal static double CentroidShiftDeg(double twoThetaDeg, double xCentroid, double yCentroid, double capillaryRadiusMm, double detectorDistanceMm)
	{
		var theta = MathMethods.Radians(twoThetaDeg);
		return MathMethods.Degrees(
			System.Math.Asin((yCentroid * System.Math.Cos(theta) - xCentroid * System.Math.Sin(theta)) * capillaryRadiusMm / detectorDistanceMm));
	}

	/// <summary>
	///     Peak shift from the library's capillary absorption correction.
	/// </summary>
	public static double EngineAbsorptionShiftDeg(double twoThetaDeg, double muR)
		=> DiffractionMethods.ShiftCapillaryMu(twoThetaDeg, muR);

	/// <summary>
	///     muR that maximizes <c>muR (A_L cos^2 theta + A_B sin^2 theta)</c> on the tabulated grid, refined by parabolic
	///     interpolation. Returns NaN when the maximum lies at an end of the table, which covers muR up to 6.
	/// </summary>
	public static double OptimalMuR(double twoThetaDeg)
	{
		var (table, a, b) = OptimumTable.Value;
		double phi = MathMethods.Radians(twoThetaDeg / 2.0);
		double cos2 = System.Math.Cos(phi) * System.Math.Cos(phi), sin2 = System.Math.Sin(phi) * System.Math.Sin(phi);
		int best = 0;
		double over = double.NegativeInfinity;
		for (int i = 0; i < table.Length; i++) {
			double g = a[i] * cos2 + b[i] * sin2;
			if (g > over) { over = g; best = i; }
		}

		// At a table end the peak may lie outside (0, 6], so no interpolated value is returned.
		if (best == 0 || best == table.Length - 1) return double.NaN;
		double gm = a[best - 1] * cos2 + b[best - 1] * sin2;
		double gp = a[best + 1] * cos2 + b[best + 1] * sin2;
		double step = table[1] - table[0];
		// Vertex of the parabola through three equally spaced samples; the offset stays within one
		// step of the best grid point.
		return table[best] + step * (gm - gp) / (2.0 * (gm - 2.0 * over + gp));
	}

	/// <summary>
	///     Absorption-weighted integral over a disc of unit radius, with the incident beam along <c>+x</c> and the
	///     diffracted beam leaving at <c>twoThetaDeg</c>: the transmitted weight divided by pi, and the centroid
	///     (X, Y) of the transmitted intensity in units of the radius.
	/// </summary>
	internal static (double Weight, double X, double Y) Disc(double twoThetaDeg, double muR)
	{
		double phi = MathMethods.Radians(twoThetaDeg);
		double cos2 = System.Math.Cos(phi), sin2 = System.Math.Sin(phi);
		double sum = 0, x = 0, y = 0;
		for (int k = 0; k < RadialNodes; k++) {
			double p = Radial.X[k];
			double w = Radial.W[k] * p * (2.0 * System.Math.PI / AngularNodes); // angular step times r dr
			for (int l = 0; l < AngularNodes; l++) {
				double eta = 2 * System.Math.PI * (l + 0.5) / AngularNodes;
				double X0 = p * System.Math.Cos(eta), Y0 = p * System.Math.Sin(eta);
				// Incident path from the entry point on the circle at negative x to the point (X0,
				// Y0); the Max guards against rounding just outside the unit circle.
				double tExit = X0 + System.Math.Sqrt(System.Math.Max(0.0, 1.0 - Y0 * Y0));
				double uExit = X0 * cos2 + Y0 * sin2;
				// Positive root of the exit along direction (cos 2theta, sin 2theta); here p^2 - 1
				// <= 0 keeps the discriminant nonnegative.
				double depth = -uExit + System.Math.Sqrt(System.Math.Max(0.0, uExit * uExit - (p * p - 1.0)));
				double s = System.Math.Exp(-muR * (tExit + depth)) * w;
				sum += s;
				x += s * X0;
				y += s * Y0;
			}
		}

		// Dividing by pi, the area of the unit disc, makes the weight 1 at muR = 0.
		return (sum / System.Math.PI, x / sum, y / sum);
	}

	// Columns muR, muR * A_L(muR) and muR * A_B(muR) on a uniform grid over (0, 6].
	private static (double[] Mu, double[] Al, double[] Ab) BuildOptimumTable()
	{
		double[] mu = new double[OptimumGridPoints], al = new double[OptimumGridPoints], ab = new double[OptimumGridPoints];
		for (int i = 0; i < OptimumGridPoints; i++) {
			// Grid starts at one step, 0.01, rather than zero, so the first column never sits at
			// muR = 0.
			mu[i] = OptimumSearchMaxMuR * (i + 1) / OptimumGridPoints;
			al[i] = mu[i] * DiffractionMethods.SabineAL(mu[i]);
			ab[i] = mu[i] * DiffractionMethods.SabineAB(mu[i]);
		}

		return (mu, al, ab);
	}

	/// <summary>Gauss-Legendre nodes and weights of order n on [0, 1].</summary>
	internal static (double[] X, double[] W) GaussLegendreOnUnitInterval(int n)
	{
		double[] x = new double[n], w = new double[n];
		for (int i = 0; i < n; i++) {
			// Chebyshev-like initial guess for the i-th root of P_n; Newton then converges to the
			// descending roots.
			double z = System.Math.Cos(System.Math.PI * (i + 0.75) / (n + 0.5)), pp = 1.0;
			for (int iter = 0; iter < 100; iter++) {
				double p0 = 1.0, p1 = z;
				// Three-term recurrence builds P_n(z) in p1 and P_{n-1}(z) in p0.
				for (int k = 2; k <= n; k++) { (p0, p1) = (p1, ((2 * k - 1) * z * p1 - (k - 1) * p0) / k); }

				pp = n * (z * p1 - p0) / (z * z - 1.0);
				double step = p1 / pp;
				z -= step;
				if (System.Math.Abs(step) < 1e-15) break;
			}

			x[i] = (z + 1.0) / 2.0;
			// Standard weight 2/((1 - z^2) P_n'^2), halved for the map from [-1, 1] onto [0, 1].
			w[i] = 1.0 / ((1.0 - z * z) * pp * pp);
		}

		return (x, w);
	}
}
