using Pelrenia.Crystallography;

namespace Pelrenia.CIF;

/// <summary>
/// One crystallographic setting of a space group: a Hall representative, a
/// Hermann–Mauguin symbol, or the standard setting. Carries the transformation
/// of the standard basis into the setting and the origin shift.
/// </summary>
/// <param name="Kind">The source of the setting.</param>
/// <param name="Index">The setting number.</param>
/// <param name="Symbol">The Hermann–Mauguin symbol.</param>
/// <param name="NumberSymbol">The number-plus-order composite (e.g. <c>5:b1</c>).</param>
/// <param name="Description">The setting's description.</param>
/// <param name="IsCurrent">True for the currently selected option.</param>
/// <param name="P">The 3×3 basis column-transformation; may be <c>null</c>.</param>
/// <param name="Origin">The origin shift; may be <c>null</c>.</param>
public sealed record SettingOption(
    SettingOptionKind Kind,
    int Index,
    string Symbol,
    string NumberSymbol,
    string Description,
    bool IsCurrent,
    double[,]? P,
    double[]? Origin)
{
/// <summary>The transformation's text form, via
/// <see cref="SettingTransformation.Text(double[,], double[])"/>; empty when
/// <see cref="P"/> or <see cref="Origin"/> is missing.</summary>
    public string TransformationText =>
        P is not null && Origin is not null ? SettingTransformation.Text(P, Origin) : string.Empty;
}
