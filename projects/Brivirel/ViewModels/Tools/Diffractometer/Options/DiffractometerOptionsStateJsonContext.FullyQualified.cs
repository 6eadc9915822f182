#pragma warning disable SYSLIB1036
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[System.Text.Json.Serialization.JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[System.Text.Json.Serialization.JsonSerializable(typeof(DiffractometerOptionsState))]
internal sealed partial class DiffractometerOptionsStateJsonContext : System.Text.Json.Serialization.JsonSerializerContext
{
}
