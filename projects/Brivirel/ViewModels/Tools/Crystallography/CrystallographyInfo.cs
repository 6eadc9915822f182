/*
 * Holds the nine row tables of crystallographic results that the builder fills, each as a
 * read-only list of display rows.
 */
namespace Brivirel.ViewModels.Tools.Crystallography;

public sealed record CrystallographyInfo( IReadOnlyList<InfoRow> Cell
	,IReadOnlyList<InfoRow> Composition
	,IReadOnlyList<ElementRow> Elements
	,IReadOnlyList<InfoRow> Absorption
	,IReadOnlyList<DepthRow> Depths
	,IReadOnlyList<InfoRow> Packing
	,IReadOnlyList<ValenceRow> Valences
	,IReadOnlyList<BondRow> Bonds
	,IReadOnlyList<AngleRow> Angles
) {
	/// <summary>
	/// A single shared instance in which all nine tables are empty arrays, so a view can bind to it
	/// before any result exists.
	/// </summary>
	public static CrystallographyInfo Empty { get; } = new(
		Array.Empty<InfoRow>(), Array.Empty<InfoRow>(), Array.Empty<ElementRow>()
		,Array.Empty<InfoRow>(), Array.Empty<DepthRow>(), Array.Empty<InfoRow>()
		,Array.Empty<ValenceRow>(), Array.Empty<BondRow>(), Array.Empty<AngleRow>()
	);
}
