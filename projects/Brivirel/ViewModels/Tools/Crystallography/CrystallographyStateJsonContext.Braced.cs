using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Crystallography;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(CrystallographyState))]
internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext
{ }
