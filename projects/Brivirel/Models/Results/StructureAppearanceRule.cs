/*
 * Holds one appearance rule, chosen by a label, an ordinal, the integer triple A/B/C and an
 * element. Except for Level, which defaults to "Default", every setting is nullable, so a rule can
 * leave any of them unset.
 */
namespace Brivirel.Models.Results;

public sealed class StructureAppearanceRule
{
    public string? Label { get; set; }
    public int Ordinal { get; set; }
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public string? Element { get; set; }
    public bool? Visible { get; set; }
    public string Level { get; set; } = "Default";
    public string? Color { get; set; }
    public double? Opacity { get; set; }
    public double? RadiusScale { get; set; }
    public double? MaxBondLength { get; set; }
    public bool? ShowLabel { get; set; }
    public string? LabelText { get; set; }
    public string? FaceColor { get; set; }
    public double? FaceOpacity { get; set; }
    public bool? ShowFaces { get; set; }
    public string? EdgeColor { get; set; }
    public float? EdgeWidth { get; set; }
    public bool? ShowEdges { get; set; }
}
