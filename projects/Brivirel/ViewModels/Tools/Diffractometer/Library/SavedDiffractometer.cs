using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// One saved diffractometer model: the option tree, plus the labels the selector shows next to it.
/// </summary>
public sealed record SavedDiffractometer
{
    /// <summary>The schema this build writes.</summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>The file format version.</summary>
    public int SchemaVersion { get; init; } = CurrentSchemaVersion;

    /// <summary>The manufacturer — optional.</summary>
    public string Brand { get; init; } = string.Empty;

    /// <summary>The configuration — optional.</summary>
    public string Model { get; init; } = string.Empty;

    /// <summary>An optional note.</summary>
    public string Tag { get; init; } = string.Empty;

    /// <summary>The options that define the model.</summary>
    public DiffractometerOptionsState Options { get; init; } = new();

    /// <summary>
    /// Wraps a state for saving: trims the labels, and resets the goniometer's 2θ and the schematic
    /// options to their defaults.
    /// </summary>
    public static SavedDiffractometer Of(string brand, string model, string tag, DiffractometerOptionsState options)
    {
        // Labels may be null and become empty strings, but a missing option tree is rejected.
        ArgumentNullException.ThrowIfNull(options);
        // The `with` copies keep the caller's state untouched; only TwoThetaDeg and Schematic are
        // replaced, so the goniometer's other settings are saved as given.
        return new SavedDiffractometer
        {
            Brand = brand?.Trim() ?? string.Empty,
            Model = model?.Trim() ?? string.Empty,
            Tag = tag?.Trim() ?? string.Empty,
            Options = options with
            {
                Goniometer = options.Goniometer with { TwoThetaDeg = new GoniometerOptions().TwoThetaDeg },
                Schematic = new SchematicOptions()
            }
        };
    }
}

/// <summary>
/// One entry in the list of saved models: the file path (null for a factory preset), its parsed
/// content, or the reason it could not be read.
/// </summary>
public sealed record SavedDiffractometerListing(
    string? Path,
    SavedDiffractometer? Entry,
    string? Error)
{
    /// <summary>A factory preset — not backed by a file.</summary>
    public bool IsFactory => Path is null;

    /// <summary>False when the file exists but didn't parse; <see cref="Error"/> says why.</summary>
    public bool IsReadable => Entry is not null;

    /// <summary>What the selector shows: "Brand Model - Tag", or the bare file name for an unreadable file.</summary>
    public string Label
    {
        get
        {
            SavedDiffractometer? entry = Entry;
            if (entry is null)
            {
                // Only file entries can lack a parsed entry, so Path is set here; the result is
                // e.g. "x.json (unreadable)".
                return System.IO.Path.GetFileName(Path) + " (unreadable)";
            }
            // Empty labels are dropped so a missing brand or model leaves no stray space; with
            // neither, the name starts empty.
            string name = string.Join(' ', new[] { entry.Brand, entry.Model }.Where(part => part.Length > 0));
            if (entry.Tag.Length > 0)
            {
                name += " - " + entry.Tag;
            }
            // A factory preset with no brand, model or tag yields just " (factory preset)" with a
            // leading space, since name is empty here.
            return IsFactory ? name + " (factory preset)" : name;
        }
    }
}
