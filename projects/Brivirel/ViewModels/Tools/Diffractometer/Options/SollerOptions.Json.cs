using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[JsonSerializable(typeof(SollerOptions))]
internal sealed partial class SollerOptionsJsonContext : JsonSerializerContext;
