namespace Brivirel.ViewModels.Results.Structure;

/// <summary>One colour choice of an "Appearance" row's Color control.</summary>
/// <param name="Row">The row.</param>
/// <param name="Option">The colour choice.</param>
/// <seealso cref="AppearanceRowOption"/>
/// <seealso cref="AppearancePresets.Colors"/>
public sealed record AppearanceRowColorChoice(AppearanceRowOption Row, AppearanceColorOption Option)
{
    /// <summary>The displayed name (the colour choice's name).</summary>
    public string Name => Option.Name;
}
