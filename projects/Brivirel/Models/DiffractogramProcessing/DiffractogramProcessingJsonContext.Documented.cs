using System.Text.Json.Serialization;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>
/// Source-generated JSON context for Brivirel.Models.DiffractogramProcessing.
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
[JsonSerializable(typeof(SearchMatchChosenPhase))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext
{
}
