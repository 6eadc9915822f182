/*
 * Holds a report's title, author, subject, creation time and creator.
 */
namespace Pelrenia.Reporting;

public sealed record ReportMetadata(
    string Title, string Author, string Subject,
    DateTimeOffset Created, string Creator);
