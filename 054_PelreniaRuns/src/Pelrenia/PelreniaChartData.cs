namespace Pelrenia;

/// <summary>
/// The fit curves of one pass, indexed [experimental][segment][point]: the positions X, the
/// observed Y, the calculated Yc, the background Yb and the difference Re, with the labels of the
/// experimentals, whether the experimental data changed since the last pass, and χ².
/// </summary>
public sealed record PelreniaChartData(
    double[][][] X,
    double[][][] Y,
    double[][][] Yc,
    double[][][] Yb,
    double[][][] Re,
    List<string> Labels,
    bool ExperimentalChanged,
    double Chi2);
