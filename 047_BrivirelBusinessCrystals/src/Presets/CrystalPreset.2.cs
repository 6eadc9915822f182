namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// One built-in example crystal preset, read from an embedded cell resource.
/// </summary>
/// <param name="Key">Stable, case-sensitive preset key.</param>
/// <param name="Title">Short display title.</param>
/// <param name="Blurb">One-line description.</param>
/// <param name="SearchHints">Search-key hints.</param>
/// <param name="Group">Display group: one of the <see cref="CrystalPresetGroups"/> constants.</param>
/// <param name="OrderedAlloyGroup">Ordered-alloy relation, or <c>null</c> for presets
/// outside that sub-family.</param>
/// <param name="CellResourceName">Case-sensitive logical resource name of the cell.</param>
/// <param name="Regions">Case-sensitive region resource names.</param>
/// <param name="ConditionPreset">Name of a condition preset to apply, or <c>null</c>
/// for default conditions.</param>
public sealed record CrystalPreset(
    string Key,
    string Title,
    string Blurb,
    string[] SearchHints,
    string Group,
    string? OrderedAlloyGroup,
    string CellResourceName,
    string[] Regions,
    string? ConditionPreset = null);

/// <summary>
/// The display groups presets are organized by.
/// </summary>
public static class CrystalPresetGroups {
    /// <summary>Element and alloy presets.</summary>
    public const string Metals = "Metals";

    /// <summary>Technical ceramics.</summary>
    public const string Ceramics = "Ceramics";

    /// <summary>Silicates and aluminosilicates.</summary>
    public const string Silicates = "Silicates and aluminosilicates";

    /// <summary>Catch-all for any other substance.</summary>
    public const string Extra = "Extra";

    /// <summary>Ordered alloys.</summary>
    public const string OrderedAlloys = "Ordered alloys";

    /// <summary>Iron polymorphs.</summary>
    public const string IronPolymorphs = "Iron polymorphs";

    /// <summary>Tungstates and zirconia.</summary>
    public const string Tungstates = "Tungstates and zirconia";

    /// <summary>Atomic displacement (ADP) family.</summary>
    public const string Adp = "Atomic displacement (ADP)";

    /// <summary>Packing family.</summary>
    public const string Packing = "Packing";
}

/// <summary>
/// Which view of a preset's cell is selected.
/// </summary>
public enum CrystalPresetView {
    /// <summary>The default view.</summary>
    Default,

    /// <summary>Ellipsoids view.</summary>
    Ellipsoids,

    /// <summary>Stacking-axis view.</summary>
    StackingAxis,
}
