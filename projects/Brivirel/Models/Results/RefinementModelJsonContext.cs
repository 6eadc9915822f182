    using Pelrenia.Results;
    using System.Text.Json.Serialization;

    namespace Brivirel.Models.Results
    {
        [JsonSerializable(typeof(RefinementModelSnapshot))]
        [JsonSourceGenerationOptions(WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
        public partial class RefinementModelJsonContext : JsonSerializerContext { }
    }
