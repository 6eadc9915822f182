namespace Brivirel.Business.DiffractogramProcessing
{   [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = false, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Brivirel.Business.DiffractogramProcessing.DiffractogramProcessingSettings))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Brivirel.Business.DiffractogramProcessing.DiffractogramProcessingResults))]
    public partial class DiffractogramProcessingJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
