/*
 * Pairs a report's work name with its title as the header.
 */
namespace Pelrenia.Reporting;

public sealed record ReportHeader(string WorkName, string Title);
