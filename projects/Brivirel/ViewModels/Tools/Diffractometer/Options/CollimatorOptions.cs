/*
 * Immutable collimator settings seeded from one shared Collimator, which split its optional axis
 * distance into a flag and a value.
 */
using Pelrenia.Diffractometer;


namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>The tube <see cref="Collimator"/> Options</summary>
public sealed record CollimatorOptions
{
    private static readonly Collimator Library = new ();
    

    public bool IsOn { get; init; }

    public double DiameterMm { get; init; } = Library.DiameterMm;

    public double LengthMm { get; init; } = Library.LengthMm;


    public bool HasDistance { get; init; } = Library.DistanceToAxisMm is not null;

    /// <summary>
    /// When the library distance is null, HasDistance starts false and this value falls back to the
    /// seed.
    /// </summary>
    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.CollimatorDistanceMm;
}
