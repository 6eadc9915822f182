namespace Pelrenia.Objects.Atoms;

/// <summary>
/// Converts between an isotropic displacement Uiso and the anisotropic terms U11..U23 (CIF
/// convention, on the reciprocal axes) of a cell given by its lengths and angles in degrees.
/// </summary>
public static class AnisotropicDisplacementConverter
{
    /// <summary>The anisotropic terms of an isotropic displacement: Uii = Uiso, Uij = Uiso cos(angle*) between the reciprocal axes.</summary>
    public static (double u11, double u22, double u33, double u12, double u13, double u23) UisoToUanis(
        double uiso, double a, double b, double c, double alpha, double beta, double gamma)
    {
        var (_, cosAlphaStar, cosBetaStar, cosGammaStar) = Reciprocal(a, b, c, alpha, beta, gamma);
        return (uiso, uiso, uiso, uiso * cosGammaStar, uiso * cosBetaStar, uiso * cosAlphaStar);
    }

    /// <summary>The equivalent isotropic displacement Ueq = 1/3 Σ Uij a*i a*j (ai·aj).</summary>
    public static double UanisToUiso(double u11, double u22, double u33, double u12, double u13, double u23,
        double a, double b, double c, double alpha, double beta, double gamma)
    {
        var (star, _, _, _) = Reciprocal(a, b, c, alpha, beta, gamma);
        double aa = a * star[0], bb = b * star[1], cc = c * star[2];
        return (u11 * aa * aa + u22 * bb * bb + u33 * cc * cc
            + 2 * u12 * aa * bb * Cos(gamma) + 2 * u13 * aa * cc * Cos(beta) + 2 * u23 * bb * cc * Cos(alpha)) / 3.0;
    }

    // Reciprocal lengths a*, b*, c* and the cosines of the reciprocal angles.
    private static (double[] star, double cosAlphaStar, double cosBetaStar, double cosGammaStar) Reciprocal(
        double a, double b, double c, double alpha, double beta, double gamma)
    {
        double ca = Cos(alpha), cb = Cos(beta), cg = Cos(gamma);
        double sa = Sin(alpha), sb = Sin(beta), sg = Sin(gamma);
        double volume = a * b * c * System.Math.Sqrt(1 - ca * ca - cb * cb - cg * cg + 2 * ca * cb * cg);
        double[] star = [b * c * sa / volume, a * c * sb / volume, a * b * sg / volume];
        return (star, (cb * cg - ca) / (sb * sg), (ca * cg - cb) / (sa * sg), (ca * cb - cg) / (sa * sb));
    }

    private static double Cos(double degrees) => System.Math.Cos(degrees * System.Math.PI / 180.0);
    private static double Sin(double degrees) => System.Math.Sin(degrees * System.Math.PI / 180.0);
}
