namespace Pelrenia.CIF;

/// <summary>Vectors and 3×3 matrices of lattice geometry, and displacement tensors carried by an operation.</summary>
internal static class LatticeGeometry
{
    public static double[,] ToDouble(int[,] m)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) r[i, j] = m[i, j];
        return r;
    }

    public static double[,] Multiply(double[,] a, double[,] b) => SettingTransformation.Multiply(a, b);

    public static double[] Multiply(double[,] m, double[] v) =>
        [m[0, 0] * v[0] + m[0, 1] * v[1] + m[0, 2] * v[2], m[1, 0] * v[0] + m[1, 1] * v[1] + m[1, 2] * v[2], m[2, 0] * v[0] + m[2, 1] * v[1] + m[2, 2] * v[2]];

    public static double[,] Inverse(double[,] m) => SettingTransformation.Inverse(m);

    public static double[,] Transpose(double[,] m) => SettingTransformation.Transpose(m);

    public static double[] Add(double[] a, double[] b) => [a[0] + b[0], a[1] + b[1], a[2] + b[2]];

    public static double[] Subtract(double[] a, double[] b) => [a[0] - b[0], a[1] - b[1], a[2] - b[2]];

    public static double[] Scale(double[] a, double s) => [a[0] * s, a[1] * s, a[2] * s];

    public static double Norm(double[] a) => System.Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2]);

    /// <summary>
    /// U11 U22 U33 U12 U13 U23 of one lattice carried by the fractional operation <paramref name="r"/>
    /// into another lattice: β = 2π² a*ᵢ a*ⱼ Uᵢⱼ turns as R·β·Rᵀ and is read back with the new reciprocal lengths.
    /// </summary>
    public static double[] TransformAdp(double[] u, double[] fromLattice, double[,] r, double[] toLattice)
    {
        double[] from = ReciprocalLengths(fromLattice), to = ReciprocalLengths(toLattice);
        double[,] beta = { { u[0], u[3], u[4] }, { u[3], u[1], u[5] }, { u[4], u[5], u[2] } };
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) beta[i, j] *= from[i] * from[j];
        double[,] turned = Multiply(Multiply(r, beta), Transpose(r));
        double U(int i, int j) => turned[i, j] / (to[i] * to[j]);
        return [U(0, 0), U(1, 1), U(2, 2), U(0, 1), U(0, 2), U(1, 2)];
    }

    private static double[] ReciprocalLengths(double[] lattice)
    {
        double[,] g = Inverse(Pelrenia.Math.CrystallographyMethods.MetricArray(lattice));
        return [System.Math.Sqrt(g[0, 0]), System.Math.Sqrt(g[1, 1]), System.Math.Sqrt(g[2, 2])];
    }
}
