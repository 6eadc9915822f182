namespace Pelrenia.Workspace {
  [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
  [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Pelrenia.Workspace.DeletedWorkInfo))]
  internal sealed partial class DeletedWorkJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
  {
  }
}
