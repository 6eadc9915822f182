using Pelrenia.Results;

namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// Classifies the displacement data present in a prepared cell. Pure function
/// of a parsed <see cref="ResultsCell"/> plus its computed
/// <see cref="DisplacementTensors"/>.
/// </summary>
public static class CrystalPresetDisplacements {
    /// <param name="cell">Prepared cell.</param>
    /// <param name="tensors">Result of <see cref="IDisplacementTensorService.Compute"/>
    /// for the same cell.</param>
    public static CrystalPresetDisplacement Classify(ResultsCell cell, DisplacementTensors tensors) {
        ArgumentNullException.ThrowIfNull(cell);
        ArgumentNullException.ThrowIfNull(tensors);

        // Both checks run independently, so a cell can carry both flags at once.
        CrystalPresetDisplacement flags = CrystalPresetDisplacement.None;

        // Six or more Uanis values count as anisotropic; atoms with null or shorter arrays are
        // ignored.
        if (cell.Atoms.Any(a => a.Uanis is { Length: >= 6 })) {
            flags |= CrystalPresetDisplacement.Anisotropic;
        }

        // Only the first position's static value is checked, and only on atoms with U data and at
        // least one position.
        if (tensors.Atoms.Any(a => a.HasU && a.Positions.Count > 0
            && a.Positions[0].Static is not null)) {
            flags |= CrystalPresetDisplacement.ThermalAndStatic;
        }

        return flags;
    }
}
