/*
 * Renders one small report to PDF and DOCX, and results data to XLSX, all in memory. Each output
 * is then opened with PdfSharpCore or the Open XML SDK to check page count and orientation, font
 * encoding, body text, and workbook sheets and columns.
 */
using Brivirel.Business.Reporting;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Pelrenia.Reporting;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace Brivirel.Tests.Business;

public class ReportWritersTests
{
    /// <summary>
    /// A table with one text column and one row holding a single cell, with the given title.
    /// </summary>
    static ReportTable Table(string title, string header, string cell) =>
        new(title, [new ReportColumn(header, string.Empty, ReportColumnKind.Text)], [[ReportCell.FromText(cell)]]);

    /// <summary>
    /// The shared report: a header, a footer and two sections. The first section holds a paragraph,
    /// a warning note and a table; the appendix holds one paragraph.
    /// </summary>
    static ReportDocument Document() => new(
        new ReportHeader("Quartz work", "Refinement report"),
        new ReportFooter("2026-01-01", ["Pelrenia 1"]),
        [
            new ReportSection("1", "Summary", [new ReportParagraph("Rwp fell below five percent."), new ReportNote(ReportNoteSeverity.Warning, "One phase"), new ReportTableBlock(Table("Phases", "Phase", "Quartz"))]),
            new ReportSection("A", "Appendix", [new ReportParagraph("Second section starts a page.")]),
        ],
        new ReportMetadata("Refinement report", "Tester", "Quartz", DateTimeOffset.UnixEpoch, "Brivirel"));

    [Fact]
    public void Pdf_starts_a_landscape_page_for_the_appendix_only()
    {
        // Fonts are configured first, because the renderer refuses to run without them, as a test
        // below shows.
        ReportFonts.Configure();
        using MemoryStream pdf = new();
        new MigraDocReportRenderer().Render(Document(), pdf);
        pdf.Position = 0;
        PdfDocument read = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
        // Two pages are expected: the summary on a portrait page (height above width) and the
        // appendix on a landscape page of its own.
        Assert.Equal(2, read.PageCount);
        Assert.True(read.Pages[0].Height > read.Pages[0].Width);
        // The message carries the appendix page size, so a failure shows which way the page came
        // out.
        Assert.True(read.Pages[1].Width > read.Pages[1].Height, $"appendix page {read.Pages[1].Width} x {read.Pages[1].Height}");
    }

    [Fact]
    public void Pdf_writes_its_text_in_a_unicode_font_so_greek_letters_and_math_signs_stay()
    {
        ReportFonts.Configure();
        using MemoryStream pdf = new();
        // Reading the raw bytes as Latin-1 maps each byte to one character, so the Identity-H
        // encoding name can be searched for as text.
        new MigraDocReportRenderer().Render(Document(), pdf);
        // A non-Unicode font is written with the WinAnsi encoding, which has no χ, θ, Σ, √ or −.
        Assert.Contains("/Identity-H", System.Text.Encoding.Latin1.GetString(pdf.ToArray()));
    }

    [Fact]
    public void Pdf_refuses_to_render_before_fonts_are_configured()
    {
        // The constructor takes the fonts check. Given one that returns false, Render throws
        // InvalidOperationException carrying the renderer's own message.
        InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => new MigraDocReportRenderer(() => false).Render(Document(), new MemoryStream()));
        Assert.Equal(MigraDocReportRenderer.FontsNotConfiguredMessage, e.Message);
    }

    [Fact]
    public void Docx_holds_the_section_text_and_table_cell()
    {
        using MemoryStream docx = new();
        new OpenXmlReportDocxRenderer().Render(Document(), docx);
        using WordprocessingDocument word = WordprocessingDocument.Open(docx, false);
        // The body's InnerText joins the text of all its runs, so the paragraph and the table cell
        // can both be found in it.
        string text = word.MainDocumentPart!.Document!.Body!.InnerText;
        Assert.Contains("Rwp fell below five percent.", text);
        Assert.Contains("Quartz", text);
    }

    [Fact]
    public void Xlsx_puts_the_summary_table_on_its_sheet()
    {
        // An empty table is used for every table part the test does not look at.
        ReportTable empty = new(null, [], []);
        ResultsReportData data = new("Quartz work", DateTimeOffset.UnixEpoch, ["Pelrenia 1"], [], Table("Summary", "Quantity", "Rwp 4.9"),
            empty, empty, Table("Phases", "Phase", "Quartz"), [], [], empty, empty, empty, [], false, "converged", 3, 5, false, string.Empty);
        using MemoryStream xlsx = new();
        new XlsxResultsWriter().Write(data, xlsx);
        using SpreadsheetDocument book = SpreadsheetDocument.Open(xlsx, false);
        WorkbookPart part = book.WorkbookPart!;
        // The workbook's first three sheets must be Summary, Variables and Phases, in that order.
        Assert.Equal(["Summary", "Variables", "Phases"], part.Workbook!.Sheets!.Elements<Sheet>().Select(s => s.Name!.Value!).Take(3).ToArray());
        Sheet summary = part.Workbook.Sheets.Elements<Sheet>().First();
        SharedStringTable? strings = part.SharedStringTablePart?.SharedStringTable;
        // A cell of shared-string type holds an index into the shared string table, so its text is
        // looked up there. Other cells are read directly.
        IEnumerable<string> texts = ((WorksheetPart)part.GetPartById(summary.Id!)).Worksheet!.Descendants<Cell>().Select(c =>
            c.DataType?.Value == CellValues.SharedString ? strings!.ElementAt(int.Parse(c.CellValue!.Text)).InnerText : c.InnerText);
        Assert.Contains("Rwp 4.9", texts);
    }

    /// <summary>The value columns the report builder marks Esd: the workbook gives each its esd and corrected esd columns.</summary>
    [Fact]
    public void Xlsx_gives_a_value_column_its_esd_and_corrected_esd()
    {
        // One phase whose cell length a has esd 0.0004 and corrected esd 0.0007, with HasRobustEsd
        // set. The builder turns this input into the report data the writer reads.
        global::Pelrenia.Results.ResultsMain results = new() { HasRobustEsd = true, Variables = [], Experimentals = [new() { Label = "data", Phases =
            [new() { Label = "Si", Cell = new() { A = new(5.4309, 0.0004) { ESDCorrected = 0.0007 } } }] }] };
        using MemoryStream xlsx = new();
        new XlsxResultsWriter().Write(new ResultsReportDataBuilder().Build(new ResultsReportInput(results, null, null, "Si", DateTimeOffset.UnixEpoch, [], [])), xlsx);
        using SpreadsheetDocument book = SpreadsheetDocument.Open(xlsx, false);
        WorkbookPart part = book.WorkbookPart!;
        Sheet phases = part.Workbook!.Sheets!.Elements<Sheet>().First(s => s.Name == "Phases");
        string[] texts = [.. ((WorksheetPart)part.GetPartById(phases.Id!)).Worksheet!.Descendants<Cell>().Select(c => c.InnerText)];
        // The three headers must sit side by side: the value, then its esd, then its corrected
        // esd, all in Å.
        Assert.Equal(["a / Å", "a esd / Å", "a corrected esd / Å"], texts.SkipWhile(t => t != "a / Å").Take(3));
        // Both esd values must appear in the sheet's cells.
        Assert.Contains("0.0004", texts);
        Assert.Contains("0.0007", texts);
    }
}
