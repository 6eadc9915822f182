using System.Collections.Generic;
using Pelrenia.Crystallography;

namespace Pelrenia.CIF;

/// <summary>
/// The result of re-deriving a CIF under a re-derivation target: the new cell,
/// the transformation, and the read-back of the result. Succeeds only when there
/// are no diagnostics and the read-back succeeds.
/// </summary>
public sealed record SettingTransformResult(
    IReadOnlyList<CellDiagnostic> Diagnostics,
    int SourceIndex,
    int TargetIndex,
    double[,] P,
    double[] Origin,
    bool ExpandedToP1,
    double[] CellParameters,
    string CellText,
    CellInscriptionResult ReadBack)
{
/// <inheritdoc cref="CellInscriptionResult.Success"/>
    public bool Success => Diagnostics.Count == 0 && (ReadBack?.Success ?? false);

/// <summary>The transformation's text form, via
/// <see cref="SettingTransformation.Text(double[,], double[])"/>.</summary>
    public string TransformationText => SettingTransformation.Text(P, Origin);

/// <summary>The basis transformation's index-transformation text, via
/// <see cref="SettingTransformation.IndicesText(double[,])"/>.</summary>
    public string IndicesText => SettingTransformation.IndicesText(P);

/// <summary>The new-basis Miller indices of <c>(h,k,l)</c>, via
/// <see cref="SettingTransformation.TransformIndices"/>.</summary>
    public double[] TransformIndices(int h, int k, int l) =>
        SettingTransformation.TransformIndices(P, h, k, l);
}
