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

    public required bool IsOn { get; init; }

    /// <summary>Monochromator crystal name</summary>
    public string Crystal { get; init; } = Library.Crystal;


    public required double DSpacingA { get; init; }

    /// <summary>
    /// When true, the crystal angle is given by TwoThetaDeg; both values are required on every
    /// instance.
    /// </summary>
    public required bool ByTwoTheta { get; init; }

    public required double TwoThetaDeg { get; init; }

    public required bool HasDistance { get; init; }

    public required double DistanceToAxisMm { get; init; }
}
