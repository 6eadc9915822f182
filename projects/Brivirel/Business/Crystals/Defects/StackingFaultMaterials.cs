namespace Brivirel.Business.Crystals.Defects;

/// <summary>
/// A face-centred cubic metal whose stacking fault the defects tool draws: its intrinsic stacking fault energy (mJ/m²),
/// shear modulus (GPa), Poisson ratio and cubic lattice parameter (Å).
/// </summary>
public sealed record StackingFaultMaterial(string Key, string Name, double StackingFaultEnergy, double ShearModulus, double Poisson, double A);

/// <summary>The metals offered for the dissociation of a dislocation into partials, copper first (the tool's default lattice).</summary>
public static class StackingFaultMaterials
{
    public static IReadOnlyList<StackingFaultMaterial> All { get; } =
    [
        new("Copper", "Copper (Cu)", 45, 48, 0.34, 3.615),
        new("Silver", "Silver (Ag)", 16, 30, 0.37, 4.086),
        new("Gold", "Gold (Au)", 32, 27, 0.44, 4.078),
        new("Nickel", "Nickel (Ni)", 125, 76, 0.31, 3.524),
        new("Aluminium", "Aluminium (Al)", 166, 26, 0.35, 4.0495),
    ];
}
