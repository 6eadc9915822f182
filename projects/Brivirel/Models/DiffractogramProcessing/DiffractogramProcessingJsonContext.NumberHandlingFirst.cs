using System.Text.Json.Serialization;

namespace Brivirel.Models.DiffractogramProcessing;

[JsonSourceGenerationOptions(
    WriteIndented = false,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
[JsonSerializable(typeof(SearchMatchChosenPhase))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext
{
}
