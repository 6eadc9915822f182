using System.Text.Json.Serialization;

namespace Brivirel.Models.COD
{
    [System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = true, PropertyNameCaseInsensitive = true)]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Brivirel.Models.COD.CodVersion))]
    public partial class CodVersionJsonContext : System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
