using Brivirel.Business.DiffractogramProcessing;
using System.Text.Json.Serialization;

namespace Brivirel.Business.DiffractogramProcessing;

//Need this to support trimming
[JsonSourceGenerationOptions(WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractogramProcessingSettings))]
[JsonSerializable(typeof(DiffractogramProcessingResults))]
public partial class DiffractogramProcessingJsonContext : JsonSerializerContext
{
}
