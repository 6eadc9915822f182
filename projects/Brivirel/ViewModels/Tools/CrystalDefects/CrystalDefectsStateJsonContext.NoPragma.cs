using System.Text.Json.Serialization;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

[JsonSourceGenerationOptions(WriteIndented = true,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(CrystalDefectsState))]
internal sealed partial class CrystalDefectsStateJsonContext : JsonSerializerContext;
