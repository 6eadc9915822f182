using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Analysis;

/// <summary>
/// AOT-safe source-generated <see cref="JsonSerializerContext"/> for the declared-phases
/// catalog.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(DeclaredPhasesFile))]
internal sealed partial class DeclaredPhasesJsonContext : JsonSerializerContext;
