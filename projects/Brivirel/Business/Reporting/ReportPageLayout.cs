using System;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Page geometry shared by every report the writers produce.
/// </summary>
public static class ReportPageLayout {
	/// <summary>Every margin of the page, the same all round</summary>
	public const double MarginCm = 2.0;

	/// <summary>
	/// Used by PixelsFor to turn centimetres into inches.
	/// </summary>
	private const double CmPerInch = 2.54;

	/// <summary>Width of an A4 page's short edge</summary>
	public const double A4ShortCm = 21.0;

	/// <summary>Width of an A4 page's long edge</summary>
	public const double A4LongCm = 29.7;

	/// <summary>The width left between the margins of a <see cref="A4ShortCm" /> page in portrait</summary>
	public const double PortraitWidthCm = A4ShortCm - 2 * MarginCm;

	/// <summary>The width left between the margins of a <see cref="A4LongCm" /> page in landscape</summary>
	public const double LandscapeWidthCm = A4LongCm - 2 * MarginCm;

	/// <summary>The resolution anything drawn flat-on into the PDF is rendered at</summary>
	public const int FigureDpi = 300;

	/// <summary>The width between the margins for a page in either orientation</summary>
	public static double UsableWidthCm(bool landscape) => landscape ? LandscapeWidthCm : PortraitWidthCm;

	/// <summary>
	/// How many pixels a width occupies at a resolution - the request is made in
	/// centimetres, the renderer thinks in pixels. Rounded up so nothing drawn to the
	/// width lands short of it.
	/// </summary>
	public static int PixelsFor(double widthCm, int dpi) => (int) Math.Ceiling(widthCm / CmPerInch * dpi);
}
