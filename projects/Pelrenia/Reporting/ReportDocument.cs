/*
 * Groups a report's header, footer, sections and metadata into one record.
 */
namespace Pelrenia.Reporting;

public sealed record ReportDocument(
    ReportHeader Header, ReportFooter Footer,
    IReadOnlyList<ReportSection> Sections, ReportMetadata Metadata);
