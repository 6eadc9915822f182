namespace Pelrenia.Basic;

/// <summary>One characteristic emission line of an X-ray tube: anode, line, wavelength (Å) and relative intensity.</summary>
public readonly record struct RadiationInfo(RadiationList.AnodeTube Anode, RadiationList.Klist K, double Lambda, double Intensity);

/// <summary>
/// The characteristic K lines of the common X-ray tube anodes (wavelengths of Hölzer et al. 1997,
/// International Tables C 4.2.2); K-alpha2 at half the intensity of K-alpha1.
/// </summary>
public static class RadiationList
{
    public enum AnodeTube { Cr, Mn, Fe, Co, Ni, Cu, Mo, Ag, W }

    /// <summary>The emission lines; the code writes each under more than one name.</summary>
    public enum Klist
    {
        Kalpha1,
        Kalpha2,
        Kbeta,
        KAlpha1 = Kalpha1, Ka1 = Kalpha1, ALPHA1 = Kalpha1,
        KAlpha2 = Kalpha2, Ka2 = Kalpha2, ALPHA2 = Kalpha2,
        BETA = Kbeta
    }

    private static IEnumerable<RadiationInfo> Lines(AnodeTube anode, double kAlpha1, double kAlpha2, double kBeta) =>
    [
        new(anode, Klist.Kalpha1, kAlpha1, 1.0),
        new(anode, Klist.Kalpha2, kAlpha2, 0.5),
        new(anode, Klist.Kbeta, kBeta, double.NaN)
    ];

    public static RadiationInfo[] Radiations { get; } =
    [
        .. Lines(AnodeTube.Cr, 2.289760, 2.293663, 2.084920),
        .. Lines(AnodeTube.Mn, 2.101820, 2.105780, 1.910216),
        .. Lines(AnodeTube.Fe, 1.936042, 1.939980, 1.756610),
        .. Lines(AnodeTube.Co, 1.789010, 1.792900, 1.620830),
        .. Lines(AnodeTube.Ni, 1.657910, 1.661747, 1.500135),
        .. Lines(AnodeTube.Cu, 1.540598, 1.544426, 1.392250),
        .. Lines(AnodeTube.Mo, 0.709319, 0.713609, 0.632305),
        .. Lines(AnodeTube.Ag, 0.559421, 0.563813, 0.497082),
        .. Lines(AnodeTube.W, 0.209010, 0.213828, 0.184374),
    ];

    /// <summary>The K-alpha1 wavelength of the anode of that name; NaN for a name that is no anode.</summary>
    public static double GetWavelength(string anode) =>
        Enum.TryParse(anode, true, out AnodeTube tube)
            ? Radiations.First(r => r.Anode == tube && r.K == Klist.Kalpha1).Lambda
            : double.NaN;
}
