namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>A background support point: a position on the x-axis and the
/// intensity at that position.</summary>
public sealed class BackgroundPointItemViewModel
{
    /// <summary>
    /// Values are stored as given; no range or ordering is checked.
    /// </summary>
    public BackgroundPointItemViewModel(double position, double intensity)
    {
        this.Position = position;
        this.Intensity = intensity;
    }

    public double Position { get; }

    public double Intensity { get; }
}
