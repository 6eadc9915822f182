using System.Globalization;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Pdf;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using Pelrenia.Reporting;
using Document = MigraDocCore.DocumentObjectModel.Document;
using Image = MigraDocCore.DocumentObjectModel.Shapes.Image;
using Paragraph = MigraDocCore.DocumentObjectModel.Paragraph;
using Row = MigraDocCore.DocumentObjectModel.Tables.Row;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Renders a <see cref="Pelrenia.Reporting.ReportDocument"/> to a PDF: a title page followed by
/// the sections, with the work name and page numbers in the header and footer. Column widths are
/// scaled to their longest value rather than measured glyph by glyph.
/// </summary>
public sealed class MigraDocReportRenderer : IReportPdfRenderer
{
    private const string FontName = "Arial";
    private const double MarginCm = 2;
    private const double A4ShortCm = 21;
    private const double A4LongCm = 29.7;

    // The printable width: the A4 short side less both side margins.
    private const double PortraitWidthCm = A4ShortCm - (MarginCm * 2);
    private const double LandscapeWidthCm = A4LongCm - (MarginCm * 2);

    private const int MinColumnWeight = 3;
    private const int MaxColumnWeight = 40;
    /// <summary>
    /// These limits bound the cost and spread of the width estimate in ColumnWeights.
    /// </summary>
    private const int RowsSampledForWidth = 200;

    /// <summary>
    /// The message raised when the renderer is asked for a report without the application having
    /// configured the fonts. It names the single step the end user must take, so a host that
    /// forgot it fails with a clear instruction rather than an obscure font error.
    /// </summary>
    public const string FontsNotConfiguredMessage = "The PDF fonts are not configured. Call ReportFonts.Configure() once at application start-up before rendering a report.";

    private readonly Func<bool> fontsConfigured;

    // Unicode superscript digits and signs, and the plain characters they stand for, position by position.
    private const string SuperscriptChars = "⁰¹²³⁴⁵⁶⁷⁸⁹⁺⁻";
    private const string SuperscriptPlain = "0123456789+-";

    /// <summary>
    /// Creates the renderer.
    /// </summary>
    /// <param name="fontsConfigured">
    /// Returns whether the fonts are configured. Defaults to <see cref="ReportFonts.IsConfigured"/>.
    /// </param>
    public MigraDocReportRenderer(Func<bool>? fontsConfigured = null)
    {
        // Tests can pass their own check. Without one, the static font setup state is read on
        // every render.
        this.fontsConfigured = fontsConfigured ?? (() => ReportFonts.IsConfigured);
    }

    /// <inheritdoc />
    public void Render(ReportDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(output);

        // The check comes before any layout, so a missing font setup fails with the instruction
        // message rather than partway through rendering.
        if (!fontsConfigured())
            throw new InvalidOperationException(FontsNotConfiguredMessage);

        Document migradoc = Build(document);
        PdfDocumentRenderer renderer = new PdfDocumentRenderer(unicode: true) { Document = migradoc };
        // Rendering must run before the metadata is set, because PdfDocument only exists after
        // RenderDocument.
        renderer.RenderDocument();

        ReportMetadata? metadata = document.Metadata;
        if (metadata is not null)
        {
            PdfDocumentInformation info = renderer.PdfDocument.Info;
            info.Title = metadata.Title;
            // A blank author is left unset instead of writing an empty value. Title, subject and
            // creator are copied as given.
            if (!string.IsNullOrWhiteSpace(metadata.Author))
                info.Author = metadata.Author;
            info.Subject = metadata.Subject;
            info.Creator = metadata.Creator;
            // The creation date is stored in the machine's local time.
            info.CreationDate = metadata.Created.LocalDateTime;
        }

        // The caller's stream stays open after the save, so the caller keeps ownership of it.
        renderer.PdfDocument.Save(output, closeStream: false);
    }

