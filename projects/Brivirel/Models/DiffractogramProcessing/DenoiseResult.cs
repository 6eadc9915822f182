/*
 * Immutable pairing of x values with denoised y values under a display label.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class DenoiseResult
{
    public DenoiseResult(double[] x, double[] y, string label)
    {
        X     = x;
        Y     = y;
        Label = label;
    }

    public double[] X     { get; }
    public double[] Y     { get; }
    public string   Label { get; }
}
