/*
 * Per-structure settings: an optional appearance and camera state, plus RepeatA, RepeatB and
 * RepeatC, each 0 unless initialized.
 */
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Tools.Crystallography;
public sealed record CrystallographyStructureCustomization
{
	public StructureAppearanceEntry? Appearance {get;init;}
	public CrystallographyCameraState? Camera {get;init;}
	public int RepeatA {get;init;}
	public int RepeatB {get;init;}
	public int RepeatC {get;init;}
	
}
