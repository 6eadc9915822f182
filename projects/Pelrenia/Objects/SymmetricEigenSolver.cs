using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects;

/// <summary>
/// The injected symmetric eigensolver (BaseLibrary.Matrix.MatrixArrays.CalculateEigenQR through
/// IPelreniaOptimizerHost.CalculateEigenQR): the matrix in, the eigenvalues (ascending) and an
/// eigenvector matrix V with columns pEigenVectors.Arrays[j, i] out.
/// </summary>
internal delegate bool SymmetricEigenSolver(iMatrix matrix, out double[]? eigenvalues, out MatrixArrays? eigenvectors);
