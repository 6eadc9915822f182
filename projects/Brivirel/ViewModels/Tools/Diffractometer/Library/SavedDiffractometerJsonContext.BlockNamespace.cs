using System;
using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    [JsonSourceGenerationOptions(WriteIndented = true,
        UseStringEnumConverter = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = new Type[] { typeof(GoniometerModeNameConverter) })]
    [JsonSerializable(typeof(SavedDiffractometer))]
    internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext;
}
