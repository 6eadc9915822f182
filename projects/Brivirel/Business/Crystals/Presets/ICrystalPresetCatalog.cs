namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// Catalog of the built-in example crystal presets.
/// </summary>
public interface ICrystalPresetCatalog {
    /// <summary>Every catalogued preset.</summary>
    IReadOnlyList<CrystalPreset> All { get; }

    /// <summary>The void presets.</summary>
    IReadOnlyList<CrystalPreset> VoidPresets { get; }

    /// <summary>
    /// The presets in display order, grouped by family.
    /// </summary>
    IReadOnlyList<CrystalPreset> Listing { get; }

    /// <summary>
    /// The presets of the "Ordered alloys" sub-group, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> OrderedAlloyPresets { get; }

    /// <summary>
    /// The tool-local presets, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> ToolListing { get; }

    /// <summary>
    /// The crystallography presets, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> CrystallographyPresets { get; }

    /// <summary>
    /// The atomic-displacement presets, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> AdpPresets { get; }

    /// <summary>
    /// The packing presets, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> PackingPresets { get; }

    /// <summary>
    /// The crystallography family listing, in listing order.
    /// </summary>
    IReadOnlyList<CrystalPreset> CrystallographyListing { get; }

    /// <summary>
    /// Reads the bundled CIF text of a preset.
    /// </summary>
    /// <param name="preset">The preset to read (<see cref="CrystalPreset.CellResourceName"/>).</param>
    /// <returns>The raw cell text.</returns>
    string ReadCell(CrystalPreset preset);
}
