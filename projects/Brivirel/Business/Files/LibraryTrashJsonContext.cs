using System.Text.Json.Serialization;

namespace Brivirel.Business.Files;

/// <summary>Brivirel.Business.Files 전용 trash manifest JSON 컨텍스트.</summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(LibraryTrashManifest))]
internal sealed partial class LibraryTrashJsonContext : JsonSerializerContext { }
