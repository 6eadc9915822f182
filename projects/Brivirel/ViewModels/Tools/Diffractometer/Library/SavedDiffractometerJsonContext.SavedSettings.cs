using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// JSON serializer context for saved diffractometer settings.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(SavedDiffractometer))]
internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext
{
}
