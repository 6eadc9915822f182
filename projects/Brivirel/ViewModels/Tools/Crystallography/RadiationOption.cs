using static Pelrenia.Basic.RadiationList;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>A tube radiation offered for the reflection list and the absorption figures: the anode and its K-alpha1 wavelength.</summary>
public sealed record RadiationOption(AnodeTube Anode, double Lambda)
{
    /// <summary>Cu K-alpha1, the radiation a fresh tool and a missing choice use.</summary>
    public static RadiationOption Default { get; } = new(AnodeTube.Cu, GetWavelength(nameof(AnodeTube.Cu)));

    /// <summary>The K-alpha1 line of every anode of the engine's list, lightest anode first.</summary>
    internal static IReadOnlyList<RadiationOption> All { get; } =
        [.. global::Pelrenia.Basic.RadiationList.Radiations.Where(r => r.K == Klist.Kalpha1).Select(r => new RadiationOption(r.Anode, r.Lambda))];

    public string Name => $"{Anode} Kα1";

    public string Detail => $"{Lambda.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)} Å";
}
