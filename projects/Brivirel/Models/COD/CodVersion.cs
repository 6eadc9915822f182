using System.Text.Json.Serialization;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// Version record of a database release, with JSON names fixed by attribute.
    /// </summary>
    public class CodVersion
    {
        /// COD release string, e.g. "2026.07.23".
        [JsonPropertyName("version")]
        public string Version { get; set; } = string.Empty;

        [JsonPropertyName("entries")]
        public long Entries { get; set; }

        [JsonPropertyName("sizeBytes")]
        public long SizeBytes { get; set; }

        /// "monthly" or "daily", present on dated releases.
        [JsonPropertyName("updateKind")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? UpdateKind { get; set; }

        /// For daily releases: the last daily merge folded into this backup.
        [JsonPropertyName("lastCorrectionVersion")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? LastCorrectionVersion { get; set; }

        /// Annotations carried along as provenance.
        [JsonPropertyName("notes")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Notes { get; set; }
    }
}
