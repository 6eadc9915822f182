using Brivirel.Models.Results;
using System.Text.Json;

namespace Brivirel.Business.Main;

// Reads and writes the small JSON state file, kept inside a program's work folder, that remembers
// the per-phase structure appearance choices of the results screen.
public sealed class StructureAppearanceStore : IStructureAppearanceStore
{
    // Hidden subfolder inside the work folder that holds the state file.
    private const string SubFolder = ".results-structure";
    private const string FileName = "appearance.json";
    private static readonly object Gate = new();

    public StructureAppearanceEntry Load(string workFolder, string phaseLabel)
    {
        // A blank folder or null label reads as "no saved entry".
        if (string.IsNullOrWhiteSpace(workFolder) || phaseLabel == null)
            return null;
        // Gate is static, so all instances serialise their read-modify-write of the file.
        lock (Gate)
            return Read(workFolder).Phases.Find(p => p.PhaseLabel == phaseLabel);
    }

    public void Save(string workFolder, StructureAppearanceEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry, nameof(entry));
        if (string.IsNullOrWhiteSpace(workFolder))
            return;
        lock (Gate)
        {
            var state = Read(workFolder);
            // Phase labels act as keys: an existing entry is replaced, otherwise appended.
            int i = state.Phases.FindIndex(p => p.PhaseLabel == entry.PhaseLabel);
            if (i >= 0) state.Phases[i] = entry;
            else state.Phases.Add(entry);
            Write(workFolder, state);
        }
    }

    // work folder + "\" + subfolder + "\" + file
    private static string FilePath(string workFolder)
        => Path.Combine(workFolder, SubFolder, FileName);

    // Reading is forgiving: a missing, unreadable, or corrupt state file is simply "no overrides",
    // and any element the deserializer left null in a list is dropped.
    private static StructureAppearanceWorkState Read(string workFolder)
    {
        try
        {
            var path = FilePath(workFolder);
            if (!File.Exists(path))
                return new StructureAppearanceWorkState();
            using var stream = File.OpenRead(path);
            var state = JsonSerializer.Deserialize(stream, StructureAppearanceJsonContext.Default.StructureAppearanceWorkState);
            if (state?.Phases == null)
                return new StructureAppearanceWorkState();
            state.Phases.RemoveAll(p => p == null);
            foreach (var phase in state.Phases)
                phase.Rules?.RemoveAll(r => r == null);
            return state;
        }
        catch
        {
            return new StructureAppearanceWorkState();
        }
    }

    // Saving is best-effort: failures stay silent. The state is written to a temp file first and
    // then moved over the real one, so a reader sees either the old file or the new one.
    private static void Write(string workFolder, StructureAppearanceWorkState state)
    {
        string tempPath = null;
        try
        {
            var path = FilePath(workFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A unique temp name keeps concurrent writers from sharing a temp file.
            tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
            using (var stream = File.Create(tempPath))
                JsonSerializer.Serialize(stream, state, StructureAppearanceJsonContext.Default.StructureAppearanceWorkState);
            File.Move(tempPath, path, overwrite: true);
            tempPath = null;   // the temp file was moved; nothing left to clean up
        }
        catch
        {
        }
        finally
        {
            if (tempPath != null)
            {
                try { File.Delete(tempPath); } catch { }
            }
        }
    }
}
