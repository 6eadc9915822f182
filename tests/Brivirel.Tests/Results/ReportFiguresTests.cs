/*
 * Tests the figure filler on a composed report whose sections are replaced by hand with chart
 * slots. With the default rasterizer every slot gets image bytes. With a rasterizer that throws,
 * the slot stays empty and a note follows it. The helpers build the smallest report data the
 * composer accepts, and a two-row chart table that every chart reads.
 */
using Brivirel.ViewModels.Results;
using Pelrenia.Reporting;

namespace Brivirel.Tests.Results;

/// <summary>The report's figures (export to PDF/DOCX): chart slots drawn by the LiveCharts rasterizer, a failed one noted in its place.</summary>
public class ReportFiguresTests
{
    private static ReportTable Table(string title, params IReadOnlyList<ReportCell>[] rows)
        => new(title, [new ReportColumn("Name", null, ReportColumnKind.Text), new ReportColumn("Value", null, ReportColumnKind.Number)], rows);

    private static ResultsReportData Data() => new(
        "NaCl", DateTimeOffset.UnixEpoch, ["Pelrenia 1.0"], [], Table("Summary"), Table("Serial"), Table("Variables"), Table("Phases"),
        [], [], Table("Correlations"), Table("Plausibility"), Table("Restraints"), [], false, null, null, 0, false, null);

    /// <summary>
    /// Every chart plots one series over the two rows NaCl 60 and KCl 40, and the key also names
    /// the chart's table.
    /// </summary>
    private static ReportChart Chart(string key, ReportChartKind kind, ReportSeriesStyle style) => new(
        key, kind, default, null, null, key, key,
        Table(key, [ReportCell.FromText("NaCl"), ReportCell.FromNumber(60)], [ReportCell.FromText("KCl"), ReportCell.FromNumber(40)]),
        [new ReportChartSeries("w", 0, 1, style)]);

    private sealed class Failing : IReportChartRasterizer
    {
        /// <summary>
        /// Throws on every call, so Fill has to handle the failure per figure instead of letting it
        /// end the whole fill.
        /// </summary>
        public byte[] Render(ResultsReportData data, ReportChart chart, int widthPx) => throw new InvalidOperationException();
    }

    [Fact]
    public void ChartSlotsAreDrawnAsPng()
    {
        ReportDocument document = new ResultsReportComposer().Compose(Data());
        document = document with { Sections = [new ReportSection("1", "Phases", [
            new ReportFigureSlot("pie", "Weights", Number: 1, Chart: Chart("pie", ReportChartKind.Pie, ReportSeriesStyle.Line)),
            new ReportFigureSlot("dots", "Weights", Number: 2, Chart: Chart("dots", ReportChartKind.Scatter, ReportSeriesStyle.Markers))])] };

        ReportDocument filled = new ReportFigureFiller().Fill(document, Data());

        // The pie (even though it is given a line style) and the scatter both come back with bytes
        // that start with the four-byte PNG signature.
        Assert.All(filled.Sections[0].Blocks, b => Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Assert.IsType<ReportFigureSlot>(b).Png![..4]));
        // At scale 1, a scatter chart with a markers style gives exactly one ScatterSeries of
        // ObservablePoint.
        Assert.Single(LiveChartsReportChartRasterizer.CartesianSeries(Data(), Chart("dots", ReportChartKind.Scatter, ReportSeriesStyle.Markers), 1f)
            .OfType<LiveChartsCore.SkiaSharpView.ScatterSeries<LiveChartsCore.Defaults.ObservablePoint>>());
    }

    [Fact]
    public void AFigureThatCannotBeDrawnKeepsItsSlotAndGetsAWarning()
    {
        ReportDocument document = new ResultsReportComposer().Compose(Data());
        document = document with { Sections = [new ReportSection("1", "Phases", [
            new ReportFigureSlot("pie", "Weights", Number: 3, Chart: Chart("pie", ReportChartKind.Pie, ReportSeriesStyle.Line))])] };

        // Fill runs here against a renderer that always throws.
        var blocks = new ReportFigureFiller(new Failing()).Fill(document, Data()).Sections[0].Blocks;

        Assert.Null(Assert.IsType<ReportFigureSlot>(blocks[0]).Png);
        // The note goes right after the slot, at index 1, and its text uses the slot's Number, 3,
        // not the slot's position.
        Assert.StartsWith("Figure 3 could not be drawn.", Assert.IsType<ReportNote>(blocks[1]).Text);
    }
}
