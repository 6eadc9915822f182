/*
 * JSON form of a trashed entry's manifest. The attributes fix the lowercase-initial property
 * names, so renaming a C# property leaves the stored format unchanged. Kind, Title and Files are
 * optional parameters that default to null, and Kind is kept as plain text.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Brivirel.Business.Files;

public sealed record LibraryTrashManifest(
    [property: JsonPropertyName("schemaVersion")] int SchemaVersion,
    [property: JsonPropertyName("originalFolder")] string OriginalFolder,
    [property: JsonPropertyName("workCode")] string WorkCode,
    [property: JsonPropertyName("workTitle")] string WorkTitle,
    [property: JsonPropertyName("experimentCode")] string ExperimentCode,
    [property: JsonPropertyName("projectCode")] string ProjectCode,
    [property: JsonPropertyName("deletedAtUtc")] DateTime DeletedAtUtc,
    [property: JsonPropertyName("reason")] string Reason,
    [property: JsonPropertyName("kind")] string? Kind = null,
    [property: JsonPropertyName("title")] string? Title = null,
    [property: JsonPropertyName("files")] IReadOnlyList<string>? Files = null)
{
    /// <summary>
    /// Schema number that SchemaVersion carries for manifests in this layout.
    /// </summary>
    public const int CurrentSchema = 1;
}
