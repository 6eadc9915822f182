namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.SwitchEngine;
using global::Pelrenia.Diffractometer;

/// <summary>Source-генератор сериализации настроек диффрактометра (AOT-friendly).</summary>
[JsonSerializable(typeof(DiffractometerOptionsState))]
[JsonSourceGenerationOptions(
	WriteIndented = true,
	UseStringEnumConverter = true,
	NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
	Converters = [ typeof(GoniometerModeNameConverter) ]
)]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext
{
}
