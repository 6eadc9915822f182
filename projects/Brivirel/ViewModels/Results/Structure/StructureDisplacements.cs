using System.Collections.Generic;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// The displacement cube of one crystal structure: per site of the crystal, the Total, Thermal
/// and Static animation frames.
/// </summary>
public sealed record StructureDisplacements(
    IReadOnlyList<IReadOnlyList<AtomDisplacement>> Total,
    IReadOnlyList<IReadOnlyList<AtomDisplacement>> Thermal,
    IReadOnlyList<IReadOnlyList<AtomDisplacement>> Static)
{
    /// <summary>The cube for one version.</summary>
    public IReadOnlyList<IReadOnlyList<AtomDisplacement>> Of(DisplacementVersion version) => version switch
    {
        DisplacementVersion.Thermal => Thermal,
        DisplacementVersion.Static => Static,
        _ => Total,
    };

    /// <summary>Whether the cube has that version at all.</summary>
    public bool IsAvailable(DisplacementVersion version) => version switch
    {
        DisplacementVersion.Thermal => AnyThermal,
        DisplacementVersion.Static => AnyStatic,
        _ => true,
    };

    /// <summary>
    /// How many sites have no frames for each version.
    /// </summary>
    public int WithoutTotalCount { get; init; }
    /// <summary>
    /// These counts are set by the producer of the cube and are never checked against the frames
    /// themselves.
    /// </summary>
    public int WithoutThermalCount { get; init; }
    public int WithoutStaticCount { get; init; }

    /// <summary>Whether any site has any thermal/static displacement at all.</summary>
    public bool AnyThermal { get; init; }
    /// <summary>
    /// Drives IsAvailable; Total is always reported available whatever its frames hold.
    /// </summary>
    public bool AnyStatic { get; init; }

    /// <summary>
    /// Any version outside Thermal and Static reads as Total, matching Of.
    /// </summary>
    public int MissingCount(DisplacementVersion version) => version switch
    {
        DisplacementVersion.Thermal => WithoutThermalCount,
        DisplacementVersion.Static => WithoutStaticCount,
        _ => WithoutTotalCount,
    };
}

/// <summary>Bridging cube → crystal-viewer types.</summary>
internal static class DisplacementSelection
{
    /// <summary>Puts the cube's frames for one version on the structure's atoms; a cube of another size leaves the structure as it is.</summary>
    public static CrystalStructure Apply(CrystalStructure structure, StructureDisplacements displacements, DisplacementVersion version)
    {
        // Of never returns null, since every unknown version falls back to the Total cube.
        var cube = displacements.Of(version);
        // The cube is indexed by atom position, so a count mismatch would pair frames with the
        // wrong atoms; skipping keeps the structure whole.
        if (cube.Count != structure.Atoms.Count)
            return structure;
        // A fresh array keeps the caller's structure and its atom list untouched.
        var atoms = new CrystalAtom[structure.Atoms.Count];
        for (int i = 0; i < atoms.Length; i++)
        {
            // An atom without frames for this version carries the empty animation.
            IReadOnlyList<AtomDisplacement> frames = cube[i] is { Count: > 0 } f ? f : [new AtomDisplacement(null, null)];
            atoms[i] = structure.Atoms[i] with { Displacements = frames };
        }
        return structure with { Atoms = atoms };
    }
}
