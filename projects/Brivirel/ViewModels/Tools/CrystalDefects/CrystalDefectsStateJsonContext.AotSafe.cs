using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// AOT-safe JSON context for the Crystal defects tool state.
/// </summary>
[JsonSourceGenerationOptions(
	WriteIndented = true,
	UseStringEnumConverter = true,
	DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(CrystalDefectsState))]
internal sealed partial class CrystalDefectsStateJsonContext : JsonSerializerContext
{
}
