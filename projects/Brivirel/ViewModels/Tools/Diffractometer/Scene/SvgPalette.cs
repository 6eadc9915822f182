using Pelrenia.Diffractometer.Inscription;

using SkiaSharp;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/**
* <summary>
* The SVG colour theme: the light/dark theme — each colour a "#RRGGBB" hex string a
* <see cref="ColoredFont" /> keeps as its Colour and a headless SVG document writes as a presentation
* attribute, <see cref="Background" /> the page rect's own fill.
* </summary>
*/
public sealed record SvgPalette(
	string Background,
	string Outline,
	string Incident,
	string Diffracted,
	string Sample,
	string Guide,
	string Overflow,
	double BeamFillOpacity,
	double SampleFillOpacity)
{
	/** <summary>The light (exhibit) theme — the thesis default.</summary> */
	public static SvgPalette Light { get; } = new SvgPalette(
		Background: "#FFFFFF",
		Outline: "#000000",
		Incident: "#2D7DD2",
		Diffracted: "#0F8B82",
		Sample: "#C0892E",
		Guide: "#9A9A9A",
		Overflow: "#D32F2F",
		BeamFillOpacity: 0.2,
		SampleFillOpacity: 1.0 / 3.0);

	/** <summary>The dark theme — the instrument's own palette on black.</summary> */
	public static SvgPalette Dark { get; } = new SvgPalette(
		Background: "#000000",
		Outline: "#FFFFFF",
		Incident: "#6FB1F0",
		Diffracted: "#4FC9BF",
		Sample: "#E0B060",
		Guide: "#9A9A9A",
		Overflow: "#FF6B6B",
		BeamFillOpacity: 0.2,
		SampleFillOpacity: 1.0 / 3.0);

	/** <summary>Two themes; anything not dark is the exhibit-friendly light one.</summary> */
	public static SvgPalette Of(bool dark) => dark ? Dark : Light;
}
