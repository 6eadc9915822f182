/*
 * Rebuilds a report document section by section. It draws every figure slot that has a chart but
 * an empty or missing picture, at a pixel width derived from the section's usable page width.
 * Other blocks pass through unchanged. The document, its sections and the filled slots are new
 * copies made with record with-expressions. When drawing throws or returns no bytes, the slot is
 * kept without a picture and a warning note follows it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brivirel.Business.Reporting;
using Pelrenia.Reporting;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Gives each figure slot of a report that has a chart but no picture its pixels, at the width of the page
/// section it sits in. A drawing that fails produces a printed warning instead of a missing figure.
/// </summary>
public sealed class ReportFigureFiller : IReportFigureFiller
{
    private readonly IReportChartRasterizer rasterizer;

    public ReportFigureFiller(IReportChartRasterizer? rasterizer = null)
    {
        // Without an injected rasterizer the LiveCharts one is used, which resolves its own charts
        // business.
        this.rasterizer = rasterizer ?? new LiveChartsReportChartRasterizer();
    }

    public ReportDocument Fill(ReportDocument document, ResultsReportData data)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(data);

        List<ReportSection> sections = new(document.Sections.Count);
        foreach (ReportSection section in document.Sections)
        {
            int widthPx = WidthPx(section);
            List<ReportBlock> blocks = new(section.Blocks.Count);
            foreach (ReportBlock block in section.Blocks)
            {
                // Only slots with a chart and no picture bytes are drawn; slots that already hold
                // a PNG are kept as they are.
                if (block is not ReportFigureSlot { Chart: { } chart, Png: null or { Length: 0 } } slot)
                {
                    blocks.Add(block);
                    continue;
                }

                byte[]? png = TryRender(data, chart, widthPx);
                if (png is { Length: > 0 })
                {
                    blocks.Add(slot with { Png = png });
                }
                else
                {
                    blocks.Add(slot);
                    // The note directly follows its slot, so the warning prints where the figure
                    // would be.
                    blocks.Add(new ReportNote(ReportNoteSeverity.Warning, MissingFigureText(slot)));
                }
            }

            sections.Add(section with { Blocks = blocks });
        }

        return document with { Sections = sections };
    }

    internal static int WidthPx(ReportSection section)
    {
        // A single-letter section number such as "B" marks an appendix, which has its own usable
        // width; "3" or "B1" does not.
        bool appendix = section.Number.Length == 1 && char.IsLetter(section.Number[0]);
        double cm = ReportPageLayout.UsableWidthCm(appendix);
        return ReportPageLayout.PixelsFor(cm, 300);
    }

    internal static string MissingFigureText(ReportFigureSlot slot)
    {
        // Slots numbered zero or below get the generic wording.
        string label = slot.Number > 0 ? "Figure " + slot.Number.ToString(CultureInfo.InvariantCulture) : "A figure";
        return $"{label} could not be drawn. Its numbers are in the spreadsheet export.";
    }

    private byte[]? TryRender(ResultsReportData data, ReportChart chart, int widthPx)
    {
        try
        {
            return rasterizer.Render(data, chart, widthPx);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return null;
        }
    }
}
