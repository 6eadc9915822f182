using Pelrenia.Diffractometer;


namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>The tube <see cref="Collimator"/> Options</summary>
public sealed record CollimatorOptions
{
    /// <summary>
    /// Shared instance; nothing here takes a default from it, so all sizes are required.
    /// </summary>
    private static readonly Collimator Library = new ();
    

    public required bool IsOn { get; init; }

    public required double DiameterMm { get; init; }

    public required double LengthMm { get; init; }


    /// <summary>
    /// DistanceToAxisMm is still required when this is false.
    /// </summary>
    public required bool HasDistance { get; init; }

    public required double DistanceToAxisMm { get; init; }
}
