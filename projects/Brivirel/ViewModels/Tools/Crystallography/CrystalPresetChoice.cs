using Brivirel.Business.Crystals.Presets;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>One preset of the preset list, marked with the displacements its structure carries once they are counted.</summary>
public sealed partial class CrystalPresetChoice(CrystalPreset preset) : ReactiveObject
{
    public CrystalPreset Preset { get; } = preset;

    public string Key => Preset.Key;

    /// <summary>The displacements found in the preset's structure; None until counted.</summary>
    [Reactive] public partial CrystalPresetDisplacement Displacement { get; private set; }

    internal void SetDisplacement(CrystalPresetDisplacement flags) => Displacement = flags;
}
