using System.Collections.Immutable;
using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

[JsonSourceGenerationOptions(
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(SchematicOptions))]
[JsonSerializable(typeof(FrontMapQuantity))]
[JsonSerializable(typeof(SchematicLayout))]
internal sealed partial class SchematicOptionsJsonContext : JsonSerializerContext;
