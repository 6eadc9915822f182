/*
 * Immutable output of a background run: positions, estimated background, corrected signal and a
 * label.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class BackgroundResult
{
    /// <summary>
    /// Keeps the passed arrays themselves, with no copy or length check.
    /// </summary>
    public BackgroundResult(double[] x, double[] background, double[] corrected, string label)
    {
        X          = x;
        Background = background;
        Corrected  = corrected;
        Label      = label;
    }

    public double[] X          { get; }
    public double[] Background { get; }
    public double[] Corrected  { get; }
    public string   Label      { get; }
}
