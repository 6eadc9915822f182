namespace Brivirel.ViewModels.Tools.CrystalDefects;

using System.Collections.Generic;
using global::Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// A defect type that can be built into a crystal, together with its size presets.
/// </summary>
public sealed record CrystalDefectItem(
	DefectKind Kind,
	string Name,
	string Category,
	string Text,
	IReadOnlyList<string> PresetKeys,
	int BlockCells)  // the cluster size used when a preset has no entry of its own.
{
	/// <summary>
	/// Throws when PresetKeys is empty, so every item needs at least one preset key.
	/// </summary>
	public string DefaultPresetKey => this.PresetKeys[0];

	// The cluster size per preset; may be null.
	public IReadOnlyDictionary<string, int>? PresetBlockCells { get; init; }

	/// <summary>
	/// Falls back to BlockCells when the key is null, the dictionary is null or the preset has no
	/// entry.
	/// </summary>
	public int BlockCellsFor(string presetKey)
		=> presetKey is not null
			&& this.PresetBlockCells is not null
			&& this.PresetBlockCells.TryGetValue(presetKey, out var cells)
				? cells
				: this.BlockCells;

	// The defect's cell counts per preset; may be null.
	public IReadOnlyDictionary<string, DefectCellCounts>? PresetCells { get; init; }

	/// <summary>
	/// Returns null rather than a default when no counts exist for the preset, so callers must
	/// handle a missing entry.
	/// </summary>
	public DefectCellCounts? CellsFor(string presetKey)
		=> presetKey is not null
			&& this.PresetCells is not null
			&& this.PresetCells.TryGetValue(presetKey, out var counts)
				? counts
				: null;

	// Why the defect is limited to presets whose supercell is a cube; null when it can be
	// built at any preset.
	public string? CubeReason { get; init; }

	public double NearDistance { get; init; } = 2.5;

	// The animation the defect itself plays; null when it has none.
	public DefectAnimationKind? Mechanism { get; init; }

	// The animation the defect is compared with; null when it has no counterpart.
	public DefectAnimationKind? ComparesWith { get; init; }

	/// <summary>
	/// Shows the name where the item is displayed as text.
	/// </summary>
	public override string ToString() => this.Name;
}
