namespace Pelrenia.Objects;

/// <summary>
/// The estimate of the parameter covariance of a coloured fit, returned by
/// <see cref="HacCovarianceEstimator.Estimate"/>.
/// </summary>
/// <param name="Covariance">
/// Covariance matrix, one row and column per parameter.  Active rows and columns carry
/// their HAC variances and covariances; inactive parameters carry only their variance on
/// the diagonal, where one could be computed.
/// </param>
/// <param name="InactiveVariance">
/// Variances of the inactive parameters; <c>NaN</c> where the parameter is active or no
/// variance could be computed.
/// </param>
/// <param name="Bandwidth">Kernel bandwidth B chosen by the data, used for every block of the covariance matrix.</param>
/// <param name="Alpha">Andrews' (1991) constant of the bandwidth rule, from the data.</param>
/// <param name="SeriesPoints">Data points across the segments with at least two points.</param>
/// <param name="Segments">Number of segments.</param>
public sealed record HacEstimate(
    double[][] Covariance,
    double[] InactiveVariance,
    int Bandwidth,
    double Alpha,
    int SeriesPoints,
    int Segments);