    private static Document Build(ReportDocument document)
    {
        Document migradoc = new Document();
        DefineStyles(migradoc);
        // The landscape orientation of an appendix is a page-size property of the section it
        // starts, so the document is broken into sections — and a section begins a new page.
        // Every section carries its own copy of the running header and footer.

        // The title page.
        Section titlePage = NewSection(migradoc, document, landscape: false);
        // Keep-with-next holds the title on the same page as the work name below it.
        titlePage.AddParagraph(document.Header.Title, "Title").Format.KeepWithNext = true;
        titlePage.AddParagraph(document.Header.WorkName, "Subtitle");

        foreach (ReportSection reportSection in document.Sections)
        {
            // A section whose number is a single appendix letter ("A", "B") is rendered
            // landscape; every other heading is chapter-style and stays portrait.
            bool landscape = IsAppendix(reportSection);
            // Only an appendix opens a new landscape section. Other sections keep adding to the
            // current one, so they continue on the same page flow.
            if (landscape)
            {
                titlePage = NewSection(migradoc, document, landscape: true);
            }
            double blockWidth = landscape ? LandscapeWidthCm : PortraitWidthCm;
            titlePage.AddParagraph(reportSection.Heading, "Heading1");
            foreach (ReportBlock block in reportSection.Blocks)
                AddBlock(titlePage, block, blockWidth);
        }

        return migradoc;
    }

    // An appendix is a section whose number is one letter.
    private static bool IsAppendix(ReportSection section)
    {
        // An empty number, or a number longer than one character such as "10" or "A1", is never
        // treated as an appendix.
        return section.Number.Length == 1 && char.IsLetter(section.Number[0]);
    }

    private static void DefineStyles(Document document)
    {
        Style normal = document.Styles["Normal"];
        normal.Font.Name = FontName;
        normal.Font.Size = Unit.FromPoint(9.5);
        normal.ParagraphFormat.SpaceAfter = Unit.FromPoint(4);

        // These styles are referenced by name elsewhere: "Title", "Subtitle", "TableText", "Note".
        // Renaming one here breaks those lookups.
        Style title = document.Styles.AddStyle("Title", "Normal");
        title.Font.Size = Unit.FromPoint(18);
        title.Font.Bold = true;
        title.ParagraphFormat.SpaceAfter = Unit.FromPoint(2);

        Style subtitle = document.Styles.AddStyle("Subtitle", "Normal");
        subtitle.Font.Size = Unit.FromPoint(11);
        subtitle.ParagraphFormat.SpaceAfter = Unit.FromPoint(14);

        // Heading1 and Heading2 already exist in MigraDoc, so they are fetched and modified rather
        // than added.
        Style heading1 = document.Styles["Heading1"];
        heading1.Font.Name = FontName;
        heading1.Font.Size = Unit.FromPoint(13);
        heading1.Font.Bold = true;
        heading1.ParagraphFormat.SpaceBefore = Unit.FromPoint(14);
        heading1.ParagraphFormat.SpaceAfter = Unit.FromPoint(6);
        heading1.ParagraphFormat.KeepWithNext = true;

        Style heading2 = document.Styles["Heading2"];
        heading2.Font.Name = FontName;
        heading2.Font.Size = Unit.FromPoint(10);
        heading2.Font.Bold = true;
        heading2.ParagraphFormat.SpaceBefore = Unit.FromPoint(8);
        heading2.ParagraphFormat.SpaceAfter = Unit.FromPoint(3);
        heading2.ParagraphFormat.KeepWithNext = true;

        Style tableText = document.Styles.AddStyle("TableText", "Normal");
        tableText.Font.Size = Unit.FromPoint(7.5);
        tableText.ParagraphFormat.SpaceAfter = Unit.Zero;

        Style note = document.Styles.AddStyle("Note", "Normal");
        note.ParagraphFormat.LeftIndent = Unit.FromCentimeter(0.3);
        note.ParagraphFormat.Borders.Left.Width = Unit.FromPoint(2);
        note.ParagraphFormat.SpaceBefore = Unit.FromPoint(4);
        note.ParagraphFormat.SpaceAfter = Unit.FromPoint(8);

        document.Styles["Header"].Font.Size = Unit.FromPoint(8);
        document.Styles["Footer"].Font.Size = Unit.FromPoint(8);
    }

