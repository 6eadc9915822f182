using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Source-generated serializer for <see cref="CrystallographyState"/>.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(CrystallographyState))]
internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext;
