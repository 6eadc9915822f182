/*
 * Composes a report from a fixed one-phase quartz dataset and checks the section numbering, the
 * summary blocks, the restraints section and the metadata. Between tests, only the diverged flag
 * and the restraints table change. Data puts 4000 points in both the experimental description and
 * the summary table.
 */
using BaseLibrary.Numbers;
using Pelrenia.Reporting;

namespace Brivirel.Tests.Results;

public class ResultsReportComposerTests
{
    private static ReportTable Table(string title, params IReadOnlyList<ReportCell>[] rows)
        => new(title, [new ReportColumn("Name", null, ReportColumnKind.Text), new ReportColumn("Value", null, ReportColumnKind.Esd)], rows);

    private static ResultsReportData Data(bool diverged, ReportTable restraints) => new(
        "Quartz", new DateTimeOffset(2026, 1, 2, 3, 4, 0, TimeSpan.Zero), ["Pelrenia 1.0"],
        [new ExperimentalDescription("P1", ["Cu Kα1"], ["Pseudo-Voigt"], 4000, 10, 90, 0.02)],
        Table("Summary", [ReportCell.FromText("Data points"), ReportCell.FromInteger(4000)]),
        Table("Serial"), Table("Variables"), Table("Phases"),
        [new PhaseReport("Quartz", "P1", "Rietveld", ["Pseudo-Voigt"],
            Table("Cell", [ReportCell.FromText("a / Å"), ReportCell.FromEsd(new NumberESD(4.9134, 0.0002))]),
            Table("Atoms"), Table("Reflections"), Table("Microstructure"), Table("Distances"), Table("Angles"), Table("Valences"))],
        [], Table("Correlations"), Table("Plausibility"), restraints, [], diverged, null, null, 12, false, null);

    [Fact]
    public void ComposerBuildsTheNumberedSectionsFromTheData()
    {
        ReportDocument document = new ResultsReportComposer().Compose(Data(diverged: true, Table("Restraints")));

        // Eight numbered sections are followed by an appendix lettered A.
        Assert.Equal(["1", "2", "3", "4", "5", "6", "7", "8", "A"], document.Sections.Select(s => s.Number));
        ReportSection summary = document.Sections[0];
        // A diverged run opens the summary with an error note, placed before the summary
        // paragraph.
        Assert.Equal(ReportNoteSeverity.Error, Assert.IsType<ReportNote>(summary.Blocks[0]).Severity);
        // The paragraph states the refined-parameter count of 12 and the point count of 4000.
        Assert.Contains("with 12 refined parameters over 4000 data points.", Assert.IsType<ReportParagraph>(summary.Blocks[1]).Text);
        // Index 5 is section 6, the restraints; an empty restraints table gives this sentence in
        // place of a table.
        Assert.Contains(document.Sections[5].Blocks, b => b is ReportParagraph { Text: "No restraint was declared." });
        Assert.Equal("Refinement report: Quartz", document.Metadata.Title);
        // The creator is the first entry of the software list.
        Assert.Equal("Pelrenia 1.0", document.Metadata.Creator);
    }

    [Fact]
    public void DeclaredRestraintsGiveATableAndNoDivergenceNoWarning()
    {
        ReportTable restraints = Table("Restraints", [ReportCell.FromText("bvs_Si1"), ReportCell.FromEsd(new NumberESD(4.02, 0.03))]);
        ReportDocument document = new ResultsReportComposer().Compose(Data(diverged: false, restraints));

        // Without divergence, the summary has no note of any severity.
        Assert.DoesNotContain(document.Sections[0].Blocks, b => b is ReportNote);
        // One declared restraint row gives a table block with exactly one row.
        Assert.Contains(document.Sections[5].Blocks, b => b is ReportTableBlock { Table.Rows.Count: 1 });
    }
}
