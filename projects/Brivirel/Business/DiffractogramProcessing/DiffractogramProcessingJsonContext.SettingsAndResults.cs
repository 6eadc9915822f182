using System.Text.Json.Serialization;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Source-generated JSON context for the DiffractogramProcessing settings and results,
/// for trimming/AOT safe serialization.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext
{
}
