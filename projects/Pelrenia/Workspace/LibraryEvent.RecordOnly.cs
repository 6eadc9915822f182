/*
 * Holds one library event as an immutable record: version, timestamp, kind, and optional source,
 * path, run, line-range and detail values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Workspace;

/// <summary>
/// Positional record, so equality compares all twelve values; null members are omitted when written
/// by LibraryEventJsonContext.
/// </summary>
public sealed record LibraryEvent(
    int V,
    DateTime Utc,
    string Kind,
    string? Source,
    string? Session,
    string? Code,
    string? ReadablePath,
    string? Path,
    string? FromPath,
    string? RunId,
    LibraryLineRange? Lines,
    string? Detail);
