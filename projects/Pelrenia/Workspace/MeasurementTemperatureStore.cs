using System.Text.Json;

namespace Pelrenia.Workspace;

/// <summary>
/// Reads and writes the work-folder record of the temperature each experimental measurement was
/// carried out at, held in <see cref="FileName"/>.
/// </summary>
/// <remarks>
/// <para>
/// One file for every experimental measurement of the work, keyed by the measurement (experimental)
/// label: the label is the one place an experimental states which epoch of the work it belongs to, so
/// beside a temperature column it is the one unambiguous way to say where the temperature was noted.
/// Seeds and reconstructions sidecar their temperature themselves and never appear here. Brivirel
/// writes this file, the agent pipeline reads it. The same split as the remote-connection record: the
/// data stays with the Work, the consumer stays Brivirel (ADR-PROC-2026-0034).
/// </para>
/// </remarks>
public sealed class MeasurementTemperatureStore(IPropertiesFile? file = null) : IMeasurementTemperatureStore
{
    /// <summary>The temperature map file name, next to the work properties.</summary>
    public const string FileName = "measurement-temperature.json";

    /// <summary>
    /// Without an injected file the store uses the real properties file.
    /// </summary>
    private readonly IPropertiesFile file = file ?? new PropertiesFile();

    /// <summary>The path the temperature map has in <paramref name="workFolder"/>.</summary>
    public static string PathOf(string workFolder) => Path.Combine(workFolder, FileName);

    /// <inheritdoc />
    public IReadOnlyDictionary<string, double> Read(string workFolder)
    {
        // A blank folder reads as an empty map instead of throwing, unlike Write which refuses it.
        if (string.IsNullOrWhiteSpace(workFolder))
            return new Dictionary<string, double>(StringComparer.Ordinal);

        string text = file.ReadText(PathOf(workFolder));
        // A missing or empty file is treated as no temperatures recorded.
        if (string.IsNullOrWhiteSpace(text))
            return new Dictionary<string, double>(StringComparer.Ordinal);

        try
        {
            MeasurementTemperatureFile? loaded = JsonSerializer.Deserialize(
                text, MeasurementTemperatureJsonContext.Default.MeasurementTemperatureFile);

            // Entries are re-filtered on read: a record hand-edited into an invalid value
            // is dropped rather than fed to the description as a temperature.
            Dictionary<string, double> plausible = new(StringComparer.Ordinal);
            // A file without an experimentals section deserialises to null and reads as empty.
            foreach ((string label, double kelvin) in loaded?.Experimentals ?? new Dictionary<string, double>())
            {
                // Only the physical rule applies here, so a value outside the plausible range but
                // above 0 K, such as 5000, is still kept.
                if (MeasurementTemperatureInput.IsValid(kelvin))
                    plausible[label] = kelvin;
            }

            return plausible;
        }
        catch (JsonException)
        {
            // Malformed JSON reads as an empty map; Write refuses to rewrite such a file, so the
            // unreadable entries stay on disk.
            return new Dictionary<string, double>(StringComparer.Ordinal);
        }
    }

    /// <inheritdoc />
    public void Write(string workFolder, string experimentalLabel, double? kelvin)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(workFolder);
        ArgumentNullException.ThrowIfNull(experimentalLabel);
        // Null is a request to remove the entry and skips validation; only a supplied value must
        // be finite and above 0 K.
        if (kelvin is { } temperature && !MeasurementTemperatureInput.IsValid(temperature))
        {
            throw new ArgumentOutOfRangeException(
                nameof(kelvin), temperature, "The measurement temperature must be a finite number above 0 K.");
        }

        // A malformed existing file is not overwritten: parsing it here lets the JsonException surface.
        string existing = file.ReadText(PathOf(workFolder));
        if (!string.IsNullOrWhiteSpace(existing))
            _ = JsonSerializer.Deserialize(existing, MeasurementTemperatureJsonContext.Default.MeasurementTemperatureFile);

        // Read is re-run so entries that fail validation disappear on the next write as well.
        Dictionary<string, double> map = new(Read(workFolder), StringComparer.Ordinal);
        if (kelvin is { } value)
            map[experimentalLabel] = value;
        else
            map.Remove(experimentalLabel);

        // Sorted on write so the file stays readable and diff-friendly.
        SortedDictionary<string, double> sorted = new(map, StringComparer.Ordinal);
        // The leading 1 is written as the file format version.
        MeasurementTemperatureFile document = new(
            1, sorted);

        string json = JsonSerializer.Serialize(
            document, MeasurementTemperatureJsonContext.Default.MeasurementTemperatureFile);

        // The whole file is rewritten on each call, so concurrent writers can overwrite each
        // other's labels.
        file.WriteText(PathOf(workFolder), json);
    }
}
