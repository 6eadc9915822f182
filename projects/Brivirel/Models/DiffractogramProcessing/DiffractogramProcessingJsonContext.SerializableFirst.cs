using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Models.DiffractogramProcessing;

[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
[JsonSerializable(typeof(SearchMatchChosenPhase))]
[JsonSourceGenerationOptions(WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext;
