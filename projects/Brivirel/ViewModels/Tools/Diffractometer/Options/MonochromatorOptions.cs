using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Parameters for a crystal «monochromator» ahead of the sample.
/// 
/// Default crystal is taken from the encapsulated <see cref="Monochromator"/>.</summary>
public sealed record MonochromatorOptions
{
    /// <summary>
    /// One shared instance per type, read only for the property defaults; every record built copies
    /// the crystal name from it.
    /// </summary>
    private static readonly Monochromator Library = new ();

    public bool IsOn { get; init; }

    /// <summary>Monochromator crystal name</summary>
    public string Crystal { get; init; } = Library.Crystal;


    public double DSpacingA { get; init; } = Library.DSpacingA ?? double.NaN;

    /// <summary>
    /// When true, the crystal angle is given by TwoThetaDeg; both values are required on every
    /// instance.
    /// </summary>
    public bool ByTwoTheta { get; init; } = Library.TwoThetaDeg is not null;

    public double TwoThetaDeg { get; init; } = Library.TwoThetaDeg ?? DiffractometerOptionSeeds.MonochromatorTwoThetaDeg;

    public bool HasDistance { get; init; } = Library.DistanceToAxisMm is not null;

    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.IncidentMonochromatorDistanceMm;
}
