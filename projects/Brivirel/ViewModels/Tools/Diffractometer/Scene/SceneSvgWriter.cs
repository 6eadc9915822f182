/*
 * Turns a DiffractometerScene into an SVG document string. Write sizes the root element from a
 * Frame built once from the scene bounds, then maps each primitive through Element to a shape,
 * group, label or embedded image, in scene order. Every element is tagged with its key and role.
 * Frame converts millimetres to user units and flips the vertical axis so larger y sits higher on
 * screen. Each coordinate and length is printed through Number. Small role and group switches pick
 * stroke colour, width and fill from the palette. RasterPng encodes field data with SkiaSharp and
 * is internal, so it can also be called on its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// Serialises a geometry contract to SVG.
/// Screen up is lab +z and lab +y points along screen right, as in every viewport.
/// The frame adds a margin around the content and scales its longer side to
/// <see cref="TargetSizePx"/>.
/// </summary>
internal static class SceneSvgWriter
{
	/// <summary>The longer frame side, in user units.</summary>
	public const double TargetSizePx = 1000.0;

	/// <summary>Margin around the drawn content, as a fraction of its larger side.</summary>
	private const double MarginFraction = 0.04;

	/// <summary>Text size in user units.</summary>
	private const double FontSize = 11.0;

	/// <summary>Half of a dimension end tick, in user units.</summary>
	private const double TickHalfLength = 4.0;

	/// <summary>Gap between a dimension line and its label, in user units.</summary>
	private const double LabelGap = 3.0;

	/// <summary>Fill opacity of a region separating from the sample.</summary>
	private const double OverflowFillOpacity = 0.35;

	/// <summary>
	/// Elements are qualified with this namespace while attributes stay unqualified; XLink only
	/// serves the legacy href on images.
	/// </summary>
	private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
	private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";

	/// <summary>
	/// Primitives are appended in scene order, so later ones paint over earlier ones; when
	/// withDimensions is false, primitives with the Dimension role are dropped entirely.
	/// </summary>
	public static string Write(DiffractometerScene scene, SvgPalette palette, bool withDimensions)
	{
		ArgumentNullException.ThrowIfNull(scene);
		ArgumentNullException.ThrowIfNull(palette);

		var frame = Frame.Of(scene.BoundsMm);

		// The background rect is the root's first child, so it lies beneath every primitive added
		// later.
		var root = new XElement(Svg + "svg",
			new XAttribute(XNamespace.Xmlns + "xlink", XLink),
			new XAttribute("version", "1.1"),
			new XAttribute("width", Number(frame.WidthPx)),
			new XAttribute("height", Number(frame.HeightPx)),
			new XAttribute("viewBox", "0 0 " + Number(frame.WidthPx) + " " + Number(frame.HeightPx)),
			new XElement(Svg + "rect",
				new XAttribute("width", "100%"),
				new XAttribute("height", "100%"),
				new XAttribute("fill", palette.Background)));

		foreach (var primitive in scene.Primitives)
		{
			if (!withDimensions && primitive.Role == SceneRole.Dimension)
				continue;

			var element = Element(primitive, frame, palette);
			// These data attributes are added even to the empty group returned for an unrecognised
			// primitive type.
			element.Add(new XAttribute("data-key", primitive.Key), new XAttribute("data-role", primitive.Role.ToString()));
			root.Add(element);
		}

		// Serialising root alone would omit the XML declaration, so a throwaway XDocument produces
		// its text, which is then prefixed to the element's markup.
		var declaration = new XDocument(new XDeclaration("1.0", "utf-8", null), root).Declaration?.ToString();
		return declaration + Environment.NewLine + root;
	}

	/// <summary>
	/// Unrecognised primitive types become an empty group rather than throwing, so the export still
	/// succeeds.
	/// </summary>
	private static XElement Element(ScenePrimitive primitive, Frame frame, SvgPalette palette)
	{
		switch (primitive)
		{
			case SceneLine line:
				return Stroked(new XElement(Svg + "line",
						new XAttribute("x1", Number(frame.X(line.From))), new XAttribute("y1", Number(frame.Y(line.From))),
						new XAttribute("x2", Number(frame.X(line.To))), new XAttribute("y2", Number(frame.Y(line.To)))),
					line, palette, line.IsDashed);
			case ScenePolygon polygon:
				return Polygon(polygon, frame, palette);
			case ScenePolyline polyline:
				return Stroked(new XElement(Svg + "polyline",
						new XAttribute("points", Points(polyline.Points, frame)),
						new XAttribute("fill", "none")),
					polyline, palette, polyline.IsDashed);
			case SceneCircle circle:
				return Stroked(Circle(circle.Center, circle.RadiusMm, frame), circle, palette, circle.IsDashed);
			case SceneArc arc:
				return Stroked(Arc(arc, frame), arc, palette, arc.IsDashed);
			case SceneText text:
				return Text(text.Text, frame.X(text.Position), frame.Y(text.Position), text.Placement, TextColor(text, palette));
			case SceneDimension dimension:
				return Dimension(dimension, frame, palette);
			case SceneRaster raster:
				return Raster(raster, frame);
			default:
				return new XElement(Svg + "g");
		}
	}

	/// <summary>
	/// When Fill returns no colour, fill is "none" and no fill-opacity is written.
	/// </summary>
	private static XElement Polygon(ScenePolygon polygon, Frame frame, SvgPalette palette)
	{
		var element = new XElement(Svg + "polygon",
			new XAttribute("points", Points(polygon.Points, frame)));

		var (fill, opacity) = Fill(polygon, palette);
		element.Add(new XAttribute("fill", fill ?? "none"));
		if (fill != null)
			element.Add(new XAttribute("fill-opacity", Number(opacity)));

		// A symbol is a glyph: its fill colours the mark instead of outlining it.
		return polygon.Role is SceneRole.Fill or SceneRole.Symbol
			? element
			: Stroked(element, polygon, palette, false);
	}

	/// <summary>
	/// A negative radius is clamped to 0, giving an invisible circle instead of an invalid
	/// attribute.
	/// </summary>
	private static XElement Circle(ScenePoint center, double radiusMm, Frame frame)
		=> new(Svg + "circle",
			new XAttribute("cx", Number(frame.X(center))),
			new XAttribute("cy", Number(frame.Y(center))),
			new XAttribute("r", Number(Math.Max(0.0, radiusMm) * frame.Scale)),
			new XAttribute("fill", "none"));

	/// <summary>
	/// Angles follow OnCircle: 0 degrees points along lab +X and positive angles turn towards +Y.
	/// </summary>
	private static XElement Arc(SceneArc arc, Frame frame)
	{
		// A full sweep is a circle: an arc path cannot span 360 degrees literally.
		if (Math.Abs(arc.SweepDeg) >= 360.0)
			return Circle(arc.Center, arc.RadiusMm, frame);

		var start = OnCircle(arc.Center, arc.RadiusMm, arc.StartDeg);
		var end = OnCircle(arc.Center, arc.RadiusMm, arc.StartDeg + arc.SweepDeg);
		var position = Number(frame.X(start)) + " " + Number(frame.Y(start));

		// The negated test also catches a NaN radius; such arcs become a lone move-to path that
		// draws nothing but keeps the element and its data attributes.
		if (arc.SweepDeg == 0.0 || !(arc.RadiusMm > 0.0))
			return new XElement(Svg + "path", new XAttribute("d", "M " + position), new XAttribute("fill", "none"));

		var radiusPx = arc.RadiusMm * frame.Scale;
		// For example, a sweep of 270 gives large-arc 1 and sweep flag 0, while a sweep of -90
		// gives large-arc 0 and sweep flag 1.
		var largeArc = Math.Abs(arc.SweepDeg) > 180.0 ? 1 : 0;
		// Lab z to screen y flips the handedness, so a positive sweep takes sweep flag 0.
		var sweep = arc.SweepDeg > 0.0 ? 0 : 1;

		var path = $"M {Number(frame.X(start))} {Number(frame.Y(start))} " +
		           $"A {Number(radiusPx)} {Number(radiusPx)} 0 {largeArc} {sweep} {Number(frame.X(end))} {Number(frame.Y(end))}";
		return new XElement(Svg + "path", new XAttribute("d", path), new XAttribute("fill", "none"));
	}

	// A dimension is a line with end ticks and an optional label.
	private static XElement Dimension(SceneDimension dimension, Frame frame, SvgPalette palette)
	{
		// Stroke and width sit on the group, so the main segment and both ticks inherit them; the
		// labels override with their own fill and stroke none.
		var stroke = StrokeColor(dimension, palette);
		var fromX = frame.X(dimension.From);
		var fromY = frame.Y(dimension.From);
		var toX = frame.X(dimension.To);
		var toY = frame.Y(dimension.To);

		var group = new XElement(Svg + "g",
			new XAttribute("stroke", stroke),
			new XAttribute("stroke-width", Number(Thickness(dimension.Role))),
			new XAttribute("fill", "none"));

		group.Add(Segment(fromX, fromY, toX, toY));

		var deltaX = toX - fromX;
		var deltaY = toY - fromY;
		var length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

		// The perpendicular to the line on screen.
		double perpX, perpY;
		// The unit perpendicular is the screen direction rotated by (dy, -dx); a line pointing
		// right (dx 10, dy 0) gives (0, -1), straight up on screen. A zero-length dimension
		// defaults to up and gets no ticks.
		if (length > 0.0)
		{
			perpX = deltaY / length;
			perpY = -deltaX / length;
		}
		else
		{
			perpX = 0.0;
			perpY = -1.0;
		}

		if (length > 0.0)
		{
			group.Add(Segment(
				fromX - perpX * TickHalfLength, fromY - perpY * TickHalfLength,
				fromX + perpX * TickHalfLength, fromY + perpY * TickHalfLength));
			group.Add(Segment(
				toX - perpX * TickHalfLength, toY - perpY * TickHalfLength,
				toX + perpX * TickHalfLength, toY + perpY * TickHalfLength));
		}

		if (string.IsNullOrEmpty(dimension.Text))
			return group;

		var textColor = TextColor(dimension, palette);

		if (dimension.TextAnchor is { } anchor)
		{
			group.Add(Text(dimension.Text, frame.X(anchor.At), frame.Y(anchor.At), anchor.Placement, textColor));
			return group;
		}

		// Without an anchor the label sits beside the midpoint, pushed clear of the
		// line by its estimated extent.
		const double charWidth = 6.05;
		const double lineHeight = 13.2;
		// The label's extent is measured along the perpendicular. For a horizontal line, perp is
		// (0, -1), so halfExtent is 13.2 / 2 = 6.6 and push is 10.6, placing the label 10.6 units
		// above the midpoint. For a vertical line with a five-character label, halfExtent is 5 ×
		// 6.05 / 2 = 15.125 and push is 19.125 to the side.
		var halfExtent = (Math.Abs(perpX) * dimension.Text.Length * charWidth + Math.Abs(perpY) * lineHeight) / 2.0;
		var push = TickHalfLength + halfExtent;
		group.Add(Text(dimension.Text,
			fromX + deltaX / 2.0 + perpX * push,
			fromY + deltaY / 2.0 + perpY * push,
			TextPlacement.Centered, textColor));

		return group;
	}

	private static XElement Segment(double x1, double y1, double x2, double y2)
		=> new(Svg + "line",
			new XAttribute("x1", Number(x1)), new XAttribute("y1", Number(y1)),
			new XAttribute("x2", Number(x2)), new XAttribute("y2", Number(y2)));

	private static XElement Text(string content, double x, double y, TextPlacement placement, string color)
	{
		// Any placement other than the three listed, including Centered, gets no offset and is
		// centred both horizontally and vertically on the point.
		var (dx, dy, anchor, baseline) = placement switch
		{
			// SVG y grows downwards, so "above" is a negative offset.
			TextPlacement.Above => (0.0, -LabelGap, "middle", "text-after-edge"),
			TextPlacement.Below => (0.0, LabelGap, "middle", "hanging"),
			TextPlacement.AboveRight => (LabelGap, -LabelGap, "start", "text-after-edge"),
			_ => (0.0, 0.0, "middle", "central")
		};

		return new XElement(Svg + "text",
			new XAttribute("x", Number(x + dx)), new XAttribute("y", Number(y + dy)),
			new XAttribute("text-anchor", anchor),
			new XAttribute("dominant-baseline", baseline),
			new XAttribute("font-family", "sans-serif"),
			new XAttribute("font-size", Number(FontSize)),
			new XAttribute("fill", color),
			new XAttribute("stroke", "none"),
			content);
	}

	// The field is embedded as a PNG data URI.
	private static XElement Raster(SceneRaster raster, Frame frame)
	{
		// The image's top-left corner is the raster's minimum X and its maximum Y (Origin.Y +
		// HeightMm), because screen y runs downwards.
		var x = frame.X(new ScenePoint(raster.Origin.X, 0.0));
		var y = frame.Y(new ScenePoint(0.0, raster.Origin.Y + raster.HeightMm));
		var width = raster.WidthMm * frame.Scale;
		var height = raster.HeightMm * frame.Scale;

		// preserveAspectRatio none stretches the bitmap to the exact millimetre extents, and
		// pixelated rendering keeps each cell a sharp block.
		var element = new XElement(Svg + "image",
			new XAttribute("x", Number(x)),
			new XAttribute("y", Number(y)),
			new XAttribute("width", Number(width)),
			new XAttribute("height", Number(height)),
			new XAttribute("preserveAspectRatio", "none"),
			new XAttribute("style", "image-rendering:pixelated"));

		// Without PNG data the image element has no href and draws nothing.
		var png = RasterPng(raster);
		if (png != null)
		{
			var href = "data:image/png;base64," + Convert.ToBase64String(png);
			// Both the plain and the xlink href are written, so readers supporting either form
			// find the data.
			element.Add(new XAttribute("href", href), new XAttribute(XLink + "href", href));
		}

		return element;
	}

	/// <summary>
	/// Encodes the collapsed field as PNG bytes, or null when it has no complete data.
	/// </summary>
	internal static byte[]? RasterPng(SceneRaster raster)
	{
		// Null is returned when a dimension is not positive or Values holds fewer than Rows ×
		// Columns entries.
		if (raster.Rows <= 0 || raster.Columns <= 0 || raster.Values.Count < raster.Rows * raster.Columns)
			return null;

		// Rows are written top first; data row 0 is at the bottom.
		using var bitmap = new SKBitmap(new SKImageInfo(raster.Columns, raster.Rows, SKColorType.Rgba8888, SKAlphaType.Unpremul));
		for (var visualRow = 0; visualRow < raster.Rows; visualRow++)
		{
			// With Rows = 3, visual row 0 reads data row 2 and visual row 2 reads data row 0,
			// flipping the field upright.
			var dataRow = raster.Rows - 1 - visualRow;
			for (var column = 0; column < raster.Columns; column++)
			{
				var index = raster.IndexOf(dataRow, column);
				var value = raster.Values[index];
				// A cell is transparent when its IsActive flag is false or missing (the list is
				// too short) or its value is NaN or infinite.
				var active = index < raster.IsActive.Count && raster.IsActive[index] && double.IsFinite(value);
				var colour = SceneColorMap.At(value, raster.Min, raster.Max);

				// Only the colour map's RGB is used, so active cells are fully opaque.
				bitmap.SetPixel(column, visualRow, active
					? new SKColor(colour.R, colour.G, colour.B)
					: SKColors.Transparent);
			}
		}

		using var image = SKImage.FromBitmap(bitmap);
		using var data = image.Encode(SKEncodedImageFormat.Png, 100);
		return data.ToArray();
	}

	private static XElement Stroked(XElement element, ScenePrimitive primitive, SvgPalette palette, bool isDashed)
	{
		element.Add(
			new XAttribute("stroke", StrokeColor(primitive, palette)),
			new XAttribute("stroke-width", Number(Thickness(primitive.Role))),
			new XAttribute("stroke-linejoin", "round"));

		if (isDashed)
			element.Add(new XAttribute("stroke-dasharray", "4 3"));

		return element;
	}

	/// <summary>
	/// Widths are in user units and are not multiplied by the frame scale, so lines keep the same
	/// thickness whatever the scene size.
	/// </summary>
	private static double Thickness(SceneRole role)
		=> role switch
		{
			SceneRole.Beam or SceneRole.Guide => 1.5,
			SceneRole.Overflow => 2.0,
			SceneRole.Illuminated => 3.0,
			_ => 1.0
		};

	/// <summary>
	/// Beam strokes take the diffracted colour for diffracted-optics and detector groups and the
	/// incident colour otherwise.
	/// </summary>
	private static string StrokeColor(ScenePrimitive primitive, SvgPalette palette)
		=> primitive.Role switch
		{
			SceneRole.Beam => IsDiffractedSide(primitive.Group) ? palette.Diffracted : palette.Incident,
			SceneRole.Overflow => palette.Overflow,
			SceneRole.Guide => palette.Guide,
			SceneRole.Illuminated => palette.Sample,
			SceneRole.Fill when primitive.Group == OptionGroup.Sample => palette.Sample,
			_ => palette.Outline
		};

	/// <summary>
	/// A Fill polygon outside the sample group is coloured like a beam; any role not listed gets no
	/// fill.
	/// </summary>
	private static (string? fill, double opacity) Fill(ScenePolygon polygon, SvgPalette palette)
		=> polygon.Role switch
		{
			SceneRole.Beam => (IsDiffractedSide(polygon.Group) ? palette.Diffracted : palette.Incident, palette.BeamFillOpacity),
			SceneRole.Overflow => (palette.Overflow, OverflowFillOpacity),
			SceneRole.Fill when polygon.Group == OptionGroup.Sample => (palette.Sample, palette.SampleFillOpacity),
			SceneRole.Fill => (IsDiffractedSide(polygon.Group) ? palette.Diffracted : palette.Incident, palette.BeamFillOpacity),
			// A symbol is a glyph: its fill colours the mark.
			SceneRole.Symbol => (palette.Outline, 1.0),
			_ => (null, 0.0)
		};

	/// <summary>
	/// Overflow-role primitives and the primitive keyed "Sample.OverflowAngle" get the overflow
	/// colour; all other text uses the outline colour.
	/// </summary>
	private static string TextColor(ScenePrimitive primitive, SvgPalette palette)
		=> primitive.Role == SceneRole.Overflow || primitive.Key == "Sample.OverflowAngle"
			? palette.Overflow
			: palette.Outline;

	private static bool IsDiffractedSide(OptionGroup group)
		=> group is OptionGroup.DiffractedOptics or OptionGroup.Detector;

	private static string Points(IReadOnlyList<ScenePoint> points, Frame frame)
		=> string.Join(' ', points.Select(point => Number(frame.X(point)) + "," + Number(frame.Y(point))));

	private static ScenePoint OnCircle(ScenePoint center, double radiusMm, double angleDeg)
	{
		var angleRad = angleDeg * System.Math.PI / 180.0;
		return new ScenePoint(
			center.X + radiusMm * System.Math.Cos(angleRad),
			center.Y + radiusMm * System.Math.Sin(angleRad));
	}

	/// <summary>
	/// Numbers are rounded to at most three decimals with trailing zeros dropped and a dot
	/// separator whatever the locale, so 12.5 prints "12.5" and 1000.0 prints "1000".
	/// </summary>
	private static string Number(double value)
		=> value.ToString("0.###", CultureInfo.InvariantCulture);

	/// <summary>
	/// MinX is the frame's left edge and MaxY its top edge, both in millimetres, including the
	/// margin.
	/// </summary>
	private readonly record struct Frame(double MinX, double MaxY, double Scale, double WidthPx, double HeightPx)
	{
		public static Frame Of(SceneBounds bounds)
		{
			// An empty or negative extent is replaced by 1 mm, so the scale stays finite for a
			// point-like or empty scene.
			var width = bounds.Width > 0.0 ? bounds.Width : 1.0;
			var height = bounds.Height > 0.0 ? bounds.Height : 1.0;
			var margin = MarginFraction * System.Math.Max(width, height);

			var frameWidth = width + 2.0 * margin;
			var frameHeight = height + 2.0 * margin;
			// For bounds 200 × 100 mm the margin is 8, the frame is 216 × 116 mm, the scale is
			// 1000 / 216 ≈ 4.63, and the output is 1000 × ≈537.04 user units.
			var scale = TargetSizePx / System.Math.Max(frameWidth, frameHeight);

			return new Frame(
				bounds.MinX - margin,
				bounds.MinY - margin + frameHeight,
				scale,
				frameWidth * scale,
				frameHeight * scale);
		}

		public double X(ScenePoint point) => (point.X - MinX) * Scale;
		/// <summary>
		/// Subtracting from MaxY inverts the axis: a point on the top edge maps to 0 and lower
		/// points map to larger screen y.
		/// </summary>
		public double Y(ScenePoint point) => (MaxY - point.Y) * Scale;
	}
}
