using System.Text.Json.Serialization;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Models.DiffractogramProcessing;

[JsonSourceGenerationOptions(WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
[JsonSerializable(typeof(SearchMatchChosenPhase))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext;
