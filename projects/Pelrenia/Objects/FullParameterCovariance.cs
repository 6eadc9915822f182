/*
 * Computes a pseudo-inverse of the weighted normal matrix, whose upper triangle is read, and sorts
 * its parameters into determined, undetermined and null-column sets. Compute drops excluded
 * parameters and those with a null diagonal, scales the rest to unit diagonal, and asks the eigen
 * solver for eigenpairs. Eigenvalues near zero relative to the largest are left out of the
 * inverse. A parameter with enough weight in those dropped eigenvectors is reported as
 * undetermined. The inverse is mapped back to the original indices, and every row and column not
 * in the active set stays zero.
 */
using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects;

/// <summary>
/// Inverts and partitions the weighted normal matrix. Null-column parameters
/// (their diagonal normal element is null, so no data constrains them) are
/// excluded from the eigen-decomposition entirely because they would make it
/// singular.
/// </summary>
internal sealed class FullParameterCovariance : IFullParameterCovariance
{
    // Eigenvalues not above this fraction of the largest eigenvalue count as null.
    public const double NullEigenvalueFraction = 1e-12;

    // A parameter whose squared component in the null eigenvectors exceeds this is undetermined.
    public const double NullComponentFraction = 1e-10;

    private readonly SymmetricEigenSolver eigen;

    /// <summary>
    /// A solver can be passed in; when it is null, MatrixMethods.SymmetricEigen is called with the
    /// argument 50.
    /// </summary>
    public FullParameterCovariance(SymmetricEigenSolver? eigen = null)
    {
        this.eigen = eigen ?? ((iMatrix m, out double[] values, out MatrixArrays vectors)
            => MatrixMethods.SymmetricEigen(m, out values, out vectors, 50));
    }

    public FullParameterCovarianceResult Compute(iMatrix normalUpper, bool[] included)
    {
        ArgumentNullException.ThrowIfNull(normalUpper);
        ArgumentNullException.ThrowIfNull(included);

        // Only the first included.Length rows and columns of normalUpper are read.
        int count = included.Length;
        var inverse = new MatrixArrays(count, count);
        var determined = new bool[count];
        var nullColumns = new List<int>();

        var activeIndices = new List<int>();
        for (int index = 0; index < count; index++)
        {
            if (!included[index])
            {
                continue;
            }

            if (NullColumn.IsNull(normalUpper[index, index]))
            {
                nullColumns.Add(index);
                continue;
            }

            activeIndices.Add(index);
        }

        int number = activeIndices.Count;
        // With no active parameter, the result counts as converged and carries an all-zero inverse
        // and no determined flags.
        if (number == 0)
        {
            return new FullParameterCovarianceResult(
                Converged: true,
                Inverse: inverse,
                Determined: determined,
                Undetermined: Array.Empty<int>(),
                NullColumns: nullColumns);
        }

        // Scaling by 1/sqrt(diagonal) gives a correlation form: diagonals 4 and 9 with
        // off-diagonal 3 give 3 / (2 * 3) = 0.5.
        var root = new double[number];
        for (int row = 0; row < number; row++)
        {
            root[row] = 1.0 / System.Math.Sqrt(normalUpper[activeIndices[row], activeIndices[row]]);
        }

        var scaled = new MatrixArrays(number, number);
        for (int row = 0; row < number; row++)
        {
            scaled[row, row] = 1.0;
            for (int column = row + 1; column < number; column++)
            {
                double value = root[row]
                    * Upper(normalUpper, activeIndices[row], activeIndices[column])
                    * root[column];
                scaled[row, column] = value;
                scaled[column, row] = value;
            }
        }

        // When the solver reports failure, the result has Converged false and a zero inverse, but
        // null columns are still listed.
        if (!eigen(scaled, out double[] values, out MatrixArrays vectors))
        {
            return new FullParameterCovarianceResult(
                Converged: false,
                Inverse: inverse,
                Determined: determined,
                Undetermined: Array.Empty<int>(),
                NullColumns: nullColumns);
        }

        // Because the maximum starts at zero, an all-non-positive spectrum gives a threshold of
        // zero, and no eigenvalue is then active.
        double maxEigenvalue = 0.0;
        for (int index = 0; index < number; index++)
        {
            maxEigenvalue = System.Math.Max(maxEigenvalue, values[index]);
        }

        var activeEigenvalue = new bool[number];
        for (int index = 0; index < number; index++)
        {
            activeEigenvalue[index] = values[index] > NullEigenvalueFraction * maxEigenvalue;
        }

        var undetermined = new List<int>();
        for (int row = 0; row < number; row++)
        {
            // The sum adds the squared components of this row over the null eigenvectors; a row of
            // (0.6, 0.8) with only the second vector null gives 0.64, so the parameter is
            // undetermined.
            double nullComponent = 0.0;
            for (int smallest = 0; smallest < number; smallest++)
            {
                if (!activeEigenvalue[smallest])
                {
                    nullComponent += vectors[row, smallest] * vectors[row, smallest];
                }
            }

            if (nullComponent > NullComponentFraction)
            {
                undetermined.Add(activeIndices[row]);
            }
            else
            {
                determined[activeIndices[row]] = true;
            }
        }

        // This is V times the inverse of the active eigenvalues times V transposed. Null
        // eigenvalues are skipped, so there is no division by a near-zero value.
        for (int row = 0; row < number; row++)
        {
            for (int column = row; column < number; column++)
            {
                double activeSum = 0.0;
                for (int eigenvector = 0; eigenvector < number; eigenvector++)
                {
                    if (activeEigenvalue[eigenvector])
                    {
                        activeSum += vectors[row, eigenvector]
                            * vectors[column, eigenvector]
                            / values[eigenvector];
                    }
                }

                // Multiplying again by the scale factors undoes the correlation scaling and
                // returns the entry to the original units.
                double value = root[row] * activeSum * root[column];
                inverse[activeIndices[row], activeIndices[column]] = value;
                inverse[activeIndices[column], activeIndices[row]] = value;
            }
        }

        return new FullParameterCovarianceResult(
            Converged: true,
            Inverse: inverse,
            Determined: determined,
            Undetermined: undetermined,
            NullColumns: nullColumns);
    }

    private static double Upper(iMatrix normalUpper, int i, int j)
        => i <= j ? normalUpper[i, j] : normalUpper[j, i];
}
