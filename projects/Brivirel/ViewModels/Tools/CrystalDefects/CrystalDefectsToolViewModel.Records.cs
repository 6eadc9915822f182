/*
 * Turns a generated defect block into text for items picked in the crystal scene, and holds the
 * records the defects tool passes between steps. DefectEntry carries one defect's settings.
 * StartedRequest carries the inputs of a generation that has begun. DefectDescriber maps atom,
 * bond and annotation indices to strings. Voids are described through the optional scene atoms,
 * and other atoms come from the block's own list. Any out-of-range index gives an empty string.
 */
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using Pelrenia.Objects.Crystallography.Defects;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
///     Crystal defects — places a point defect or a linear dislocation in a crystallographic cell and shows it.
/// </summary>
public sealed partial class CrystalDefectsToolViewModel :
    ToolViewModelBase,
    ICrystalSceneInteraction
{
    private sealed partial record GenerationRequest;

internal sealed record DefectEntry( CrystalDefectItem Item,
                                    double RadiusRatio,
                                    string SubstitutionalElement,
                                    string InterstitialElement,
                                    string VoidKind,
                                    double CoreRadiusFactor,
                                    DefectVector? Site,
                                    DefectVector? VoidSite,
                                    DefectVector? Core );

private sealed record StartedRequest(
    GenerationRequest Request,
    CrystalDefectItem Defect,
    CrystalDefectsState Fields,
    CrystalPreset Preset,
    string LoadedText,
    string SourceLabel);

/// <summary>
/// The primary-constructor parameters are captured for the describer's lifetime. Without
/// sceneAtoms, no void text can be produced, and every atom index goes straight to block.Atoms.
/// </summary>
private sealed class DefectDescriber(
        DefectBlock block,
        IReadOnlyList<string> annotationTexts,
        double exaggeration,
        IReadOnlyList<Viewer3D.Crystal.CrystalAtom>? sceneAtoms = null) :
        ICrystalStructureDescriber,
        ICrystalAnnotationDescriber
{

    public string DescribeAtom( int atomIndex )
    {
        // Casting to uint folds the negative check into one comparison: an index of -1 becomes
        // uint.MaxValue and fails the bound.
        if( sceneAtoms is not null && (uint) atomIndex < (uint) sceneAtoms.Count )
        {
            var atom = sceneAtoms[ atomIndex ];
            // A void scene atom points into block.VoidSites by SourceIndex. Non-void atoms, or
            // voids with a bad SourceIndex, fall through to the block atom at the same index.
            if( atom is { IsVoid: true } && (uint) atom.SourceIndex < (uint) block.VoidSites.Count )
            {
                var position = block.VoidSites[ atom.SourceIndex ].Position;
                return $"{atom.Label}: an empty {block.VoidSites[ atom.SourceIndex ].Kind} void " +
                       $"at ({F( position.X )}, {F( position.Y )}, {F( position.Z )}) Å";
            }
        }

        if( (uint) atomIndex >= (uint) block.Atoms.Count )
            return string.Empty;
        var defectAtom = block.Atoms[ atomIndex ];
        string text = $"{DefectSceneComposer.Label( defectAtom, atomIndex )}: {defectAtom.Element}, {DefectSceneComposer.Classes[ defectAtom.Class ].Item1}, " +
                      $"|u| = {F( defectAtom.Displacement.Length )} Å";
        // Dilatation is appended only when finite, so NaN or infinite values leave the text
        // without a Δ part.
        if( double.IsFinite( defectAtom.Dilatation ) )
            text += ", Δ = " + defectAtom.Dilatation.ToString( "0.####", CultureInfo.InvariantCulture );
        return text;
    }

    public string DescribeBond( int bondIndex )
    {
        if( (uint) bondIndex >= (uint) block.Bonds.Count )
            return string.Empty;
        var (i, j) = block.Bonds[ bondIndex ];
        var first = block.Atoms[ i ];
        var second = block.Atoms[ j ];
        // Both ends are placed with factor 1 rather than the scene's exaggeration. When
        // exaggeration is not 1, the label says the distance is without it.
        double distance = DefectSceneComposer.Drawn( first, 1 )
                                             .DistanceTo( DefectSceneComposer.Drawn( second, 1 ) );
        string geometry = exaggeration == 1 ? string.Empty : " (without the exaggeration)";
        return $"{DefectSceneComposer.Label( first, i )}-{DefectSceneComposer.Label( second, j )}: {F( distance )} Å{geometry}";
    }

    /// <summary>DescribeAnnotation</summary>
    public string DescribeAnnotation( int annotationIndex )
    {
        if( (uint) annotationIndex >= (uint) annotationTexts.Count )
            return string.Empty;
        return annotationTexts[ annotationIndex ];
    }
}
}
