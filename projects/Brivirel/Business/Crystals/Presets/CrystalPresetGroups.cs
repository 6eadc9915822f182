namespace Brivirel.Business.Crystals.Presets;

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
