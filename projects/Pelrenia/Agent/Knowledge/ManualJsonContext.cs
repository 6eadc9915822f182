using System.Text.Json.Serialization;

namespace Pelrenia.Agent.Knowledge
{
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(ManualFile))]
    internal sealed partial class ManualJsonContext : JsonSerializerContext
    {
    }
}
