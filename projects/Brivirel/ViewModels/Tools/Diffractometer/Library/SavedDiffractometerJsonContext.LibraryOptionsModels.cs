using Brivirel.ViewModels.Tools.Diffractometer.Options;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// Source-generated JSON serializer context for the diffractometer library
/// (<see cref="SavedDiffractometer"/>) and its nested options models. The context writes
/// indented JSON, stores enums as strings and allows named floating-point literals.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(SavedDiffractometer))]
internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext;
