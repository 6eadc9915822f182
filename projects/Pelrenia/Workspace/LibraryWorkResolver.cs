/*
 * Turns a reference string into a work folder by trying three routes in order: a work code looked
 * up in the library, a fully qualified path cut back to its work folder, or a readable path
 * matched against the end of every listed work's titles. A single match yields a resolved result
 * with folder, folder name and readable path. Several title matches yield an ambiguous result
 * whose candidates are sorted by readable path, then code. ReadablePathOf works the other way,
 * reading the Properties.xml files of the work, its parent and its grandparent through the
 * injected file reader.
 */
using System.IO;
using System.Linq;


namespace Pelrenia.Workspace;


/// <summary>
/// Resolves a library work from a code character set, a readable-path tail, or the rooted folder mirrored
/// by its readable path. Works with equal titles are reported as ambiguous candidates; creation time never
/// decides the match.
/// </summary>
public sealed class LibraryWorkResolver : ILibraryWorkResolver
{
    private readonly IBrivirelLibrary library;
    /// <summary>
    /// Reads the Properties.xml text for titles; a new PropertiesFile is used when none is passed
    /// in.
    /// </summary>
    private readonly IPropertiesFile files;


    public LibraryWorkResolver(IBrivirelLibrary library, IPropertiesFile? files = null)
    {
        this.library = library ?? throw new ArgumentNullException(nameof(library));
        this.files = files ?? new PropertiesFile();
    }


    public LibraryWorkResolveResult Resolve(string reference)
    {
        // A null reference becomes empty and whitespace is trimmed, so blank input returns
        // NotFound before any lookup.
        string value = (reference ?? string.Empty).Trim();
        if (value.Length == 0)
            return LibraryWorkResolveResult.NotFound();
        // The code test runs before the path test, so a value shaped as a work code is never read
        // as a path or title.
        if (LibraryCodes.IsCodeOf(LibraryEntryKind.Work, value))
        {
            string? byCode = library.FindWorkByCode(value);
            return byCode == null ? LibraryWorkResolveResult.NotFound() : Found(byCode);
        }

        // Only fully qualified paths take this route; relative text such as "a/b" falls through to
        // readable-path parsing.
        if (IsRooted(value))
        {
            string? workFolder = WorkFolderOf(value);
            // The work folder must also exist on disk; classification alone is not enough.
            return workFolder != null && Directory.Exists(workFolder)
                ? Found(workFolder)
                : LibraryWorkResolveResult.NotFound();
        }

        var segments = LibraryReadablePath.Parse(value);
        if (segments.Count == 0)
            return LibraryWorkResolveResult.NotFound();

        // Every listed work is tested, so two works whose last titles format alike both match and
        // the result becomes ambiguous.
        LibraryWorkEntry[] matches = library.ListWorks().Works.Where(entry => Matches(entry, segments)).ToArray();
        return matches.Length switch
        {
            0 => LibraryWorkResolveResult.NotFound(),
            1 => Found(matches[0].Folder, matches[0]),
            _ => Ambiguous(matches),
        };
    }


    public string? ReadablePathOf(string folder)
    {
        string? workFolder = string.IsNullOrWhiteSpace(folder) ? null : WorkFolderOf(folder);
        if (workFolder == null)
            return null;

        // The work folder sits three levels under the works folder, so its parent and grandparent
        // are the experiment and project folders.
        string? experimentFolder = Path.GetDirectoryName(workFolder);
        string? projectFolder = Path.GetDirectoryName(experimentFolder);
        return LibraryReadablePath.Format(ProjectTitle(projectFolder!), ExperimentTitle(experimentFolder!),
            WorkProperties(workFolder)?.Title);
    }


    private string? WorkFolderOf(string path)
    {
        if (library.Classify(path) is not (LibraryPathKind.Work or LibraryPathKind.InsideWork))
            return null;

        // For example, works/P/E/W/data/file gives relative parts P, E, W, data, file, and the
        // result is works/P/E/W.
        string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        string[] relative = Path.GetRelativePath(library.WorksFolder, full)
            .Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        // The first three parts under the works folder, counted from it, name the work folder, so
        // a manifest or any deeper path inside a work gives back that work's folder. This relies
        // on Classify having accepted the path as a work or a path inside one.
        return Path.Combine(library.WorksFolder, relative[0], relative[1], relative[2]);
    }


    private static bool Matches(LibraryWorkEntry entry, System.Collections.Generic.IReadOnlyList<string> segments)
    {
        string?[] titles = [entry.ProjectTitle, entry.ExperimentTitle, entry.Properties?.Title];
        // The offset lines segments up with the last titles: with two segments it is 1, so
        // experiment and work titles are compared.
        int offset = titles.Length - segments.Count;
        for (int index = 0; index < segments.Count; index++)
            if (!string.Equals(LibraryReadablePath.Format(titles[offset + index]), segments[index],
                StringComparison.OrdinalIgnoreCase))
                return false;
        return true;
    }


    private LibraryWorkResolveResult Found(string folder, LibraryWorkEntry? entry = null)
    {
        // For code and path lookups there is no entry, so the readable path is rebuilt from
        // Properties.xml, with an all-null format as the fallback.
        string readablePath = entry == null
            ? ReadablePathOf(folder) ?? LibraryReadablePath.Format(null, null, null)
            : ReadableOf(entry);
        return new LibraryWorkResolveResult(LibraryWorkResolution.Resolved, folder, Path.GetFileName(folder),
            readablePath, []);
    }


    private static LibraryWorkResolveResult Ambiguous(LibraryWorkEntry[] matches)
    {
        // Creation time is carried on each candidate but plays no part in the ordering.
        LibraryWorkCandidate[] candidates = [.. matches
            .Select(entry => new LibraryWorkCandidate(entry.Folder, entry.Code, ReadableOf(entry),
                CreationTime(entry.Folder), entry.Properties?.Chi2, entry.Properties?.Rwp))
            .OrderBy(candidate => candidate.ReadablePath, StringComparer.OrdinalIgnoreCase)
            .ThenBy(candidate => candidate.Code, StringComparer.OrdinalIgnoreCase)];
        return new LibraryWorkResolveResult(LibraryWorkResolution.Ambiguous, null, null, null, candidates);
    }


    private static string ReadableOf(LibraryWorkEntry entry) =>
        LibraryReadablePath.Format(entry.ProjectTitle, entry.ExperimentTitle, entry.Properties?.Title);


    private static DateTime CreationTime(string folder)
    {
        // IO and access failures give default(DateTime); other exceptions still propagate.
        try { return Directory.GetCreationTime(folder); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return default; }
    }


    private static bool IsRooted(string text)
    {
        // An ArgumentException from the check counts as not rooted, sending the text on to title
        // matching.
        try { return Path.IsPathFullyQualified(text); }
        catch (ArgumentException) { return false; }
    }


    /// <summary>
    /// An unreadable or unparsable project file gives a null title, which is passed on to Format.
    /// </summary>
    private string? ProjectTitle(string folder) =>
        PropertiesXml.TryReadProject(files.ReadText(Path.Combine(folder, "Properties.xml")),
            out var properties) ? properties.Title : null;


    private string? ExperimentTitle(string folder) =>
        PropertiesXml.TryReadExperiment(files.ReadText(Path.Combine(folder, "Properties.xml")),
            out var properties) ? properties.Title : null;


    private LibraryWorkProperties? WorkProperties(string folder) =>
        PropertiesXml.TryReadWork(files.ReadText(Path.Combine(folder, "Properties.xml")),
            out var properties) ? properties : null;
}
