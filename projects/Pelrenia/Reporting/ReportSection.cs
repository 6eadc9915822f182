namespace Pelrenia.Reporting;

/// <summary>
/// One numbered part of a report, holding its block-level content in document order.
/// </summary>
/// <param name="Number">Section number; an uppercase letter for an appendix.</param>
/// <param name="Title">Section heading text.</param>
/// <param name="Blocks">Block-level content in document order.</param>
public sealed record ReportSection(
    string Number,
    string Title,
    IReadOnlyList<ReportBlock> Blocks)
{
  /// <summary>Heading text, in the lettered appendix form when the number is a single letter.</summary>
  public string Heading => Number.Length == 1 && char.IsLetter(Number[0])
      ? $"Appendix {Number} {Title}"
      : $"{Number} {Title}";
}

/// <summary>A block-level element of a report section.</summary>
public abstract record ReportBlock;

/// <summary>A run of text inside a <see cref="ReportParagraph"/>.</summary>
/// <param name="Text">The run text.</param>
/// <param name="Bold">Render in bold.</param>
/// <param name="Italic">Render in italics.</param>
public sealed record ReportRun(string Text, bool Bold = false, bool Italic = false);

/// <summary>A body paragraph or lead-in, optionally carrying mixed inline runs.</summary>
/// <param name="Runs">Inline text runs in order.</param>
public sealed record ReportParagraph(IReadOnlyList<ReportRun> Runs) : ReportBlock
{
  /// <summary>Convenience constructor for a paragraph of plain text.</summary>
  /// <param name="text">The paragraph text.</param>
  public ReportParagraph(string text)
      : this([new ReportRun(text)]) { }

  /// <summary>The concatenated run text.</summary>
  public string Text => string.Concat(Runs.Select(r => r.Text));

  /// <summary>Whether the paragraph is a presentational lead-in rather than body text.</summary>
  public bool Subheading { get; init; }
}

/// <summary>An embedded table block.</summary>
/// <param name="Table">The table to embed.</param>
public sealed record ReportTableBlock(ReportTable Table) : ReportBlock;

/// <summary>A labelled advisory note the reader must act on.</summary>
/// <param name="Severity">Note severity.</param>
/// <param name="Text">Note text.</param>
public sealed record ReportNote(ReportNoteSeverity Severity, string Text) : ReportBlock;

/// <summary>
/// A numbered figure, drawn from supplied PNG bytes or from a structured chart.
/// </summary>
/// <param name="Key">Figure key.</param>
/// <param name="Caption">Figure caption.</param>
/// <param name="Png">Decoded PNG bytes when supplied.</param>
/// <param name="Number">Running figure number assigned at composition.</param>
/// <param name="Chart">The structured chart to render when no PNG is attached.</param>
public sealed record ReportFigureSlot(
    string Key,
    string Caption,
    byte[]? Png = null,
    int Number = 0,
    ReportChart? Chart = null) : ReportBlock;

/// <summary>A list of reference lines.</summary>
/// <param name="Items">Pre-rendered reference lines.</param>
public sealed record ReportReferences(IReadOnlyList<string> Items) : ReportBlock;

/// <summary>
/// One table column with an optional unit.
/// </summary>
/// <param name="Header">Column name.</param>
/// <param name="Unit">Unit of the column values; empty when none applies.</param>
/// <param name="Kind">Column kind.</param>
public sealed record ReportColumn(string Header, string Unit, ReportColumnKind Kind)
{
  /// <summary>
  /// Header for display, appending the unit when one applies.
  /// </summary>
  public string HeaderWithUnit => string.IsNullOrEmpty(Unit) ? Header : Header + " / " + Unit;
}
