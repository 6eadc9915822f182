using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Crystallography;

[JsonSerializable(typeof(CrystallographyState))]
[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext;
