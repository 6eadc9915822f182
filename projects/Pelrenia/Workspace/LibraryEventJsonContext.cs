using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Workspace;

[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(LibraryEvent))]
internal sealed partial class LibraryEventJsonContext : JsonSerializerContext
{
}
