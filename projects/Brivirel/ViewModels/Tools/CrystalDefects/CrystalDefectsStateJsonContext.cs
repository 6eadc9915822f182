#pragma warning disable CA1416
using System.Text.Json;
using System.Text.Json.Serialization;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

[JsonSourceGenerationOptions(WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true)]
[JsonSerializable(typeof(CrystalDefectsState))]
internal sealed partial class CrystalDefectsStateJsonContext : JsonSerializerContext;
#pragma warning restore CA1416
