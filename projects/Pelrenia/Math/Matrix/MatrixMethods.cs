/*
 * Provides two dense decompositions over iMatrix: a cyclic Jacobi eigen-solver for symmetric
 * matrices and an inverse built from an LU factorization. Both work on private copies, so the
 * caller's matrix is never written. Both report success as a bool alongside their out results. The
 * eigen-solver keeps rotating its copy until the off-diagonal mass is negligible and accumulates
 * every rotation into the eigenvector matrix. The inverse factors its copy in place with row
 * pivoting, then solves one unit column at a time.
 */
namespace Pelrenia.Math.Matrix;

/// <summary>Decompositions of the matrices the least-squares engine builds.</summary>
public static class MatrixMethods
{
    /// <summary>
    /// Eigen-decomposition of a symmetric matrix by cyclic Jacobi rotations: the eigenvalues in
    /// ascending order and the eigenvectors as the columns of <paramref name="eigenvectors"/>.
    /// Returns false when the off-diagonal part does not vanish within <paramref name="maxSweeps"/> sweeps.
    /// </summary>
    public static bool SymmetricEigen(iMatrix matrix, out double[] eigenvalues, out MatrixArrays eigenvectors, int maxSweeps)
    {
        // Only RowCount is read, so the input is taken to be square.
        int n = matrix.RowCount;
        var a = new double[n, n];
        var v = new double[n, n];
        // The v array starts as the identity, so the rotations applied to it multiply into the
        // eigenvector matrix.
        for (int i = 0; i < n; i++)
        {
            v[i, i] = 1;
            // Averaging each entry with its transpose makes the working copy exactly symmetric, so
            // a slightly asymmetric input still gives valid rotations.
            for (int j = 0; j < n; j++)
                a[i, j] = 0.5 * (matrix[i, j] + matrix[j, i]);
        }

        // A 0×0 or 1×1 matrix is already diagonal: the sweep loop is skipped and the method
        // returns true.
        bool converged = n < 2;
        for (int sweep = 0; sweep < maxSweeps && !converged; sweep++)
        {
            double off = 0, scale = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    if (i != j) off += a[i, j] * a[i, j];
                    else scale += a[i, j] * a[i, j];
            // Convergence is reached when the squared off-diagonal sum is at most 1e-30 of the
            // squared diagonal sum. For example, diagonal squares summing to 4 allow off-diagonal
            // squares up to 4e-30. The Epsilon floor lets an all-zero matrix converge with off =
            // 0.
            if (off <= 1e-30 * System.Math.Max(scale, double.Epsilon))
            {
                converged = true;
                break;
            }

            for (int p = 0; p < n - 1; p++)
                for (int q = p + 1; q < n; q++)
                {
                    if (a[p, q] == 0) continue;
                    // t is the smaller-magnitude root of t² + 2θt − 1 = 0, which keeps the
                    // rotation at or under 45° and zeroes a[p,q]. For example, equal diagonal
                    // entries give θ = 0, then t = 1 and c = s = 1/√2.
                    double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                    double t = System.Math.Sign(theta == 0 ? 1 : theta) / (System.Math.Abs(theta) + System.Math.Sqrt(theta * theta + 1));
                    double c = 1 / System.Math.Sqrt(t * t + 1), s = t * c;
                    // The rotation is applied to columns p and q, then to rows p and q. Both
                    // passes are needed to keep a symmetric while it moves toward diagonal.
                    for (int k = 0; k < n; k++)
                    {
                        double akp = a[k, p], akq = a[k, q];
                        a[k, p] = c * akp - s * akq;
                        a[k, q] = s * akp + c * akq;
                    }
                    for (int k = 0; k < n; k++)
                    {
                        double apk = a[p, k], aqk = a[q, k];
                        a[p, k] = c * apk - s * aqk;
                        a[q, k] = s * apk + c * aqk;
                    }
                    // The same rotation is applied to v's columns, so when the loop ends, column i
                    // of v belongs to the diagonal value a[i,i].
                    for (int k = 0; k < n; k++)
                    {
                        double vkp = v[k, p], vkq = v[k, q];
                        v[k, p] = c * vkp - s * vkq;
                        v[k, q] = s * vkp + c * vkq;
                    }
                }
        }

        // Indices are sorted by diagonal value to give ascending eigenvalues, and the same order
        // permutes v's columns so each eigenvector stays with its eigenvalue.
        int[] order = Enumerable.Range(0, n).OrderBy(i => a[i, i]).ToArray();
        eigenvalues = order.Select(i => a[i, i]).ToArray();
        eigenvectors = new MatrixArrays(n, n);
        for (int column = 0; column < n; column++)
            for (int row = 0; row < n; row++)
                eigenvectors[row, column] = v[row, order[column]];
        // When the sweeps run out, the partly diagonalized results are still returned, together
        // with false.
        return converged;
    }

    /// <summary>Inverse by LU decomposition with partial pivoting; false for a singular matrix.</summary>
    public static bool TryInverseLU(iMatrix matrix, out iMatrix inverse)
    {
        int n = matrix.RowCount;
        // The copy is factored in place. Below the diagonal it ends up holding L's multipliers,
        // with L's unit diagonal left implicit. On and above the diagonal it holds U.
        var lu = new MatrixArrays(matrix);
        // After the row swaps, pivot[i] holds the original row that now sits at row i.
        int[] pivot = Enumerable.Range(0, n).ToArray();
        inverse = null;
        for (int k = 0; k < n; k++)
        {
            // Partial pivoting picks the row at or below k with the largest magnitude in column k.
            int p = k;
            for (int i = k + 1; i < n; i++)
                if (System.Math.Abs(lu[i, k]) > System.Math.Abs(lu[p, k])) p = i;
            // A zero or non-finite pivot returns false, leaving inverse null.
            if (lu[p, k] == 0 || !double.IsFinite(lu[p, k])) return false;
            if (p != k)
            {
                for (int j = 0; j < n; j++) (lu[k, j], lu[p, j]) = (lu[p, j], lu[k, j]);
                (pivot[k], pivot[p]) = (pivot[p], pivot[k]);
            }
            for (int i = k + 1; i < n; i++)
            {
                lu[i, k] /= lu[k, k];
                for (int j = k + 1; j < n; j++) lu[i, j] -= lu[i, k] * lu[k, j];
            }
        }

        // Each column c of the inverse solves LU x = P e_c. Row i of the permuted right-hand side
        // is 1 exactly when pivot[i] == c.
        var result = new MatrixArrays(n, n);
        inverse = result;
        for (int column = 0; column < n; column++)
        {
            var x = new double[n];
            // Forward substitution with L, whose diagonal is 1, so there is no division here.
            for (int i = 0; i < n; i++)
            {
                double sum = pivot[i] == column ? 1 : 0;
                for (int j = 0; j < i; j++) sum -= lu[i, j] * x[j];
                x[i] = sum;
            }
            // Back substitution with U, dividing by its diagonal. Every diagonal entry was checked
            // as a nonzero pivot above.
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = x[i];
                for (int j = i + 1; j < n; j++) sum -= lu[i, j] * x[j];
                x[i] = sum / lu[i, i];
            }
            for (int i = 0; i < n; i++) result[i, column] = x[i];
        }
        return true;
    }
}
