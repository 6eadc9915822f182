using Brivirel.ViewModels.Tools.Diffractometer.Options;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    /// <summary>
    /// JSON serialization context for saved diffractometer files (AoT-friendly).
    /// </summary>
    [JsonSourceGenerationOptions(
        WriteIndented = true,
        UseStringEnumConverter = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = new[] { typeof(GoniometerModeNameConverter) })]
    [JsonSerializable(typeof(SavedDiffractometer))]
    internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext
    {
    }
}
