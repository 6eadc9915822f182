using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[JsonSourceGenerationOptions(WriteIndented = true,
	UseStringEnumConverter = true,
	NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
	Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(DiffractometerOptionsState))]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext;
