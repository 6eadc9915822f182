/*
 * Builds a Word document from a ReportDocument in memory and copies the finished package to the
 * caller's stream. Render hands the package to a private Builder. Builder writes the styles, two
 * header/footer pairs and the metadata first, then the title, then each section's blocks, and ends
 * with the final section properties. The static helpers convert centimetres to twips, read a PNG's
 * pixel size from its header, and split text into superscript and normal pieces. Builder's header
 * and footer relationship IDs must be set before any section properties are created, because those
 * properties point to them.
 */
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Pelrenia.Reporting;
using D = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Brivirel.Business.Reporting;

public sealed class OpenXmlReportDocxRenderer : IReportDocxRenderer
{
    public void Render(ReportDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(output);
        // The package is built in a MemoryStream and copied only after the WordprocessingDocument
        // is disposed, because disposing is what writes the package out; the output stream
        // therefore never needs to be seekable.
        using var buffer = new MemoryStream();
        using (var word = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document))
            new Builder(word, document).Build();
        // Rewinds the buffer, since writing left it positioned at the end and CopyTo would
        // otherwise copy nothing.
        buffer.Position = 0;
        buffer.CopyTo(output);
    }

    private const string FontName = "Arial";
    /// <summary>
    /// 914400 EMU per inch divided by 2.54 gives 360000 EMU per centimetre, the DrawingML unit used
    /// for image extents.
    /// </summary>
    private const long EmuPerCm = 360_000L;
    private const string NormalStyle = "Normal";
    private const string TitleStyle = "Title";
    private const string SubtitleStyle = "Subtitle";
    internal const string Heading1Style = "Heading1";
    internal const string Heading2Style = "Heading2";
    internal const string Heading3Style = "Heading3";
    internal const string CaptionStyle = "Caption";
    internal const string NoteStyle = "Note";
    private const string TableTextStyle = "TableText";
    private const string HeaderStyle = "Header";
    private const string FooterStyle = "Footer";
    /// <summary>
    /// Maps one to one by position onto SuperscriptPlain, so both strings must keep the same length
    /// and order.
    /// </summary>
    private const string SuperscriptChars = "⁰¹²³⁴⁵⁶⁷⁸⁹⁺⁻";
    private const string SuperscriptPlain = "0123456789+-";

    /// <summary>
    /// Uses 1440 twips per inch and 2.54 cm per inch, rounding halves away from zero; for example
    /// 2.0 cm is 1133.86, which gives 1134, and 21.0 cm is 11905.51, which gives 11906.
    /// </summary>
    internal static int Twips(double cm)
    {
        return (int)Math.Round(cm * 1440.0 / 2.54, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Returns null unless the data is at least 24 bytes and starts with the 8-byte PNG signature;
    /// it then reads the big-endian width and height from bytes 16–23, where the IHDR chunk stores
    /// them.
    /// </summary>
    internal static (int Width, int Height)? PngSize(byte[] png)
    {
        ReadOnlySpan<byte> signature = [137, 80, 78, 71, 13, 10, 26, 10];
        if (png.Length < 24 || !png.AsSpan(0, 8).SequenceEqual(signature)) return null;
        var width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
        var height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
        // A value with the high bit set becomes negative after the shifts, so zero and oversized
        // dimensions both give null; for example, bytes 00 00 01 F4 give a width of 500.
        return width > 0 && height > 0 ? (width, height) : null;
    }

    /// <summary>
    /// Splits text into the longest runs that are all superscript glyphs or all other characters,
    /// and turns the glyphs into plain digits and signs; "10⁻³ kg" gives ("10", false), ("-3",
    /// true), (" kg", false). Null or empty text gives an empty list.
    /// </summary>
    internal static List<(string Text, bool Superscript)> Pieces(string text)
    {
        var result = new List<(string Text, bool Superscript)>();
        if (string.IsNullOrEmpty(text)) return result;
        for (var index = 0; index < text.Length;)
        {
            var superscript = SuperscriptChars.Contains(text[index], StringComparison.Ordinal);
            var end = index;
            // The character at index always matches its own class, so end moves forward at least
            // once and the outer loop always makes progress.
            while (end < text.Length && SuperscriptChars.Contains(text[end], StringComparison.Ordinal) == superscript)
                end++;
            var piece = text[index..end];
            if (superscript)
                piece = new string(piece.Select(ch => SuperscriptPlain[SuperscriptChars.IndexOf(ch, StringComparison.Ordinal)]).ToArray());
            result.Add((piece, superscript));
            index = end;
        }
        return result;
    }

    private sealed class Builder
    {
        /// <summary>
        /// Holds the package and the report being rendered; one Builder serves one Build call.
        /// </summary>
        private WordprocessingDocument document;
        private ReportDocument report;
        private readonly MainDocumentPart main;
        private readonly Body body;
        /// <summary>
        /// Counts the drawings added so far; AddFigure increments it before use, so drawing IDs
        /// start at 1 and are unique within the document.
        /// </summary>
        private uint drawingId;
        /// <summary>
        /// These IDs stay empty until Build fills them from AddHeaderFooter, and SectionProperties
        /// copies them into its header and footer references.
        /// </summary>
        private string portraitHeaderId;
        private string portraitFooterId;
        private string landscapeHeaderId;
        private string landscapeFooterId;

        public Builder(WordprocessingDocument doc, ReportDocument report)
        {
            this.document = doc;
            this.report = report;
            main = this.document.AddMainDocumentPart();
            body = new Body();
            portraitHeaderId = string.Empty;
            portraitFooterId = string.Empty;
            landscapeHeaderId = string.Empty;
            landscapeFooterId = string.Empty;
        }

        /// <summary>
        /// The order matters: the document and styles come first, the header/footer IDs must exist
        /// before any SectionProperties call, and Save comes last.
        /// </summary>
        public void Build()
        {
            main.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(body);
            AddStyles();
            (portraitHeaderId, portraitFooterId) = AddHeaderFooter(17.0);
            (landscapeHeaderId, landscapeFooterId) = AddHeaderFooter(25.7);
            AddMetadata();
            body.Append(StyledParagraph(TitleStyle, report.Header.Title, true));
            body.Append(StyledParagraph(SubtitleStyle, report.Header.WorkName));
            var landscape = false;
            foreach (var section in report.Sections)
            {
                if (section.Number.Length == 1 && char.IsLetter(section.Number[0]))
                {
                    // A section whose Number is a single letter first closes the content before it
                    // with a section break in that content's orientation. The first such section
                    // therefore ends the portrait part, and every section after it is landscape.
                    body.Append(new Paragraph(new ParagraphProperties(SectionProperties(landscape))));
                    landscape = true;
                }

                // Usable widths drive table and figure sizing. The header/footer widths above,
                // 17.0 and 25.7 cm, equal the page widths less the two 2 cm margins.
                var usableWidthCm = ReportPageLayout.UsableWidthCm(landscape);
                body.Append(StyledParagraph(Heading1Style, section.Heading, true));
                foreach (var block in section.Blocks) AddBlock(block, usableWidthCm);
            }
            // The body-level section properties describe the last section, so they carry the
            // orientation of the last section.
            body.Append(SectionProperties(landscape));
            main.Document.Save();
        }

        private void AddMetadata()
        {
            var metadata = report.Metadata;
            // With no metadata, neither the package properties nor the extended-properties part
            // are written.
            if (metadata is null) return;
            document.PackageProperties.Title = metadata.Title;
            if (!string.IsNullOrWhiteSpace(metadata.Author)) document.PackageProperties.Creator = metadata.Author;
            document.PackageProperties.Subject = metadata.Subject;
            // The package property stores the creation time as UTC.
            document.PackageProperties.Created = metadata.Created.UtcDateTime;
            var extended = document.AddExtendedFilePropertiesPart();
            extended.Properties = new Properties(new Application(metadata.Creator));
            extended.Properties.Save();
        }

        private SectionProperties SectionProperties(bool landscape)
        {
            // The sizes are A4 in twips, 11906 by 16838. Landscape swaps width and height and also
            // sets Orient, so Word treats the page as rotated.
            var portrait = Twips(21.0);
            var height = Twips(29.7);
            // Each margin is 1134 twips, and the header and footer sit half that distance, 567
            // twips, from the page edge.
            var marginTwips = Twips(2.0);
            var pageSize = new PageSize
            {
                Width = (uint)(landscape ? height : portrait),
                Height = (uint)(landscape ? portrait : height)
            };
            if (landscape) pageSize.Orient = PageOrientationValues.Landscape;
            return new SectionProperties(
                new HeaderReference { Type = HeaderFooterValues.Default, Id = landscape ? landscapeHeaderId : portraitHeaderId },
                new FooterReference { Type = HeaderFooterValues.Default, Id = landscape ? landscapeFooterId : portraitFooterId },
                pageSize,
                new PageMargin
                {
                    Top = marginTwips, Bottom = marginTwips,
                    Left = (uint)marginTwips, Right = (uint)marginTwips,
                    Header = (uint)(marginTwips / 2), Footer = (uint)(marginTwips / 2), Gutter = 0
                });
        }

        /// <summary>
        /// Builds one header and one footer whose right tab stop sits at widthCm in twips, which
        /// pushes the text after the tab to the right margin. It returns their relationship IDs for
        /// use by the section properties.
        /// </summary>
        private (string HeaderId, string FooterId) AddHeaderFooter(double widthCm)
        {
            var width = Twips(widthCm);
            var header = main.AddNewPart<HeaderPart>();
            header.Header = new DocumentFormat.OpenXml.Wordprocessing.Header(
                new Paragraph(
                    new ParagraphProperties(
                        new ParagraphStyleId { Val = HeaderStyle },
                        new Tabs(new TabStop { Val = TabStopValues.Right, Position = width })),
                    TextRun(report.Header.Title),
                    new Run(new TabChar()),
                    TextRun(report.Header.WorkName)));
            header.Header.Save();
            var footer = main.AddNewPart<FooterPart>();
            footer.Footer = new DocumentFormat.OpenXml.Wordprocessing.Footer(
                new Paragraph(
                    new ParagraphProperties(
                        new ParagraphStyleId { Val = FooterStyle },
                        new Tabs(new TabStop { Val = TabStopValues.Right, Position = width })),
                    TextRun(report.Footer.Text),
                    new Run(new TabChar()),
                    TextRun("Page "),
                    Field(" PAGE ", "1"),
                    TextRun(" of "),
                    Field(" NUMPAGES ", "1")));
            footer.Footer.Save();
            return (main.GetIdOfPart(header), main.GetIdOfPart(footer));
        }

        private void AddBlock(ReportBlock block, double widthCm)
        {
            switch (block)
            {
                case ReportParagraph paragraph:
                    // Subheading paragraphs use the Heading2 style; the others take the default
                    // Normal style.
                    var word = paragraph.Subheading
                        ? new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = Heading2Style }))
                        : new Paragraph();
                    foreach (var run in paragraph.Runs) word.Append(Runs(run.Text, run.Bold, run.Italic));
                    body.Append(word);
                    break;
                case ReportNote note:
                    // The severity picks the colour of the note's left border bar. Border size 16
                    // is in eighths of a point, so the bar is 2 pt wide with 6 pt of space before
                    // the text.
                    var color = note.Severity switch
                    {
                        ReportNoteSeverity.Warning => "FF8C00",
                        ReportNoteSeverity.Error => "8B0000",
                        _ => "4682B4"
                    };
                    var noteParagraph = new Paragraph(new ParagraphProperties(
                        new ParagraphStyleId { Val = NoteStyle },
                        new ParagraphBorders(new LeftBorder { Val = BorderValues.Single, Size = 16, Space = 6, Color = color })));
                    // Only Error notes are bold.
                    noteParagraph.Append(Runs(note.Text, note.Severity == ReportNoteSeverity.Error, false));
                    body.Append(noteParagraph);
                    break;
                case ReportTableBlock tableBlock:
                    AddTable(tableBlock.Table, widthCm);
                    break;
                case ReportReferences references:
                    for (var index = 0; index < references.Items.Count; index++)
                    {
                        // A 0.8 cm left indent with an equal hanging indent puts the "[n]" label
                        // and its tab in the hanging area, so wrapped lines of a reference line up
                        // under its text.
                        var paragraph = new Paragraph(new ParagraphProperties(new Indentation
                        {
                            Left = Twips(0.8).ToString(CultureInfo.InvariantCulture),
                            Hanging = Twips(0.8).ToString(CultureInfo.InvariantCulture)
                        }));
                        // Reference labels count from 1, so item 0 shows as "[1]".
                        paragraph.Append(TextRun(string.Create(CultureInfo.InvariantCulture, $"[{index + 1}]")), new Run(new TabChar()));
                        paragraph.Append(Runs(references.Items[index]));
                        body.Append(paragraph);
                    }
                    break;
                case ReportFigureSlot figure:
                    var png = figure.Png;
                    // A figure with missing or empty data, or data whose header PngSize can't
                    // read, is skipped without any output.
                    if (png is { Length: > 0 } && PngSize(png) is var size && size is not null)
                        AddFigure(figure, png, size.Value, widthCm);
                    break;
            }
        }

        private void AddFigure(ReportFigureSlot figure, byte[] png, (int Width, int Height) size, double widthCm)
        {
            var imagePart = main.AddImagePart(ImagePartType.Png);
            using (var stream = new MemoryStream(png))
                imagePart.FeedData(stream);
            var relationshipId = main.GetIdOfPart(imagePart);
            // The image always fills the usable width, and its height keeps the pixel aspect
            // ratio; with 17 cm and 800×600 pixels, that gives 6,120,000 by 4,590,000 EMU.
            var widthEmu = (long)Math.Round(widthCm * EmuPerCm);
            var heightEmu = (long)Math.Round(widthEmu * (double)size.Height / size.Width);
            var drawingId = ++this.drawingId;
            var name = $"Figure {drawingId.ToString(CultureInfo.InvariantCulture)}";
            var image = new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = widthEmu, Cy = heightEmu },
                    new DW.EffectExtent { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                    new DW.DocProperties { Id = drawingId, Name = name, Description = figure.Caption },
                    new DW.NonVisualGraphicFrameDrawingProperties(new D.GraphicFrameLocks { NoChangeAspect = true }),
                    new D.Graphic(
                        new D.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = 0, Name = name + ".png" },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new D.Blip { Embed = relationshipId },
                                    new D.Stretch(new D.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new D.Transform2D(new D.Offset { X = 0, Y = 0 }, new D.Extents { Cx = widthEmu, Cy = heightEmu }),
                                    new D.PresetGeometry(new D.AdjustValueList()) { Preset = D.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 });
            // KeepNext keeps the image paragraph on the same page as the caption that follows it.
            body.Append(new Paragraph(
                new ParagraphProperties(new KeepNext()),
                new Run(image)));
            var caption = new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = CaptionStyle }));
            // A figure numbered above zero gets a "Figure n. " label. The SEQ field's \r switch
            // resets the sequence to n, so updating fields in Word keeps the report's own
            // numbering, and n is also the cached text.
            if (figure.Number > 0)
            {
                var number = figure.Number.ToString(CultureInfo.InvariantCulture);
                caption.Append(
                    TextRun("Figure "),
                    Field($" SEQ Figure \\r {number} \\* ARABIC ", number),
                    TextRun(". "));
            }
            caption.Append(Runs(figure.Caption));
            body.Append(caption);
        }

        private void AddTable(ReportTable table, double widthCm)
        {
            // The title is kept with the next paragraph so it doesn't end a page apart from its
            // table.
            if (!string.IsNullOrWhiteSpace(table.Title)) body.Append(StyledParagraph(Heading3Style, table.Title, true));
            // An empty table produces only its title and, when present, its note in italics; no
            // table element is written.
            if (table.IsEmpty)
            {
                if (!string.IsNullOrWhiteSpace(table.Note))
                {
                    var placeholder = new Paragraph();
                    placeholder.Append(Runs(table.Note, false, true));
                    body.Append(placeholder);
                }
                return;
            }
            var weights = MigraDocReportRenderer.ColumnWeights(table);
            var sum = weights.Sum();
            var total = Twips(widthCm);
            // Each column gets its share of the full width in twips, in proportion to its weight;
            // the rounded widths can differ from the total by a few twips.
            int[] widths = [.. weights.Select(w => (int)Math.Round(total * w / sum))];
            var tableElement = new DocumentFormat.OpenXml.Wordprocessing.Table(
                new TableProperties(
                    new TableWidth { Width = total.ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa },
                    new TableBorders(
                        Gray(new TopBorder()), Gray(new LeftBorder()), Gray(new BottomBorder()), Gray(new RightBorder()),
                        Gray(new InsideHorizontalBorder()), Gray(new InsideVerticalBorder())),
                    new TableLayout { Type = TableLayoutValues.Fixed }));
            var grid = new TableGrid();
            foreach (var width in widths)
                grid.Append(new GridColumn { Width = width.ToString(CultureInfo.InvariantCulture) });
            tableElement.Append(grid);
            // TableHeader makes Word repeat this grey-shaded row at the top of each page the table
            // spans.
            var header = new TableRow(new TableRowProperties(new TableHeader()));
            for (var index = 0; index < table.Columns.Count; index++)
                header.Append(Cell(table.Columns[index].HeaderWithUnit, widths[index], table.Columns[index].Kind, true, "D3D3D3"));
            tableElement.Append(header);
            foreach (var row in table.Rows)
            {
                var line = new TableRow();
                for (var index = 0; index < table.Columns.Count; index++)
                    line.Append(Cell(index < row.Count ? row[index].DisplayText : string.Empty, widths[index], table.Columns[index].Kind));
                tableElement.Append(line);
            }
            body.Append(tableElement);
            // This spacing paragraph, with 80 twentieths of a point (4 pt) after it, separates the
            // table from the next block.
            body.Append(new Paragraph(new ParagraphProperties(new SpacingBetweenLines { After = "80" })));
        }

        /// <summary>
        /// Sets a single half-point border (size 4 eighths of a point) in grey, and returns the
        /// same object so it can be used inline in the constructor.
        /// </summary>
        private static T Gray<T>(T border) where T : BorderType
        {
            border.Val = BorderValues.Single;
            border.Size = 4;
            border.Color = "808080";
            return border;
        }

        /// <summary>
        /// Cell width is in twentieths of a point, matching the grid column. Shading is applied
        /// only when a fill colour is given, which happens for the header row.
        /// </summary>
        private static TableCell Cell(string text, int width, ReportColumnKind kind, bool bold = false, string? shading = null)
        {
            var properties = new TableCellProperties(new TableCellWidth { Width = width.ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa });
            if (shading is not null)
                properties.Append(new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = shading });
            var cell = new TableCell(properties);
            var paragraph = new Paragraph(new ParagraphProperties(
                new ParagraphStyleId { Val = TableTextStyle },
                new Justification { Val = kind == ReportColumnKind.Text ? JustificationValues.Left : JustificationValues.Right }));
            paragraph.Append(Runs(text, bold));
            cell.Append(paragraph);
            return cell;
        }

        private static Paragraph StyledParagraph(string style, string text, bool keepNext = false)
        {
            var properties = new ParagraphProperties(new ParagraphStyleId { Val = style });
            if (keepNext) properties.Append(new KeepNext());
            var paragraph = new Paragraph(properties);
            paragraph.Append(Runs(text));
            return paragraph;
        }

        /// <summary>
        /// Writes the text as one run without splitting out superscripts, unlike Runs. Preserve
        /// keeps leading and trailing spaces such as those in "Page " and " of ".
        /// </summary>
        private static Run TextRun(string text)
        {
            return new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
        }

        /// <summary>
        /// Yields lazily one run per piece that Pieces produces, so empty text gives no runs at
        /// all. Run properties are added only when the piece is bold, italic or superscript.
        /// </summary>
        private static IEnumerable<Run> Runs(string text, bool bold = false, bool italic = false)
        {
            foreach (var (piece, superscript) in Pieces(text))
            {
                var run = new Run();
                if (bold || italic || superscript)
                {
                    var properties = new RunProperties();
                    if (bold) properties.Append(new Bold());
                    if (italic) properties.Append(new Italic());
                    if (superscript) properties.Append(new VerticalTextAlignment { Val = VerticalPositionValues.Superscript });
                    run.Append(properties);
                }
                run.Append(new Text(piece) { Space = SpaceProcessingModeValues.Preserve });
                yield return run;
            }
        }

        /// <summary>
        /// Word shows the cached text until it recalculates the field from the instruction.
        /// </summary>
        private static SimpleField Field(string instruction, string cached)
        {
            return new SimpleField(new Run(new Text(cached)))
            {
                Instruction = instruction
            };
        }

        private void AddStyles()
        {
            var part = main.AddNewPart<StyleDefinitionsPart>();
            // The defaults set Arial at 19 half-points (9.5 pt), 80 twentieths (4 pt) of space
            // after each paragraph, and single line spacing: 240 with Auto.
            part.Styles = new DocumentFormat.OpenXml.Wordprocessing.Styles(
                new DocDefaults(
                    new RunPropertiesDefault(
                        new RunPropertiesBaseStyle(
                            new RunFonts { Ascii = FontName, HighAnsi = FontName, ComplexScript = FontName, EastAsia = FontName },
                            new FontSize { Val = "19" }, new FontSizeComplexScript { Val = "19" })),
                    new ParagraphPropertiesDefault(
                        new ParagraphPropertiesBaseStyle(
                            new SpacingBetweenLines { After = "80", Line = "240", LineRule = LineSpacingRuleValues.Auto }))),
                new Style(new StyleName { Val = NormalStyle }, new PrimaryStyle())
                { Type = StyleValues.Paragraph, StyleId = NormalStyle, Default = true },
                ParagraphStyle(TitleStyle, "Title", 0, 2, 18, true),
                ParagraphStyle(SubtitleStyle, "Subtitle", 0, 14, 11),
                ParagraphStyle(Heading1Style, "heading 1", 14, 6, 13, true, outline: 0),
                ParagraphStyle(Heading2Style, "heading 2", 8, 3, 10, true, outline: 1),
                ParagraphStyle(Heading3Style, "heading 3", 6, 2, 9.5, true, outline: 2),
                ParagraphStyle(CaptionStyle, "caption", 0, 8, 9, italic: true),
                ParagraphStyle(TableTextStyle, "Table Text", 0, 0, 7.5),
                ParagraphStyle(NoteStyle, NoteStyle, 4, 8, leftIndentCm: 0.3),
                ParagraphStyle(HeaderStyle, "header", 0, 0, 8),
                ParagraphStyle(FooterStyle, "footer", 0, 0, 8));
            part.Styles.Save();
        }

        /// <summary>
        /// The spacing values are in points and are stored as twentieths of a point; the size is
        /// stored as half-points, so 9.5 pt becomes 19 and 7.5 pt becomes 15.
        /// </summary>
        private static Style ParagraphStyle(
            string id, string name, double beforePt = 0, double afterPt = 4, double? sizePt = null,
            bool bold = false, bool italic = false, int? outline = null, double leftIndentCm = 0)
        {
            var paragraph = new StyleParagraphProperties();
            // Only styles given an outline level (the three headings here) are kept with the next
            // paragraph. The children are appended in the order the paragraph-properties schema
            // lists them.
            if (outline is not null) paragraph.Append(new KeepNext());
            paragraph.Append(new SpacingBetweenLines
            {
                Before = ((int)Math.Round(beforePt * 20)).ToString(CultureInfo.InvariantCulture),
                After = ((int)Math.Round(afterPt * 20)).ToString(CultureInfo.InvariantCulture)
            });
            if (leftIndentCm > 0)
                paragraph.Append(new Indentation { Left = Twips(leftIndentCm).ToString(CultureInfo.InvariantCulture) });
            // Outline level 0 marks a first-level heading, so Heading1 to Heading3 map to levels
            // 1–3 in Word's navigation.
            if (outline is not null) paragraph.Append(new OutlineLevel { Val = outline.Value });
            var run = new StyleRunProperties();
            if (bold) run.Append(new Bold());
            if (italic) run.Append(new Italic());
            if (sizePt is not null)
            {
                var half = ((int)Math.Round(sizePt.Value * 2)).ToString(CultureInfo.InvariantCulture);
                run.Append(new FontSize { Val = half });
                run.Append(new FontSizeComplexScript { Val = half });
            }
            // Each style is based on Normal and is followed by Normal. Note and Table Text are
            // flagged as custom styles, and the heading, Caption and Title styles are flagged as
            // primary.
            return new Style(
                new StyleName { Val = name },
                new BasedOn { Val = NormalStyle },
                new NextParagraphStyle { Val = NormalStyle },
                paragraph,
                run)
            {
                Type = StyleValues.Paragraph,
                StyleId = id,
                CustomStyle = name is NoteStyle or "Table Text",
                PrimaryStyle = outline is not null || id is CaptionStyle or TitleStyle
                    ? new PrimaryStyle() : null
            };
        }
    }
}