    // The running header and footer each get a right-aligned tab stop at the printable width, so
    // the work name and page numbers land on the section's right edge whether the section is
    // portrait (chapters, the title page) or landscape (an appendix).
    private static Section NewSection(Document document, ReportDocument reportDocument, bool landscape)
    {
        Section section = document.AddSection();
        // Page setup is cloned per section, so changing the orientation of one section leaves the
        // document default and the other sections unchanged.
        section.PageSetup = document.DefaultPageSetup.Clone();
        section.PageSetup.PageFormat = PageFormat.A4;
        // The page keeps A4's portrait width and height; the renderer turns a landscape page.
        section.PageSetup.PageWidth = Unit.FromCentimeter(A4ShortCm);
        section.PageSetup.PageHeight = Unit.FromCentimeter(A4LongCm);
        section.PageSetup.Orientation = landscape ? Orientation.Landscape : Orientation.Portrait;
        section.PageSetup.TopMargin = Unit.FromCentimeter(MarginCm);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(MarginCm);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(MarginCm);
        section.PageSetup.RightMargin = Unit.FromCentimeter(MarginCm);

        // The tab stop must match the section's own printable width, 17 cm in portrait or 25.7 cm
        // in landscape.
        Unit printableWidth = Unit.FromCentimeter(landscape ? LandscapeWidthCm : PortraitWidthCm);

        Paragraph header = section.Headers.Primary.AddParagraph();
        header.Format.TabStops.AddTabStop(printableWidth, TabAlignment.Right);
        header.AddText(reportDocument.Header.Title);
        header.AddTab();
        header.AddText(reportDocument.Header.WorkName);

        Paragraph footer = section.Footers.Primary.AddParagraph();
        footer.Format.TabStops.AddTabStop(printableWidth, TabAlignment.Right);
        footer.AddText(reportDocument.Footer.Text);
        footer.AddTab();
        footer.AddText("Page ");
        // The page fields are filled in at render time, so the count covers the whole document
        // across all sections.
        footer.AddPageField();
        footer.AddText(" of ");
        footer.AddNumPagesField();
        return section;
    }

    private static void AddBlock(Section section, ReportBlock block, double widthCm)
    {
        switch (block)
        {
            case ReportParagraph paragraph:
            {
                Paragraph migradoc = section.AddParagraph();
                foreach (ReportRun run in paragraph.Runs)
                    AddText(migradoc, run.Text, run.Bold, run.Italic);
                break;
            }
            case ReportNote note:
            {
                Paragraph migradoc = section.AddParagraph(string.Empty, "Note");
                // Any severity other than Warning or Error gets the steel-blue bar. Only
                // Error notes are also bold.
                migradoc.Format.Borders.Left.Color = note.Severity switch
                {
                    ReportNoteSeverity.Warning => Colors.DarkOrange,
                    ReportNoteSeverity.Error => Colors.DarkRed,
                    _ => Colors.SteelBlue,
                };
                AddText(migradoc, note.Text, bold: note.Severity == ReportNoteSeverity.Error);
                break;
            }
            case ReportTableBlock tableBlock:
                AddTable(section, tableBlock.Table, widthCm);
                break;
            case ReportReferences references:
                // A numbered list whose hanging indent puts the number in a fixed, aligned column
                // and wraps the entry below clear of it.
                for (int i = 0; i < references.Items.Count; i++)
                {
                    Paragraph migradoc = section.AddParagraph();
                    migradoc.Format.LeftIndent = Unit.FromCentimeter(0.8);
                    // The negative first-line indent equals the left indent, so the tab after
                    // "[n]" brings the entry text back to 0.8 cm.
                    migradoc.Format.FirstLineIndent = Unit.FromCentimeter(-0.8);
                    migradoc.AddText(
                        string.Create(CultureInfo.InvariantCulture, $"[{i + 1}]\t{references.Items[i]}"));
                }
                break;
            case ReportFigureSlot figure:
                // A figure slot with no image bytes, null or empty, renders nothing, not even its
                // caption.
                if (figure.Png is { Length: > 0 } pngBytes)
                {
                    // A figure scales to print width with the aspect ratio held, and carries its
                    // number-and-caption as an italic line beneath itself.
                    ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();
                    Image image = section.AddImage(ImageSource.FromBinary(figure.Key, () => pngBytes));
                    image.Width = Unit.FromCentimeter(widthCm);
                    image.LockAspectRatio = true;
                    section.AddParagraph(FigureCaption(figure)).Format.Font.Italic = true;
                }
                break;
        }
    }

    // A figure already knows its number and caption, so the rendering path never reconstructs
    // the number itself.
    internal static string FigureCaption(ReportFigureSlot figure)
    {
        // A figure number of zero or less prints the caption alone, without a "Figure n." prefix.
        return figure.Number > 0
            ? string.Create(CultureInfo.InvariantCulture, $"Figure {figure.Number}. {figure.Caption}")
            : figure.Caption;
    }

