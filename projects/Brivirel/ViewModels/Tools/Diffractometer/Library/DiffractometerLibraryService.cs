using System.Text.Json;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// Keeps each saved diffractometer as one JSON file in the library folder, named after its brand,
/// model and tag.
/// </summary>
public sealed class DiffractometerLibraryService : IDiffractometerLibraryService
{
    private const string Extension = ".json";

    public string Save(string library, SavedDiffractometer entry, string currentPath)
    {
        // Without a loaded file of this library to write over, Save makes a new entry.
        if (string.IsNullOrEmpty(currentPath) || !File.Exists(currentPath)
            || !string.Equals(Path.GetDirectoryName(Path.GetFullPath(currentPath)), Path.GetFullPath(library), StringComparison.OrdinalIgnoreCase))
            return SaveAs(library, entry);
        Write(currentPath, entry);
        return currentPath;
    }

    public string SaveAs(string library, SavedDiffractometer entry)
    {
        Directory.CreateDirectory(library);
        string path = FreePath(library, FileName(entry), null);
        Write(path, entry);
        return path;
    }

    public DiffractometerLibraryReadResult Read(string path)
    {
        try
        {
            SavedDiffractometer? entry = JsonSerializer.Deserialize(File.ReadAllText(path), SavedDiffractometerJsonContext.Default.SavedDiffractometer);
            return entry is null ? DiffractometerLibraryReadResult.Fail("empty file") : new DiffractometerLibraryReadResult(entry, null);
        }
        catch (JsonException exception)
        {
            return DiffractometerLibraryReadResult.Fail(DiffractometerLibraryReadResult.Describe(exception));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return DiffractometerLibraryReadResult.Fail(exception.Message);
        }
    }

    public IReadOnlyList<SavedDiffractometerListing> List(string library)
    {
        if (string.IsNullOrWhiteSpace(library) || !Directory.Exists(library))
            return Array.Empty<SavedDiffractometerListing>();
        return Directory.EnumerateFiles(library, "*" + Extension)
            .Order(StringComparer.OrdinalIgnoreCase)
            .Select(path =>
            {
                DiffractometerLibraryReadResult read = Read(path);
                return new SavedDiffractometerListing(path, read.Entry, read.Error);
            })
            .ToList();
    }

    public string Rename(string library, string path, string brand, string model, string tag)
    {
        SavedDiffractometer entry = ReadOrThrow(path) with
        {
            Brand = brand?.Trim() ?? string.Empty,
            Model = model?.Trim() ?? string.Empty,
            Tag = tag?.Trim() ?? string.Empty
        };
        string target = FreePath(library, FileName(entry), path);
        Write(target, entry);
        if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
            File.Delete(path);
        return target;
    }

    public void Delete(string path) => File.Delete(path);

    public string Import(string library, string sourceFile) => SaveAs(library, ReadOrThrow(sourceFile));

    public void Export(string path, string destination) => File.Copy(path, destination, overwrite: true);

    private SavedDiffractometer ReadOrThrow(string path)
    {
        DiffractometerLibraryReadResult read = Read(path);
        return read.Entry ?? throw new InvalidDataException($"\"{Path.GetFileName(path)}\" is not a saved diffractometer: {read.Error}.");
    }

    private static void Write(string path, SavedDiffractometer entry) =>
        File.WriteAllText(path, JsonSerializer.Serialize(entry, SavedDiffractometerJsonContext.Default.SavedDiffractometer));

    // "Brand Model - Tag" with the characters a file name may not hold replaced.
    private static string FileName(SavedDiffractometer entry)
    {
        string name = string.Join(' ', new[] { entry.Brand, entry.Model }.Where(part => part.Length > 0));
        if (entry.Tag.Length > 0)
            name += " - " + entry.Tag;
        char[] invalid = Path.GetInvalidFileNameChars();
        name = new string(name.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray()).Trim();
        return name.Length == 0 ? "Diffractometer" : name;
    }

    // The first of "name.json", "name (2).json", ... that no other file takes; the file being
    // renamed keeps its own name.
    private static string FreePath(string library, string name, string? own)
    {
        for (int counter = 1; ; counter++)
        {
            string path = Path.Combine(library, (counter == 1 ? name : $"{name} ({counter})") + Extension);
            if (!File.Exists(path) || (own is not null && string.Equals(Path.GetFullPath(path), Path.GetFullPath(own), StringComparison.OrdinalIgnoreCase)))
                return path;
        }
    }
}
