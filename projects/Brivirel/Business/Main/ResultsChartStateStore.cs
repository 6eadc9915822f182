/*
 * Keeps one JSON list of chart entries per work folder and merges each saved entry into whatever
 * is already on disk. Load and Save both take one static lock, so within a process a Save's read,
 * merge and write is never interleaved with another Save or a Load. Write builds the new file
 * under a temporary name and moves it over the old one.
 */
using System;
using System.IO;
using System.Text.Json;
using Brivirel.Models.Results;

namespace Brivirel.Business.Main;

/// <summary>
/// Persists the results view's open charts per work in <c>{workFolder}/.results-charts/state.json</c>.
/// Each save rewrites only its own entry and leaves the other charts in the file untouched.
/// A missing or corrupt file reads as "no charts".
/// </summary>
public sealed class ResultsChartStateStore : IResultsChartStateStore
{
    private const string SubFolder = ".results-charts";
    private const string FileName = "state.json";
    /// <summary>
    /// Static, so every instance of the store shares this one lock, whatever the work folder.
    /// </summary>
    private static readonly object Gate = new();

    public ResultsChartWorkState Load(string workFolder)
    {
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            return new ResultsChartWorkState();
        }

        lock (Gate)
        {
            return Read(workFolder);
        }
    }

    public void Save(string workFolder, ResultsChartEntryState entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            return;
        }

        lock (Gate)
        {
            var state = Read(workFolder);
            // An entry is matched on both labels with ordinal string equality; a match is replaced
            // in place, so the chart keeps its position in the list.
            var index = state.Charts.FindIndex(c => c.PhaseLabel == entry.PhaseLabel && c.ChartLabel == entry.ChartLabel);
            if (index >= 0)
            {
                state.Charts[index] = entry;
            }
            else
            {
                state.Charts.Add(entry);
            }

            // Write swallows its errors, so a failed save gives the caller no signal.
            Write(workFolder, state);
        }
    }

    private static string FilePath(string workFolder)
        => Path.Combine(workFolder, SubFolder, FileName);

    private static ResultsChartWorkState Read(string workFolder)
    {
        try
        {
            var path = FilePath(workFolder);
            if (!File.Exists(path))
            {
                return new ResultsChartWorkState();
            }

            using var stream = File.OpenRead(path);
            var state = JsonSerializer.Deserialize(stream, ResultsChartJsonContext.Default.ResultsChartWorkState);
            if (state?.Charts is null)
            {
                return new ResultsChartWorkState();
            }

            // JSON such as [null] yields null elements; dropping them keeps the FindIndex lambda
            // in Save from dereferencing null.
            state.Charts.RemoveAll(c => c is null);
            return state;
        }
        catch
        {
            return new ResultsChartWorkState();   // corrupt or unreadable: treat as "no charts"
        }
    }

    private static void Write(string workFolder, ResultsChartWorkState state)
    {
        string? temp = null;
        try
        {
            var path = FilePath(workFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            // The random suffix keeps concurrent temp files from colliding.
            temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            using (var stream = File.Create(temp))
            {
                JsonSerializer.Serialize(stream, state, ResultsChartJsonContext.Default.ResultsChartWorkState);
            }

            File.Move(temp, path, overwrite: true);
            // Nulling temp tells the finally block that the move succeeded and there is nothing to
            // remove.
            temp = null;
        }
        catch
        {
            // best-effort persistence: a failed save is ignored
        }
        finally
        {
            // Reached only after a failed create, serialize or move; any delete error is ignored,
            // so cleanup cannot throw.
            if (temp is not null)
            {
                try { File.Delete(temp); } catch { }
            }
        }
    }
}
