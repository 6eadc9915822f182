namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// Classifies a preset's displacement data from its embedded cell.
/// </summary>
public interface ICrystalPresetDisplacementInspector {
    /// <summary>Displacement classes present in the preset's cell.</summary>
    CrystalPresetDisplacement Inspect(CrystalPreset preset);
}
