using System.Text.Json.Serialization;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    Converters = [typeof(GoniometerModeNameConverter)],
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(DiffractometerOptionsState))]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext;
