using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Brivirel.Models.Crystals;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options
{
    [JsonSourceGenerationOptions(
        WriteIndented = true,
        UseStringEnumConverter = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = [typeof(GoniometerModeNameConverter)])
    ]
    [JsonSerializable(typeof(DiffractometerOptionsState))]
    internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext
    {
    }
}
