using System.Collections.Generic;

using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>Lists and helpers for the structure "Appearance" view: background/outline choices and named appearance presets.</summary>
internal static class AppearancePresets
{
    /// <summary>Background choice list (Theme = inherit the chart theme background).</summary>
    public static IReadOnlyList<string> Backgrounds { get; } = new[] { "Theme", "White", "Black", "Transparent" };

    /// <summary>Atom/bond outline (edge colour) choice list.</summary>
    public static IReadOnlyList<string> Outlines { get; } = new[] { "Default", "None", "Thin", "Thick" };

    /// <summary>Atom color scheme list.</summary>
    public static IReadOnlyList<string> ColorSchemes { get; } = new[] { "Element", "Site", "Occupancy", "Group" };

    /// <summary>Atom label text list.</summary>
    public static IReadOnlyList<string> LabelTexts { get; } = new[] { "Label", "Element", "Site" };

    /// <summary>The color palette offered for atoms, bonds and polyhedra, and for single-colour background and outline.</summary>
    public static IReadOnlyList<AppearanceColorOption> Colors { get; } = new[]
    {
        new AppearanceColorOption("Red", new Rgba(220, 50, 47, 255)),
        new AppearanceColorOption("Orange", new Rgba(240, 140, 30, 255)),
        new AppearanceColorOption("Yellow", new Rgba(230, 200, 40, 255)),
        new AppearanceColorOption("Green", new Rgba(60, 170, 70, 255)),
        new AppearanceColorOption("Cyan", new Rgba(40, 180, 200, 255)),
        new AppearanceColorOption("Blue", new Rgba(50, 90, 210, 255)),
        new AppearanceColorOption("Purple", new Rgba(150, 70, 190, 255)),
        new AppearanceColorOption("Gray", new Rgba(128, 128, 128, 255)),
        new AppearanceColorOption("Default color", null),
    };

    /// <summary>The named presets, in list order: Default, Publication, Polyhedra only, Teaching, Teaching (element).</summary>
    public static IReadOnlyList<AppearancePreset> All { get; } = new[]
    {
        new AppearancePreset("Default",
            _ => CrystalAppearance.Default, ShowLabels: true),
        new AppearancePreset("Publication", a => a,
            BackgroundIndex: 1, OutlineIndex: 2),
        new AppearancePreset("Polyhedra only", a => a with { ShowAtoms = false },
            ShowLabels: true, PolyhedraStyle: true),
        new AppearancePreset("Teaching", a => a with { ColorScheme = AtomColorScheme.Site }, OutlineIndex: 3, ShowLabels: true),
        new AppearancePreset("Teaching (element)", a => a with { ColorScheme = AtomColorScheme.Element },
            OutlineIndex: 3, ShowLabels: true),
    };

    /// <summary>The preset applied when the controls are first shown ("Default").</summary>
    public static AppearancePreset DefaultPreset { get; } = All[0];

    /// <summary>The background picked by the list index: 0 = Theme (no explicit colour), 1 = White, 2 = Black, 3 = Transparent.</summary>
    public static Rgba? Background(int index) => index switch
    {
        1 => new Rgba(255, 255, 255, 255),
        2 => new Rgba(0, 0, 0, 255),
        3 => new Rgba(255, 255, 255, 0),
        _ => null,
    };

    /// <summary>The outline (edge) width picked by the list index: 0 = Default (no override), 1 = None, 2 = Thin, 3 = Thick.</summary>
    public static double? Outline(int index) => index switch
    {
        1 => 0.0,
        2 => 0.75,
        3 => 2.0,
        _ => null,
    };
}
