namespace Viewer3D.Crystal;

/// <summary>
/// A part of one element's appearance — any field may be unset, and stacked styles fill the gaps.
/// </summary>
/// <remarks>
/// Stacked with <see cref="Over"/>, a field set in the upper style wins and a field it leaves
/// unset takes the lower style's value.
/// </remarks>
public sealed record AtomStyle
{
    /// <summary>A style that sets nothing.</summary>
    public static AtomStyle Empty { get; } = new();

    /// <summary>Whether the atom is drawn at all.</summary>
    public bool? Visible { get; init; }

    /// <summary>The atom's colour.</summary>
    public Rgba? Color { get; init; }

    /// <summary>How see-through the atom is: 0 clear, 1 solid.</summary>
    public double? Opacity { get; init; }

    /// <summary>Its radius relative to the element's radius setting; 1 draws it at that radius.</summary>
    public double? RadiusScale { get; init; }

    /// <summary>Whether it carries a text label.</summary>
    public bool? ShowLabel { get; init; }

    /// <summary>What its label shows.</summary>
    public AtomLabelText? LabelText { get; init; }

    /// <summary>The outline drawn round its label.</summary>
    public Rgba? Halo { get; init; }

    /// <summary>The longest bond it forms.</summary>
    public double? MaxBondLength { get; init; }

    /// <summary>
    /// This style over <paramref name="lower"/>: a field set here wins; one unset here keeps the
    /// lower one's value.
    /// </summary>
    public AtomStyle Over(AtomStyle lower) => new()
    {
        Visible = Visible ?? lower.Visible,
        Color = Color ?? lower.Color,
        Opacity = Opacity ?? lower.Opacity,
        RadiusScale = RadiusScale ?? lower.RadiusScale,
        ShowLabel = ShowLabel ?? lower.ShowLabel,
        LabelText = LabelText ?? lower.LabelText,
        Halo = Halo ?? lower.Halo,
        MaxBondLength = MaxBondLength ?? lower.MaxBondLength,
    };
}
