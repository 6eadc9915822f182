using Pelrenia.Diffractometer;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[JsonSerializable(typeof(DiffractometerOptionsState))]
[JsonSourceGenerationOptions(
   WriteIndented = true,
   UseStringEnumConverter = true,
   NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
   Converters = [typeof(GoniometerModeNameConverter)])]
internal sealed partial class DiffractometerOptionsStateJsonContext : JsonSerializerContext;