    // Unicode superscript digits and signs are written as their plain characters on a run with
    // the Superscript flag set; anything else is handed over verbatim.
    internal static void AddText(Paragraph paragraph, string text, bool bold = false, bool italic = false)
    {
        // Null or empty text adds no run at all.
        if (string.IsNullOrEmpty(text))
            return;

        int position = 0;
        while (position < text.Length)
        {
            bool superscript = SuperscriptChars.Contains(text[position], StringComparison.Ordinal);
            int end = position;
            // The inner scan extends the run while each character matches the first one's class,
            // so the text is cut into alternating plain and superscript stretches. For example,
            // "m²s⁻¹" gives "m", "²", "s", "⁻¹".
            while (end < text.Length && SuperscriptChars.Contains(text[end], StringComparison.Ordinal) == superscript)
                end++;

            string segment = text[position..end];
            if (superscript)
            {
                // Each superscript character maps to the plain character at the same index, so
                // SuperscriptChars and SuperscriptPlain must keep equal length and matching order.
                segment = string.Concat(
                    segment.Select(ch =>
                        SuperscriptPlain[SuperscriptChars.IndexOf(ch, StringComparison.Ordinal)]));
            }

            FormattedText run = paragraph.AddFormattedText(segment);
            if (bold)
                run.Bold = true;
            if (italic)
                run.Italic = true;
            if (superscript)
            {
                run.Superscript = true;
            }

            position = end;
        }
    }

    private static void AddTable(Section section, ReportTable table, double widthCm)
    {
        if (!string.IsNullOrWhiteSpace(table.Title))
            AddText(section.AddParagraph(string.Empty, "Heading2"), table.Title);

        // An empty table prints only its note, in italics, and adds no grid. A blank note prints
        // nothing.
        if (table.IsEmpty)
        {
            if (!string.IsNullOrWhiteSpace(table.Note))
            {
                Paragraph note = section.AddParagraph();
                AddText(note, table.Note);
                note.Format.Font.Italic = true;
            }

            return;
        }

        double[] weights = ColumnWeights(table);
        double total = weights.Sum();

        Table migradoc = section.AddTable();
        migradoc.Style = "TableText";
        migradoc.Borders.Width = Unit.FromPoint(0.4);
        migradoc.Borders.Color = Colors.Gray;
        migradoc.Rows.LeftIndent = Unit.Zero;

        for (int i = 0; i < table.Columns.Count; i++)
        {
            // Each column gets its weight's share of the printable width. For example, weights 10
            // and 30 on the 17 cm portrait width give 4.25 cm and 12.75 cm.
            migradoc.AddColumn(Unit.FromCentimeter(widthCm * weights[i] / total))
                .Format.Alignment = table.Columns[i].Kind == ReportColumnKind.Text
                    ? ParagraphAlignment.Left
                    : ParagraphAlignment.Right;
        }

        Row header = migradoc.AddRow();
        // The heading format repeats this row at the top of each page when the table breaks.
        header.HeadingFormat = true;
        header.Format.Font.Bold = true;
        header.Shading.Color = Colors.LightGray;
        for (int i = 0; i < table.Columns.Count; i++)
            AddText(header.Cells[i].AddParagraph(), table.Columns[i].HeaderWithUnit);

        foreach (IReadOnlyList<ReportCell> cells in table.Rows)
        {
            Row row = migradoc.AddRow();
            // Rows shorter than the column list leave their trailing cells empty. Extra cells
            // beyond the columns are dropped.
            for (int i = 0; i < table.Columns.Count && i < cells.Count; i++)
                AddText(row.Cells[i].AddParagraph(), cells[i].DisplayText);
        }

        // The empty paragraph adds spacing after the table, since tables themselves carry no
        // space-after.
        section.AddParagraph().Format.SpaceAfter = Unit.FromPoint(4);
    }

    // Estimates each column's share of the width from its content rather than by measuring glyphs:
    // only the first RowsSampledForWidth rows are looked at, each value contributes its own length,
    // and the result is clamped so a stray long value can neither starve nor swallow a column.
    internal static double[] ColumnWeights(ReportTable table)
    {
        double[] weights = new double[table.Columns.Count];
        for (int i = 0; i < weights.Length; i++)
        {
            int width = table.Columns[i].HeaderWithUnit.Length;
            // Only the first 200 rows are read, so a longer value further down does not widen its
            // column.
            foreach (IReadOnlyList<ReportCell> cells in table.Rows.Take(RowsSampledForWidth))
            {
                if (i < cells.Count)
                    width = Math.Max(width, cells[i].DisplayText?.Length ?? 0);
            }

            // A column's weight is its longest sampled text length clamped to 3..40. A header "Id"
            // (2) still gets 3, and a 120-character remark counts as 40.
            weights[i] = Math.Clamp(width, MinColumnWeight, MaxColumnWeight);
        }

        return weights;
    }
}
