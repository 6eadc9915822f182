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
    IReadOnlyList<string> Labels,
    bool ExperimentalChanged,
    double Chi2)
{
    /// <summary>A copy whose arrays the engine's next pass cannot change.</summary>
    public PelreniaChartData Snapshot()
    {
        static double[][][] Copy(double[][][] a) => a.Select(e => e.Select(s => (double[])s.Clone()).ToArray()).ToArray();
        return this with { X = Copy(X), Y = Copy(Y), Yc = Copy(Yc), Yb = Copy(Yb), Re = Copy(Re), Labels = Labels.ToArray() };
    }

    /// <summary>The five curve arrays alone.</summary>
    public void Deconstruct(out double[][][] x, out double[][][] y, out double[][][] yc, out double[][][] yb, out double[][][] re)
        => (x, y, yc, yb, re) = (X, Y, Yc, Yb, Re);
}
