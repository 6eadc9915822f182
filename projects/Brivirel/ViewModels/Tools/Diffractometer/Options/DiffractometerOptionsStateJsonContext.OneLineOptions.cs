namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

using global::Pelrenia.Diffractometer;
using System.Text.Json.Serialization;

[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(DiffractometerOptionsState))]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext
{
}
