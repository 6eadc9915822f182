namespace Pelrenia.Math;

/// <summary>Relations between the lines of one radiation (Kα₁/Kα₂ doublet).</summary>
public static partial class DiffractionMethods
{
    /// <summary>
    /// The 2θ (degrees) at which wavelength <paramref name="lambdaMain"/> reflects the spacing that
    /// wavelength <paramref name="lambdaLine"/> reflects at <paramref name="twoTheta"/>:
    /// 2 asin(λmain sin θ / λline); NaN when no such angle exists.
    /// </summary>
    public static double GetEquivalentXRadiationLine(double twoTheta, double lambdaMain, double lambdaLine) =>
        2 * System.Math.Asin(lambdaMain * System.Math.Sin(twoTheta * System.Math.PI / 360) / lambdaLine) * 180 / System.Math.PI;

    /// <summary>
    /// The separation 2θ(Kα₂) − 2θ(Kα₁) (degrees) of the doublet whose Kα₂ line lies at
    /// <paramref name="twoTheta"/>.
    /// </summary>
    public static double KAlpha2DoubletShift(double twoTheta, double lambda1, double lambda2) =>
        twoTheta - GetEquivalentXRadiationLine(twoTheta, lambda1, lambda2);

    /// <summary>
    /// Rachinger's strip: scanning upwards, the Kα₁ intensity at each point is the measured one less
    /// <paramref name="intensityRatio"/> times the Kα₁ intensity already found at the doublet's Kα₁
    /// position (linear interpolation; a position between the previous point and this one is solved
    /// for exactly). Points whose Kα₁ position lies below the pattern keep their intensity.
    /// Returns the Kα₁ pattern.
    /// </summary>
    public static double[] RachingerStripKAlpha2(double[] x, double[] y, double lambda1, double lambda2, double intensityRatio)
    {
        var n = y.Length;
        var alpha1 = new double[n];
        var j = 0;
        for (var i = 0; i < n; i++)
        {
            var x1 = GetEquivalentXRadiationLine(x[i], lambda1, lambda2);
            if (double.IsNaN(x1) || x1 < x[0] || i == 0)
            {
                alpha1[i] = y[i];
                continue;
            }
            while (j + 1 < i && x[j + 1] <= x1)
                j++;
            var b = x[j + 1] == x[j] ? 0 : (x1 - x[j]) / (x[j + 1] - x[j]);
            if (j + 1 == i)
                // I1(i) = y(i) − k·[(1 − b)·I1(j) + b·I1(i)]
                alpha1[i] = (y[i] - intensityRatio * (1 - b) * alpha1[j]) / (1 + intensityRatio * b);
            else
                alpha1[i] = y[i] - intensityRatio * ((1 - b) * alpha1[j] + b * alpha1[j + 1]);
        }
        return alpha1;
    }
}
