/*
 * Keeps one work directory's list of declared phases as JSON in a .pelrenia-agent subfolder,
 * serialized through a JSON serializer context. Read treats an absent, unreadable or malformed
 * file as no phases. Upsert reads through the throwing path, so the same faults make it fail
 * instead of replacing the file with only the new batch. It then rewrites the whole file through
 * Write.
 */
using System.Text.Json;

namespace Pelrenia.Analysis;

public class DeclaredPhaseFileStore : IDeclaredPhaseStore
{
    public const string FileName = "declared-phases.json";

    public const int CurrentSchemaVersion = 1;

    public static string PathFor(string work) => Path.Combine(work, ".pelrenia-agent", FileName);

    public IReadOnlyList<DeclaredPhase> Read(string work)
    {
        try
        {
            return ReadOrThrow(work);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return Array.Empty<DeclaredPhase>();
        }
    }

    private static IReadOnlyList<DeclaredPhase> ReadOrThrow(string work)
    {
        string path = PathFor(work);
        if (!File.Exists(path))
        {
            return Array.Empty<DeclaredPhase>();
        }

        DeclaredPhasesFile? file = JsonSerializer.Deserialize(
            File.ReadAllText(path), DeclaredPhasesJsonContext.Default.DeclaredPhasesFile);
        return file?.Phases is null ? Array.Empty<DeclaredPhase>() : [.. file.Phases.Where(p => p is not null)];
    }

    public void Write(string work, IReadOnlyList<DeclaredPhase> phases)
    {
        string path = PathFor(work);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(
            new DeclaredPhasesFile(CurrentSchemaVersion, phases ?? Array.Empty<DeclaredPhase>()),
            DeclaredPhasesJsonContext.Default.DeclaredPhasesFile));
    }

    public void Upsert(string work, IReadOnlyList<DeclaredPhase> phases)
    {
        // An empty or null batch returns before any read or write, so no file or folder is
        // created.
        if (phases is null || phases.Count == 0) return;
        // Labels match after trimming and ignoring case, so an incoming " Quartz " replaces a
        // stored "quartz". Stored phases with blank labels are always kept, and the incoming ones
        // are appended after them.
        HashSet<string> incoming = new(
            phases.Where(p => p is not null && !string.IsNullOrWhiteSpace(p.Label)).Select(p => p.Label.Trim()),
            StringComparer.OrdinalIgnoreCase);
        List<DeclaredPhase> merged = new();
        merged.AddRange(ReadOrThrow(work).Where(p => string.IsNullOrWhiteSpace(p.Label) || !incoming.Contains(p.Label.Trim())));
        merged.AddRange(phases.Where(p => p is not null));
        Write(work, merged);
    }
}
