namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// Displacement classes present in a preset's embedded cell. Flags compose.
/// </summary>
[Flags]
public enum CrystalPresetDisplacement {
    /// <summary>No displacement data.</summary>
    None = 0,

    /// <summary>An atom carries anisotropic displacement parameters.</summary>
    Anisotropic = 0x1,

    /// <summary>Displacement tensors with static position values present.</summary>
    ThermalAndStatic = 0x2,
}
