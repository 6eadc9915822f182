namespace Viewer3D.Crystal;

/// <summary>
/// The eigenvalues and eigenvectors of a symmetric 3×3 matrix, computed by Jacobi rotations.
/// </summary>
internal static class SymmetricEigen3
{
    /// <summary>The eigenvalues in ascending order, and the eigenvectors as the columns of the
    /// second array, paired with them.</summary>
    public static (double[] Values, double[,] Vectors) Solve(double[,] matrix)
    {
        // The sweeps update the matrix, so it is copied; the caller's stays untouched.
        var a = (double[,])matrix.Clone();
        // Starts as identity so the accumulated rotations are exactly the eigenvector columns.
        var v = new[,] { { 1.0, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

        // Fifty sweeps is a hard cap; a 3×3 matrix normally converges in a handful, and the loop
        // ends with whatever diagonal it has reached.
        for (int sweep = 0; sweep < 50; sweep++)
        {
            double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
            double scale = Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]);
            // Convergence is relative to the diagonal's size; the equality with zero covers an
            // all-zero matrix, whose scale is also zero.
            if (off <= 1e-15 * scale || off == 0)
                break;
            // One sweep visits the pairs (0,1), (0,2), (1,2) in that order.
            for (int p = 0; p < 2; p++)
                for (int q = p + 1; q < 3; q++)
                    Rotate(a, v, p, q);
        }

        var order = new[] { 0, 1, 2 };
        // Sorting indices rather than values keeps each eigenvalue paired with its own column of
        // v.
        Array.Sort(order, (x, y) => a[x, x].CompareTo(a[y, y]));

        var values = new double[3];
        var vectors = new double[3, 3];
        for (int k = 0; k < 3; k++)
        {
            values[k] = a[order[k], order[k]];
            for (int row = 0; row < 3; row++)
                vectors[row, k] = v[row, order[k]];
        }
        return (values, vectors);
    }

    /// <summary>One Givens rotation that zeroes element (p, q), accumulating it into the
    /// eigenvector matrix. Only rows and columns p and q change.</summary>
    private static void Rotate(double[,] a, double[,] v, int p, int q)
    {
        double apq = a[p, q];
        // Nothing to zero; this also avoids dividing by zero in tau.
        if (apq == 0)
            return;

        // The smaller rotation angle, which is what keeps the method convergent.
        double tau = (a[q, q] - a[p, p]) / (2 * apq);
        // t is the smaller root of t² + 2τt − 1 = 0, so |t| ≤ 1; a tau of zero picks t = 1, a 45°
        // rotation.
        double t = Math.Sign(tau == 0 ? 1 : tau) / (Math.Abs(tau) + Math.Sqrt(tau * tau + 1));
        double c = 1 / Math.Sqrt(t * t + 1);
        double s = t * c;

        // A × R, then R' × (A × R).
        for (int i = 0; i < 3; i++)
        {
            double aip = a[i, p], aiq = a[i, q];
            // Column update first, then the row update reads the new values: the order makes this
            // Rᵀ·A·R.
            a[i, p] = c * aip - s * aiq;
            a[i, q] = s * aip + c * aiq;
        }
        for (int i = 0; i < 3; i++)
        {
            double api = a[p, i], aqi = a[q, i];
            a[p, i] = c * api - s * aqi;
            a[q, i] = s * api + c * aqi;
        }
        for (int i = 0; i < 3; i++)
        {
            double vip = v[i, p], viq = v[i, q];
            // Only columns of v change, since eigenvectors accumulate as V·R.
            v[i, p] = c * vip - s * viq;
            v[i, q] = s * vip + c * viq;
        }
    }
}
