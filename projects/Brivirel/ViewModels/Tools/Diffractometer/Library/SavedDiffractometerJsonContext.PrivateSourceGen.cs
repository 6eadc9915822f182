namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

using System.Text.Json.Serialization;

// Private source-gen context, compiled into the Brivirel.ViewModels.Tools assembly next to SampleOptions
// and SampleAttenuationKind.
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    Converters = new System.Type[] { typeof(Options.GoniometerModeNameConverter) },
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(SavedDiffractometer))]
internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext { }
