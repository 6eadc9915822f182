using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Crystallography;

//the context for JSON code generation
[JsonSerializable(typeof(CrystallographyState))]
[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext
{
}
