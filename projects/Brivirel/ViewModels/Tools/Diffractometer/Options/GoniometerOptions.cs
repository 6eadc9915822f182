using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// The persisted state of the goniometer options.
/// </summary>
public sealed record GoniometerOptions
{
    /// <summary>
    /// One shared library instance supplies the default radii for every options record.
    /// </summary>
    private static readonly Goniometer Library = new();

    /// <summary>Initializes a state with its defaults.</summary>
    public GoniometerOptions()
    {
        Mode = GoniometerMode.BraggBrentanoSymmetric;
        PrimaryRadiusMm = Library.PrimaryRadiusMm;
        // The secondary radius is off by default but still seeded, so switching it on starts from
        // a sensible value.
        HasSecondaryRadius = false;
        SecondaryRadiusMm = Library.EffectiveSecondaryRadiusMm;
        // The fixed incidence angle starts off and is seeded with 10 degrees for when it is
        // switched on.
        HasFixedOmega = false;
        FixedOmegaDeg = DiffractometerOptionSeeds.FixedOmegaDeg;
        TwoThetaDeg = DiffractometerOptionSeeds.TwoThetaDeg;
    }

    /// <summary>Scan geometry.</summary>
    public GoniometerMode Mode { get; init; }

    /// <summary>Primary radius R.</summary>
    public double PrimaryRadiusMm { get; init; }

    /// <summary>Whether the secondary radius r is given.</summary>
    public bool HasSecondaryRadius { get; init; }

    /// <summary>Secondary radius r.</summary>
    public double SecondaryRadiusMm { get; init; }

    /// <summary>Whether the fixed incidence angle is given.</summary>
    public bool HasFixedOmega { get; init; }

    /// <summary>Fixed incidence angle.</summary>
    public double FixedOmegaDeg { get; init; }

    /// <summary>Diffraction angle commanded to the goniometer.</summary>
    public double TwoThetaDeg { get; init; }
}
