using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// Source-generated <see cref="System.Text.Json"/> serialization support for a
/// <see cref="SavedDiffractometer"/>.
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    Converters = [typeof(GoniometerModeNameConverter)])]
[JsonSerializable(typeof(SavedDiffractometer))]
internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext
{
}
