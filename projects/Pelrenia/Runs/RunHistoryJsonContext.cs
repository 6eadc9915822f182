using System.Text.Json.Serialization;

namespace Pelrenia.Runs;

/// <summary>
/// The JSON of the run history: one camel-case line per record in runs.jsonl, and the head file.
/// Absent members are left out.
/// </summary>
[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(RunHistoryLine))]
[JsonSerializable(typeof(RunHistoryHead))]
internal sealed partial class RunHistoryJsonContext : JsonSerializerContext
{
}
