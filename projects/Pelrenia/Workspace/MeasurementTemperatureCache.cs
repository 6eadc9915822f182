using System.Text.Json;
using System.Text.Json.Serialization;


namespace Pelrenia.Workspace;


/// <summary>The durable experimental-temperature index.</summary>
/// <param name="SchemaVersion">The measurement temperature map schema version.</param>
/// <param name="Experimentals">Fetched experimental temperatures by experimental code.</param>
public sealed record MeasurementTemperatureFile(int SchemaVersion,
    IReadOnlyDictionary<string, double> Experimentals)
{
    /// <summary>
    /// This is the schema version written with new files. A file with a different SchemaVersion
    /// should be treated as another format.
    /// </summary>
    public const int CurrentSchema = 1;
}


/// <summary>The source-generated JSON context for the measurement temperature file.</summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(MeasurementTemperatureFile))]
internal sealed partial class MeasurementTemperatureJsonContext : JsonSerializerContext;
