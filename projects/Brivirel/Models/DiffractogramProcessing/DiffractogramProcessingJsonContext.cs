using System.Text.Json.Serialization;

namespace Brivirel.Models.DiffractogramProcessing;

[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
[JsonSerializable(typeof(SearchMatchChosenPhase))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext;
