#nullable disable

namespace Brivirel.ViewModels.Tools.DiffractionSimulator
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute( UseStringEnumConverter = true, WriteIndented = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorState))]
    internal sealed partial class DiffractionSimulatorStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
