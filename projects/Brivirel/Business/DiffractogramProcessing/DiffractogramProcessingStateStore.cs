/*
 * Stores the diffractogram-processing settings and results for a work folder. Each public Load,
 * Save or Clear call goes through Read, Write or Delete with source-generated JSON metadata for
 * its type. Files sit at workFolder/.diffractogram-processing/settings.json and
 * workFolder/.diffractogram-processing/results.json. One static lock serializes every read, write
 * and delete, across all instances and all folders of this process. I/O and access errors are
 * swallowed: reads then return null and writes or deletes leave the disk unchanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

// Keeps the processing pane's settings and results as two small JSON files in a hidden subfolder
// of the work folder.
public sealed class DiffractogramProcessingStateStore : IDiffractogramProcessingStateStore
{
    private const string SubFolder = ".diffractogram-processing";
    private const string SettingsFile = "settings.json";
    private const string ResultsFile = "results.json";
    /// <summary>
    /// Gate is static, so two stores never touch the files at the same time within this process. It
    /// gives no protection against other processes.
    /// </summary>
    private static readonly object Gate = new();

    /// <summary>
    /// Returns null when nothing is stored, so callers must handle null and fall back to defaults.
    /// </summary>
    public DiffractogramProcessingSettings LoadSettings(string workFolder)
        => Read(workFolder, SettingsFile, DiffractogramProcessingJsonContext.Default.DiffractogramProcessingSettings);

    public DiffractogramProcessingResults LoadResults(string workFolder)
        => Read(workFolder, ResultsFile, DiffractogramProcessingJsonContext.Default.DiffractogramProcessingResults);

    public void SaveSettings(string workFolder, DiffractogramProcessingSettings settings)
        => Write(workFolder, SettingsFile, settings, DiffractogramProcessingJsonContext.Default.DiffractogramProcessingSettings);

    public void SaveResults(string workFolder, DiffractogramProcessingResults results)
        => Write(workFolder, ResultsFile, results, DiffractogramProcessingJsonContext.Default.DiffractogramProcessingResults);

    /// <summary>
    /// Deletes only the results file and leaves the subfolder and the settings in place. A file
    /// that is already missing is not an error.
    /// </summary>
    public void ClearResults(string workFolder) => Delete(workFolder, ResultsFile);

    public void ClearSettings(string workFolder) => Delete(workFolder, SettingsFile);

    private static string FilePath(string workFolder, string file) => Path.Combine(workFolder, SubFolder, file);

    // A blank folder, or a missing, unreadable or corrupt file, reads as "nothing stored".
    private static T Read<T>(string workFolder, string file, JsonTypeInfo<T> type) where T : class
    {
        if (string.IsNullOrWhiteSpace(workFolder))
            return null;
        lock (Gate)
        {
            try
            {
                string path = FilePath(workFolder, file);
                if (!File.Exists(path))
                    return null;
                using FileStream stream = File.OpenRead(path);
                // A file whose JSON is the literal null also reads as null.
                return JsonSerializer.Deserialize(stream, type);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                return null;
            }
        }
    }

    // The file is written to a temp file and moved over the old one, so a reader sees either the
    // old state or the new one; failures stay silent.
    private static void Write<T>(string workFolder, string file, T value, JsonTypeInfo<T> type)
    {
        // A null value throws even when the folder is blank, whereas a blank folder on its own
        // just returns without writing.
        ArgumentNullException.ThrowIfNull(value);
        if (string.IsNullOrWhiteSpace(workFolder))
            return;
        lock (Gate)
        {
            string path = FilePath(workFolder, file);
            // The GUID in "N" form makes every temp name unique. The temp file is placed beside
            // the target, so the move is a rename within one folder.
            string tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
            try
            {
                // Creates the subfolder on the first save. The call does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = File.Create(tempPath))
                    JsonSerializer.Serialize(stream, value, type);
                // The move replaces any existing file, so the path holds either the whole old JSON
                // or the whole new JSON, never a partial write.
                File.Move(tempPath, path, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Removes the temp file left by a failed save. When File.Create itself failed,
                // there is no file to delete.
                try { File.Delete(tempPath); } catch (IOException) { }
            }
        }
    }

    private static void Delete(string workFolder, string file)
    {
        if (string.IsNullOrWhiteSpace(workFolder))
            return;
        lock (Gate)
        {
            try
            {
                File.Delete(FilePath(workFolder, file));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
