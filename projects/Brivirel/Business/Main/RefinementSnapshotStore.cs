using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Brivirel.Models.Results;

namespace Brivirel.Business.Main;

/// <summary>
/// Persists refinement models as JSON files inside a work's own folder:
/// <c>{workFolder}/.refinement-models/{name}.json</c>. Each save writes one file through a temporary
/// file that is then moved into place, so a failed write never leaves a half-written model behind.
/// </summary>
public sealed class RefinementSnapshotStore : IRefinementSnapshotStore
{
    private const string SubFolder = ".refinement-models";

    public string? LastError { get; private set; }

    /// <summary>The refinement folder for a work; can be shown when there are no files yet.</summary>
    public string GetFolder(string workFolder)
        => string.IsNullOrWhiteSpace(workFolder) ? string.Empty : Path.Combine(workFolder, SubFolder);

    public RefinementModelSnapshot Save(string workFolder, RefinementModelSnapshot snapshot)
    {
        // A null snapshot throws here, while a blank work folder only sets LastError, so callers
        // must check both.
        ArgumentNullException.ThrowIfNull(snapshot);
        // Clear any stale path first so a failed write leaves the snapshot unsaved rather than
        // pointing at an old file.
        snapshot.FilePath = null;

        if (string.IsNullOrWhiteSpace(workFolder))
        {
            LastError = "There is no active work folder to save into.";
            return snapshot;   // FilePath stays null: saved only in memory
        }

        string? tempPath = null;
        try
        {
            var folder = GetFolder(workFolder);
            Directory.CreateDirectory(folder);

            var path = Path.Combine(folder, FileName(snapshot.Name));
            // A unique temp name per save means two saves of the same model never share a temp
            // file; the last move wins.
            tempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            using (var stream = File.Create(tempPath))
            {
                JsonSerializer.Serialize(stream, snapshot, RefinementModelJsonContext.Default.RefinementModelSnapshot);
            }
            // The move replaces any existing file in one step, so readers see either the old model
            // or the new one, never a partial file.
            File.Move(tempPath, path, overwrite: true);
            // Clearing the temp path tells the finally block the move succeeded and there is
            // nothing to delete.
            tempPath = null;
            snapshot.FilePath = path;
            LastError = null;
        }
        catch (Exception ex)
        {
            // Failures are reported through LastError rather than thrown; FilePath stays null so
            // the caller can tell the save failed.
            LastError = ex.Message;
        }
        finally
        {
            if (tempPath is not null)
            {
                // Cleanup of the leftover temp file is best effort; a failure here must not hide
                // the original error.
                try { File.Delete(tempPath); } catch { }
            }
        }

        return snapshot;
    }

    /// <summary>One work's refinement folder, newest first. Unreadable files are skipped.</summary>
    public IReadOnlyList<RefinementModelSnapshot> Load(string workFolder)
        => string.IsNullOrWhiteSpace(workFolder)
            ? Array.Empty<RefinementModelSnapshot>()
            : Sorted(ReadFolder(GetFolder(workFolder)));

    /// <summary>
    /// Every work's refinement folder under the works root, newest first. Unreadable files are skipped.
    /// </summary>
    public IReadOnlyList<RefinementModelSnapshot> LoadAllUnder(string worksRoot)
    {
        if (string.IsNullOrWhiteSpace(worksRoot))
        {
            return Array.Empty<RefinementModelSnapshot>();
        }

        var all = new List<RefinementModelSnapshot>();
        try
        {
            if (!Directory.Exists(worksRoot))
            {
                return Array.Empty<RefinementModelSnapshot>();
            }

            foreach (var workFolder in Directory.EnumerateDirectories(worksRoot))
            {
                // Every subfolder is treated as a work; those without a refinement folder add
                // nothing.
                all.AddRange(ReadFolder(Path.Combine(workFolder, SubFolder)));
            }

            // LastError is cleared only after the whole scan, but a per-file read error set inside
            // ReadFolder is overwritten here.
            LastError = null;
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
        }

        return Sorted(all);
    }

    public void Delete(string? filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            LastError = null;
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
        }
    }

    private List<RefinementModelSnapshot> ReadFolder(string? folder)
    {
        var list = new List<RefinementModelSnapshot>();
        try
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                return list;
            }

            foreach (var file in Directory.EnumerateFiles(folder, "*.json"))
            {
                try
                {
                    using var stream = File.OpenRead(file);
                    var snapshot = JsonSerializer.Deserialize(stream, RefinementModelJsonContext.Default.RefinementModelSnapshot);
                    if (snapshot is not null)
                    {
                        snapshot.FilePath = file;
                        list.Add(snapshot);
                    }
                }
                catch (Exception ex)
                {
                    // One bad file is skipped and named in LastError; the remaining files are
                    // still read.
                    LastError = Path.GetFileName(file) + ": " + ex.Message;
                }
            }
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
        }

        return list;
    }

    private static List<RefinementModelSnapshot> Sorted(List<RefinementModelSnapshot> snapshots)
    {
        // Comparing b to a sorts descending, so the newest SavedAtUtc comes first.
        snapshots.Sort(static (a, b) => b.SavedAtUtc.CompareTo(a.SavedAtUtc));
        return snapshots;
    }

    /// <summary>A filesystem-safe JSON name for a model's name.</summary>
    private static string FileName(string? name)
    {
        // Two models whose names differ only in invalid characters map to the same file, e.g.
        // "a/b" and "a:b" both become "a_b.json", and the later save replaces the earlier.
        var value = string.IsNullOrWhiteSpace(name) ? "model" : name.Trim();
        var chars = new char[value.Length];
        var invalid = Path.GetInvalidFileNameChars();
        for (var i = 0; i < value.Length; i++)
        {
            chars[i] = Array.IndexOf(invalid, value[i]) >= 0 ? '_' : value[i];
        }

        var safe = new string(chars);
        // A name made only of underscores, spaces or dots, such as "..", falls back to "model" so
        // it cannot form a relative path or an empty name.
        if (safe.Trim('_', ' ', '.').Length == 0)
        {
            safe = "model";
        }

        return safe + ".json";
    }
}
