using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Source-generated STJ context for <see cref="DiffractometerOptionsState"/>.
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(DiffractometerOptionsState))]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext;
