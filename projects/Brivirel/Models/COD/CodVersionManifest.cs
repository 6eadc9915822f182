/*
 * Parses, serializes, compares and stamps COD version manifests through the source-generated JSON
 * context, which reads property names case-insensitively and writes indented output. Stamp builds
 * the next manifest from the current one, and IsSamePublication lets callers detect an unchanged
 * manifest.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Brivirel.Models.COD;

namespace Brivirel.Models.COD;

public static class CodVersionManifest
{
    public const string CorrectionKind = "correction";
    public const string IncrementalKind = "incremental";

    public static CodVersion? TryParse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var version = JsonSerializer.Deserialize(json, CodVersionJsonContext.Default.CodVersion);
            // A manifest whose Version is missing or blank is rejected like malformed JSON, so a
            // non-null result always has a version.
            return version is not null && !string.IsNullOrWhiteSpace(version.Version) ? version : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string Serialize(CodVersion version)
        => JsonSerializer.Serialize(version, CodVersionJsonContext.Default.CodVersion);

    public static bool IsCorrection(CodVersion version)
        => string.Equals(version.UpdateKind, CorrectionKind, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Any UpdateKind other than "correction" (ignoring case), including null, counts as
    /// incremental here, and null optional strings equal empty ones.
    /// </summary>
    public static bool IsSamePublication(CodVersion a, CodVersion b)
        => a.Version == b.Version
        && a.Entries == b.Entries
        && a.SizeBytes == b.SizeBytes
        && NormalizedKind(a) == NormalizedKind(b)
        && (a.LastCorrectionVersion ?? string.Empty) == (b.LastCorrectionVersion ?? string.Empty)
        && (a.Notes ?? string.Empty) == (b.Notes ?? string.Empty);

    public static CodVersion Stamp(CodVersion current, string updateKind, string? notes, CodVersion? previous)
    {
        // For example, a correction of version 7 records 7 as LastCorrectionVersion, while an
        // incremental update copies the previous manifest's value, or null without one.
        var isCorrection = string.Equals(updateKind, CorrectionKind, StringComparison.OrdinalIgnoreCase);
        return new CodVersion
        {
            Version = current.Version,
            Entries = current.Entries,
            SizeBytes = current.SizeBytes,
            UpdateKind = isCorrection ? CorrectionKind : IncrementalKind,
            LastCorrectionVersion = isCorrection ? current.Version : previous?.LastCorrectionVersion,
            Notes = notes ?? (isCorrection ? current.Notes : null),
        };
    }

    private static string NormalizedKind(CodVersion v) => IsCorrection(v) ? CorrectionKind : IncrementalKind;
}
