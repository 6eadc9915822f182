using System.Text.Json.Serialization;

namespace Brivirel.Models.Results
{
    [JsonSourceGenerationOptions(WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [JsonSerializable(typeof(ResultsChartWorkState))]
    public partial class ResultsChartJsonContext : JsonSerializerContext
    {
    }
}
