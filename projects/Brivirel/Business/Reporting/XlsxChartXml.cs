/*
 * Builds the DrawingML chart elements for a native spreadsheet chart with the Open XML SDK.
 * Callers assemble series and axes into a PlotArea and hand it to Space, which wraps it with a
 * title, legend and display options under a ChartSpace root. Title and Rich supply the rich-text
 * label that both the chart and value axes reuse. Fill and Line turn packed ARGB integers into
 * shape styling, and Numbers and Strings pair a cell-range formula with a cached copy of its
 * values.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Element-wise chart XML for native workbook charts.
/// </summary>
internal static class XlsxChartXml
{
    /// <summary>
    /// Excel resolves line widths in EMUs. This is 1 pt.
    /// </summary>
    public const int LineWidth = 12700;

    private const string ChartNamespace = "http://schemas.openxmlformats.org/drawingml/2006/chart";
    private const string DrawingNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";
    private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    public static ChartSpace Space(
        string title,
        PlotArea plot,
        LegendPositionValues legend)
    {
        // The chart schema fixes the order of these children, so reordering them yields a part
        // that does not validate.
        var chart = new DocumentFormat.OpenXml.Drawing.Charts.Chart(
            Title(title),
            new AutoTitleDeleted { Val = false },
            plot,
            new Legend(
                new LegendPosition { Val = legend },
                new Overlay { Val = false }),
            new PlotVisibleOnly { Val = true },
            new DisplayBlanksAs { Val = DisplayBlanksAsValues.Gap }
        );
        var space = new ChartSpace(
            new EditingLanguage { Val = "en-US" },
            new RoundedCorners { Val = false },
            chart
        );
        // Declaring the c, a and r prefixes on the root lets every nested element serialize with
        // those short prefixes.
        space.AddNamespaceDeclaration("c", ChartNamespace);
        space.AddNamespaceDeclaration("a", DrawingNamespace);
        space.AddNamespaceDeclaration("r", RelationshipNamespace);
        return space;
    }

    public static Title Title(string text)
    {
        return new Title(
            new ChartText(Rich(text)),
            new Overlay { Val = false });
    }

    public static RichText Rich(string text)
    {
        return new RichText(
            new BodyProperties(),
            new ListStyle(),
            new Paragraph(
                new Run(
                    new RunProperties { Language = "en-US" },
                    new Text(text))));
    }

    public static SeriesText SeriesName(string name)
    {
        // In the SDK, NumericValue is the c:v element, which holds text as well as numbers.
        return new SeriesText(new NumericValue(name));
    }

    public static ValueAxis ValueAxis(
        uint id,
        uint crossing,
        AxisPositionValues position,
        string title,
        double? min,
        double? max)
    {
        // The scaling schema orders orientation, then max, then min, which is why max is appended
        // first. A null, NaN or infinite bound is left out, so Excel auto-scales that end.
        Scaling scaling = new(new Orientation { Val = OrientationValues.MinMax });
        if (max is { } maxValue && double.IsFinite(maxValue))
        {
            scaling.Append(new MaxAxisValue { Val = maxValue });
        }
        if (min is { } minValue && double.IsFinite(minValue))
        {
            scaling.Append(new MinAxisValue { Val = minValue });
        }

        ValueAxis axis = new(
            new AxisId { Val = id },
            scaling,
            new Delete { Val = false },
            new AxisPosition { Val = position });
        // A null or empty title adds no title element to the axis.
        if (!string.IsNullOrEmpty(title))
        {
            axis.Append(Title(title));
        }

        // These follow the optional title to keep schema order, and Crosses Minimum places the
        // axis at the low end of the axis whose id is crossing.
        axis.Append(
            new NumberingFormat
            {
                FormatCode = "General",
                SourceLinked = true,
            },
            new MajorTickMark { Val = TickMarkValues.Outside },
            new MinorTickMark { Val = TickMarkValues.None },
            new TickLabelPosition { Val = TickLabelPositionValues.Low },
            new CrossingAxis { Val = crossing },
            new Crosses { Val = CrossesValues.Minimum },
            new CrossBetween { Val = CrossBetweenValues.MidpointCategory });

        return axis;
    }

    public static SolidFill Fill(uint argb)
    {
        // For 0x80FF0000 this gives "FF0000", and alpha 128 becomes round(128/255*100000) = 50196
        // in thousandths of a percent. Fully opaque colors get no Alpha child.
        var color = new RgbColorModelHex { Val = (argb & 0x00FFFFFF).ToString("X6", CultureInfo.InvariantCulture) };
        uint alpha = argb >> 24;
        if (alpha < 255)
        {
            color.Append(new Alpha { Val = (int)Math.Round(alpha / 255d * 100000d) });
        }

        return new SolidFill(color);
    }

    public static ChartShapeProperties Line(uint? argb, int width = LineWidth)
    {
        // With a null color, only the width is set and the stroke color is left to Excel's
        // default.
        return new ChartShapeProperties(
            argb is not { } color
                ? new Outline { Width = width }
                : new Outline(Fill(color)) { Width = width }
        );
    }

    public static ChartShapeProperties NoLine()
    {
        return new ChartShapeProperties(new Outline(new NoFill()));
    }

    public static NumberReference Numbers(string formula, IReadOnlyList<double> values)
    {
        // PointCount holds the full input length even though non-finite values are skipped. Each
        // kept point carries its own Index, so [1, NaN, 3] gives a count of 3 with points at
        // indexes 0 and 2, leaving a blank at 1.
        var cache = new NumberingCache(
            new FormatCode("General"),
            new PointCount { Val = (uint)values.Count }
        );
        for (int i = 0; i < values.Count; i += 1)
        {
            if (!double.IsFinite(values[i]))
            {
                continue;
            }
            cache.Append(
                new NumericPoint(
                    new NumericValue(values[i].ToString("R", CultureInfo.InvariantCulture)))
                {
                    Index = (uint)i,
                });
        }
        return new NumberReference(new Formula(formula), cache);
    }

    public static StringReference Strings(string formula, IReadOnlyList<string> labels)
    {
        var cache = new StringCache(new PointCount { Val = (uint)labels.Count });
        for (int i = 0; i < labels.Count; i += 1)
        {
            // Every label becomes a point at its own index, so the cache stays aligned with the
            // range in the formula.
            cache.Append(
                new StringPoint(new NumericValue(labels[i]))
                {
                    Index = (uint)i,
                });
        }
        return new StringReference(new Formula(formula), cache);
    }
}
