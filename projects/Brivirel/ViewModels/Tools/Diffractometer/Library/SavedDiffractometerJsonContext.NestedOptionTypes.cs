using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;
/// <summary>

/// Source generated JSON serializer context for <see cref="SavedDiffractometer"/> and all its nested option types.

/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(SavedDiffractometer))]
internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext;
