using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects;

/// <summary>
/// Result of the exact full parameter-covariance computation. A NULL-column
/// parameter has a null diagonal normal element and cannot enter the active
/// inverse; it receives a zero variance and its own index in NullColumns.
/// </summary>
internal sealed record FullParameterCovarianceResult(
    bool Converged,
    MatrixArrays Inverse,
    bool[] Determined,
    IReadOnlyList<int> Undetermined,
    IReadOnlyList<int> NullColumns);
