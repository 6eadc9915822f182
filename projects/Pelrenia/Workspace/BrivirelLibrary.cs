/*
 * Manages a library of works kept as a three-level folder tree under a Works folder: project code
 * folders hold experiment code folders, and those hold work code folders. Each level's folder
 * carries a Properties.xml that is read through the injected file access. Listing, lookup and
 * classification walk that tree with Children, which keeps only folder names that are codes of the
 * expected kind and counts the rest as ignored. Creating, deleting and moving a work first check
 * every input and return a Failed result with a reason key, and only then change anything on disk.
 * The code source, file access, name services and clock are injected once and then only read.
 */
using System.Globalization;
using System.Xml;
using BaseNames = BaseLibrary.FileServicesName;
using BaseNameServices = BaseLibrary.IFileServicesName;

namespace Pelrenia.Workspace;

/// <summary>
/// The library of works and its folder structure (<c>&lt;TheLibrary&gt;\Works\&lt;P-XXXXXX&gt;\&lt;E-XXXXXX&gt;\&lt;W-XXXXXX&gt;</c>).
/// </summary>
public sealed class BrivirelLibrary : IBrivirelLibrary
{
    /// <summary>The reserved top folder directly under the library folder.</summary>
    public const string WorksFolderName = "Works";

    /// <summary>The text a new work's inscription starts with.</summary>
    public const string EmptyInscription = "// Write your Pelrenia inscription";

    /// <summary>
    /// Creates the library accessor for the given library folder.
    /// </summary>
    /// <param name="libraryFolder">The library folder (e.g. <c>C:\Users\you\Documents\Brivirel User Files\Library</c>).</param>
    /// <param name="codes">The record-code source; <c>null</c> uses the real one.</param>
    /// <param name="files">The file access; <c>null</c> uses the real one.</param>
    /// <param name="names">The name services; <c>null</c> uses the real ones.</param>
    /// <param name="now">The creation clock; <c>null</c> uses the local clock.</param>
    public BrivirelLibrary(string libraryFolder, ILibraryCodeGenerator? codes = null, IPropertiesFile? files = null, BaseNameServices? names = null, Func<DateTime>? now = null)
    {
        // A null or blank folder throws here, before any state is set.
        ArgumentException.ThrowIfNullOrWhiteSpace(libraryFolder);
        // The stored folder is always absolute, with no trailing separator, so that Classify and
        // IsUnder can compare prefixes directly.
        LibraryFolder = Normalize(libraryFolder);
        this.codes = codes ?? new LibraryCodeGenerator(null);
        this.files = files ?? new PropertiesFile();
        this.names = names ?? new BaseNames();
        this.now = now ?? (() => DateTime.Now);
    }

    /// <inheritdoc />
    public string LibraryFolder { get; }

    /// <inheritdoc />
    public string WorksFolder => Path.Combine(LibraryFolder, WorksFolderName);

    /// <inheritdoc />
    public bool Exists => Directory.Exists(LibraryFolder);

    /// <inheritdoc />
    public LibraryListing ListWorks()
    {
        // A library without a Works folder lists as empty, and its Exists flag still reports
        // whether the library folder itself is there.
        if (!Directory.Exists(WorksFolder))
            return new LibraryListing(Exists, [], 0);
        var works = new List<LibraryWorkEntry>();
        var ignored = 0;
        // One counter is shared across all three levels, so the listing's ignored total covers
        // non-code folders at every depth.
        foreach (var projectFolder in Children(WorksFolder, LibraryEntryKind.Project, ref ignored))
        {
            // The project title is read once and reused for every work below it; it is null when
            // Properties.xml is missing or does not parse.
            var projectTitle = ReadProject(projectFolder)?.Title;
            foreach (var experimentFolder in Children(projectFolder, LibraryEntryKind.Experiment, ref ignored))
            {
                var experimentTitle = ReadExperiment(experimentFolder)?.Title;
                foreach (var workFolder in Children(experimentFolder, LibraryEntryKind.Work, ref ignored))
                    works.Add(new LibraryWorkEntry(
                        Folder: workFolder,
                        Code: Path.GetFileName(workFolder),
                        Properties: ReadWork(workFolder),
                        ProjectCode: Path.GetFileName(projectFolder),
                        ProjectTitle: projectTitle,
                        ExperimentCode: Path.GetFileName(experimentFolder),
                        ExperimentTitle: experimentTitle));
            }
        }
        // True here, because the Works folder exists and so its parent library folder does too.
        return new LibraryListing(true, works, ignored);
    }

    /// <inheritdoc />
    public string? FindWorkByCode(string code)
    {
        // A malformed code or a missing Works folder gives null without touching the disk tree.
        if (!LibraryCodes.IsCodeOf(LibraryEntryKind.Work, code) || !Directory.Exists(WorksFolder))
            return null;
        var ignored = 0;
        foreach (var projectFolder in Children(WorksFolder, LibraryEntryKind.Project, ref ignored))
            foreach (var experimentFolder in Children(projectFolder, LibraryEntryKind.Experiment, ref ignored))
            {
                // Every experiment is probed for a subfolder named by the code, in sorted project
                // and then experiment order, and the first hit wins.
                var candidate = Path.Combine(experimentFolder, code);
                if (Directory.Exists(candidate))
                    return candidate;
            }
        return null;
    }

    /// <inheritdoc />
    public LibraryPathKind Classify(string? path)
    {
        // Null or blank input counts as outside, and so do paths that GetFullPath rejects.
        if (string.IsNullOrWhiteSpace(path))
            return LibraryPathKind.Outside;
        string candidate, worksRoot;
        try
        {
            candidate = Normalize(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return LibraryPathKind.Outside;
        }
        // The check is case-insensitive; for example, a folder "Library2" beside "Library" is not
        // under it, because IsUnder requires a separator after the prefix.
        if (!IsUnder(candidate, LibraryFolder))
            return LibraryPathKind.Outside;
        worksRoot = Normalize(WorksFolder);
        if (!IsUnder(candidate, worksRoot))
            return LibraryPathKind.LibraryOther;
        // A path equal to the works root gives ".", which is the WorksRoot case.
        var relative = Path.GetRelativePath(worksRoot, candidate);
        if (relative == ".")
            return LibraryPathKind.WorksRoot;
        var segments = relative.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        var depthKinds = new[] { LibraryEntryKind.Project, LibraryEntryKind.Experiment, LibraryEntryKind.Work };
        // Only the first three segments must be codes of their level; deeper segments can be
        // anything. For example, P-XXXXXX\E-XXXXXX\W-XXXXXX\sub has four segments and is
        // InsideWork, while a non-code second segment makes it LibraryOther.
        for (var depth = 0; depth < System.Math.Min(segments.Length, depthKinds.Length); depth++)
            if (!LibraryCodes.IsCodeOf(depthKinds[depth], segments[depth]))
                return LibraryPathKind.LibraryOther;
        return segments.Length switch
        {
            1 => LibraryPathKind.Project,
            2 => LibraryPathKind.Experiment,
            3 => LibraryPathKind.Work,
            _ => LibraryPathKind.InsideWork,
        };
    }

    /// <inheritdoc />
    public LibraryCreateResult CreateWork(string? project, string? experiment, string? title, string? description)
    {
        // Titles are sanitized before any check, so every Failed result echoes the cleaned names
        // rather than the raw input.
        var sanitizedProject = Sanitize(project);
        var sanitizedExperiment = Sanitize(experiment);
        var sanitizedTitle = Sanitize(title);
        if (!Exists)
            return LibraryCreateResult.Failed("library_not_found", LibraryFolder, sanitizedTitle, sanitizedProject, sanitizedExperiment);
        // Blank input after sanitizing fails, and the detail names which field was blank.
        foreach (var (raw, sanitized, file) in new[] { (project, sanitizedProject, "project"), (experiment, sanitizedExperiment, "experiment"), (title, sanitizedTitle, "title") })
            if (sanitized.Length == 0)
                return LibraryCreateResult.Failed("invalid_title", file, sanitizedTitle, sanitizedProject, sanitizedExperiment);

        // The non-empty sanitized value checked above guarantees the raw value is not null here.
        var (projectFolder, projectProblem) = Resolve(WorksFolder, LibraryEntryKind.Project, project!.Trim(), sanitizedProject);
        if (projectProblem is not null)
            return LibraryCreateResult.Failed("ambiguous_project", projectProblem, sanitizedTitle, sanitizedProject, sanitizedExperiment);
        // When the project is not found it will be new, so no experiment can exist yet and both
        // are created.
        var (experimentFolder, experimentProblem) = projectFolder is null
            ? (null, null)
            : Resolve(projectFolder, LibraryEntryKind.Experiment, experiment!.Trim(), sanitizedExperiment);
        if (experimentProblem is not null)
            return LibraryCreateResult.Failed("ambiguous_experiment", experimentProblem, sanitizedTitle, sanitizedProject, sanitizedExperiment);
        // A duplicate work title is only possible inside an existing experiment; the comparison
        // ignores case.
        if (experimentFolder is not null && SiblingWithTitle(experimentFolder, LibraryEntryKind.Work, sanitizedTitle) is { } takenPath)
            return LibraryCreateResult.Failed("title_taken", takenPath, sanitizedTitle, sanitizedProject, sanitizedExperiment);
        // The description is checked as well, because it ends up in the work's XML even though it
        // is not sanitized.
        var offending = FirstNotXmlText(("project", sanitizedProject), ("experiment", sanitizedExperiment), ("title", sanitizedTitle), ("description", description));
        if (offending is not null)
            return LibraryCreateResult.Failed("invalid_text", offending, sanitizedTitle, sanitizedProject, sanitizedExperiment);

        // One timestamp is taken, so new project, experiment and work records all share the same
        // creation time.
        var at = now();
        var createProject = projectFolder is null;
        var createExperiment = experimentFolder is null;
        // All property texts are built before any folder is made, so a writer failure cannot leave
        // a half-made tree.
        var projectText = createProject
            ? PropertiesXml.WriteProject(new LibraryProjectProperties(sanitizedProject, null, at, at.Date, default))
            : null;
        var experimentText = createExperiment
            ? PropertiesXml.WriteExperiment(new LibraryExperimentProperties(sanitizedExperiment, null, at, at.Date))
            : null;
        var workText = PropertiesXml.WriteWork(new LibraryWorkProperties(sanitizedTitle,
            string.IsNullOrEmpty(description) ? null : description, at, [], [], 0f, 0f));

        // Creating an existing folder does nothing, so this only matters for a library that has no
        // works yet.
        Directory.CreateDirectory(WorksFolder);
        // The taken codes are gathered after every check has passed and across all levels, so a
        // new code never repeats any existing folder name, whatever its level, compared without
        // regard to case.
        var taken = TakenCodes();
        if (createProject)
        {
            projectFolder = NewFolder(WorksFolder, LibraryEntryKind.Project, taken);
            files.WriteText(Path.Combine(projectFolder, "Properties.xml"), projectText!);
        }
        else
            sanitizedProject = ReadProject(projectFolder!)?.Title ?? sanitizedProject;
        if (createExperiment)
        {
            experimentFolder = NewFolder(projectFolder!, LibraryEntryKind.Experiment, taken);
            files.WriteText(Path.Combine(experimentFolder, "Properties.xml"), experimentText!);
        }
        else
            sanitizedExperiment = ReadExperiment(experimentFolder!)?.Title ?? sanitizedExperiment;
        // NewFolder adds each drawn code to the shared set, so the project, experiment and work
        // created in one call cannot collide with each other.
        var workFolder = NewFolder(experimentFolder!, LibraryEntryKind.Work, taken);
        files.WriteText(Path.Combine(workFolder, "Properties.xml"), workText);
        File.WriteAllText(Path.Combine(workFolder, "Workfile.sin"), EmptyInscription);
        // WorkTitleAdjusted compares against the raw title, so input with surrounding spaces
        // counts as adjusted as well.
        return new LibraryCreateResult(null, null, WorkFolder: workFolder, WorkTitle: sanitizedTitle,
            WorkTitleAdjusted: sanitizedTitle != title,
            ProjectCode: Path.GetFileName(projectFolder!), ProjectTitle: sanitizedProject, ProjectCreated: createProject,
            ExperimentCode: Path.GetFileName(experimentFolder!), ExperimentTitle: sanitizedExperiment, ExperimentCreated: createExperiment,
            WorkCode: Path.GetFileName(workFolder));
    }

    /// <inheritdoc />
    public string? FindExperimentByCode(string code)
    {
        // Each project is probed for a direct child named by the code; the first project in sorted
        // order that has it wins.
        if (!LibraryCodes.IsCodeOf(LibraryEntryKind.Experiment, code) || !Directory.Exists(WorksFolder))
            return null;
        var ignored = 0;
        foreach (var projectFolder in Children(WorksFolder, LibraryEntryKind.Project, ref ignored))
        {
            var candidate = Path.Combine(projectFolder, code);
            if (Directory.Exists(candidate))
                return candidate;
        }
        return null;
    }

    /// <inheritdoc />
    public LibraryDeleteResult DeleteWork(string? workFolder, string? reason)
    {
        if (!Exists)
            return LibraryDeleteResult.Failed("library_not_found", LibraryFolder, null, "");
        // Classify rejects anything that is not exactly at work depth with code-shaped segments,
        // before the folder is checked for existence.
        if (Classify(workFolder) != LibraryPathKind.Work)
            return LibraryDeleteResult.Failed("not_a_work", workFolder, null, "");

        var folder = Normalize(workFolder!);
        var code = Path.GetFileName(folder);
        if (!Directory.Exists(folder))
            return LibraryDeleteResult.Failed("work_not_found", folder, code, "");
        // An unreadable Properties.xml leaves the title empty rather than failing the delete.
        var title = ReadWork(folder)?.Title ?? string.Empty;
        var experimentFolder = Path.GetDirectoryName(folder)!;
        var libraryFolder = LibraryFolder;
        var trash = Path.Combine(libraryFolder, BrivirelWorkFiles.TrashFolderName);
        var infoFile = Path.Combine(folder, BrivirelWorkFiles.DeletedInfoFileName);
        try
        {
            // Trash sits directly under the library folder, outside Works, so trashed works never
            // show up in listings.
            Directory.CreateDirectory(trash);
            var destination = FreeTrashName(trash, code);
            var info = new DeletedWorkInfo(
                SchemaVersion: 1,
                OriginalFolder: folder,
                WorkCode: code,
                WorkTitle: title,
                ExperimentCode: Path.GetFileName(experimentFolder),
                ProjectCode: Path.GetFileName(Path.GetDirectoryName(experimentFolder)!),
                DeletedAtUtc: now().ToUniversalTime(),
                Reason: string.IsNullOrWhiteSpace(reason) ? null : reason.Trim());
            // The record is written inside the work folder before the move, so it travels into
            // Trash together with the work.
            File.WriteAllText(infoFile, System.Text.Json.JsonSerializer.Serialize(info, DeletedWorkJsonContext.Default.DeletedWorkInfo));
            Directory.Move(folder, destination);
            return new LibraryDeleteResult(null, null, destination, code, title);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The work stayed in place: drop the record written for it.
            if (Directory.Exists(folder)) TryDeleteFile(infoFile);
            return LibraryDeleteResult.Failed("io_error", ex.Message, code, title);
        }
    }

    /// <inheritdoc />
    public LibraryMoveResult MoveWork(string? workFolder, string? experimentFolder)
    {
        if (!Exists)
            return LibraryMoveResult.Failed("library_not_found", LibraryFolder, null, "");
        // The source and destination are both checked by Classify, so a move can only go from a
        // work to an experiment inside this library.
        if (Classify(workFolder) != LibraryPathKind.Work)
            return LibraryMoveResult.Failed("not_a_work", workFolder, null, "");
        var folder = Normalize(workFolder!);
        var code = Path.GetFileName(folder);
        if (!Directory.Exists(folder))
            return LibraryMoveResult.Failed("work_not_found", folder, code, "");
        var title = ReadWork(folder)?.Title ?? string.Empty;
        if (Classify(experimentFolder) != LibraryPathKind.Experiment)
            return LibraryMoveResult.Failed("not_an_experiment", experimentFolder, code, title);
        var destinationParent = Normalize(experimentFolder!);
        if (!Directory.Exists(destinationParent))
            return LibraryMoveResult.Failed("experiment_not_found", destinationParent, code, title);
        // The parent comparison ignores case, matching how IsUnder compares paths.
        if (string.Equals(Path.GetDirectoryName(folder), destinationParent, StringComparison.OrdinalIgnoreCase))
            return LibraryMoveResult.Failed("same_experiment", destinationParent, code, title);
        // A work whose title cannot be read has an empty title and skips the duplicate-title
        // check.
        if (title.Length > 0 && SiblingWithTitle(destinationParent, LibraryEntryKind.Work, title) is { } taken)
            return LibraryMoveResult.Failed("title_taken", taken, code, title);

        var destination = Path.Combine(destinationParent, code);
        // A folder with the same code in the destination would make Directory.Move fail, so it is
        // reported as an I/O error first.
        if (Directory.Exists(destination))
            return LibraryMoveResult.Failed("io_error", $"The destination already has a folder named {code}.", code, title);
        try
        {
            Directory.Move(folder, destination);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return LibraryMoveResult.Failed("io_error", ex.Message, code, title);
        }
        var projectFolder = Path.GetDirectoryName(destinationParent)!;
        // Both titles are read after the move for the result, and an unreadable one becomes an
        // empty string.
        var project = ReadProject(projectFolder);
        var experiment = ReadExperiment(destinationParent);
        return new LibraryMoveResult(null, null, destination, code, title,
            ExperimentCode: Path.GetFileName(destinationParent), ExperimentTitle: experiment?.Title ?? string.Empty,
            ProjectCode: Path.GetFileName(projectFolder), ProjectTitle: project?.Title ?? string.Empty);
    }

    /// <summary>
    /// Returns the first unused trash name. For example, with W-XXXXXX already there it tries
    /// W-XXXXXX-stamp, then W-XXXXXX-stamp-2, -3 and so on, where stamp is the clock formatted as
    /// yyyyMMddHHmmss.
    /// </summary>
    private string FreeTrashName(string trash, string code)
    {
        var candidate = Path.Combine(trash, code);
        // Files are checked as well as folders, because Directory.Move fails on either kind of
        // existing name.
        if (!Directory.Exists(candidate) && !File.Exists(candidate))
            return candidate;
        var stamp = now().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        candidate = Path.Combine(trash, $"{code}-{stamp}");
        for (var copy = 2; Directory.Exists(candidate) || File.Exists(candidate); ++copy)
            candidate = Path.Combine(trash, $"{code}-{stamp}-{copy.ToString(CultureInfo.InvariantCulture)}");
        return candidate;
    }

    /// <summary>
    /// Used only on the failure path of DeleteWork, where the original I/O error is the one that
    /// gets reported.
    /// </summary>
    private static void TryDeleteFile(string path)
    {
        try { File.Delete(path); }
        // Best effort only.
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// The name-sanitizing rule — <c>BaseLibrary.FileServicesName.CutCharacterFileForbiden</c>, non-strict: characters that cannot appear in a file name are removed.
    /// </summary>
    internal string Sanitize(string? value)
    {
        // Trimming happens both before and after the cut, because removing characters can leave
        // whitespace at the edges; input that is all whitespace gives an empty string.
        var trimmed = (value ?? string.Empty).Trim();
        return trimmed.Length == 0 ? string.Empty : names.CutCharacterFileForbiden(trimmed, false).Trim();
    }

    /// <summary>The first of the named fields whose text holds a character XML text cannot carry, or <c>null</c>.</summary>
    private static string? FirstNotXmlText(params (string Field, string? Value)[] fields)
    {
        foreach (var (field, value) in fields)
            if (!string.IsNullOrEmpty(value))
                try
                {
                    // The check throws on the first character that XML cannot hold, so only the
                    // name of the field is returned, not its position.
                    XmlConvert.VerifyXmlChars(value);
                }
                catch (XmlException)
                {
                    return field;
                }
        return null;
    }

    /// <summary>
    /// Resolves a name or code the user gave to the child folder — by code when such a folder exists, otherwise by title with no regard to case; on several matches it lists their codes as the problem.
    /// </summary>
    private (string? Folder, string? Problem) Resolve(string parent, LibraryEntryKind kind, string requested, string sanitized)
    {
        // An exact code wins over title matching, but only when that folder really exists under
        // the parent.
        if (LibraryCodes.IsCodeOf(kind, requested) && Directory.Exists(Path.Combine(parent, requested)))
            return (Path.Combine(parent, requested), null);
        var ignored = 0;
        // Folders whose title cannot be read never match. Sanitized input is compared with stored
        // titles.
        var matches = Children(parent, kind, ref ignored).Where(folder => SameTitle(TitleOf(folder, kind), sanitized)).ToArray();
        return matches.Length switch
        {
            0 => (null, null),
            1 => (matches[0], null),
            _ => (null, string.Join(", ", matches.Select(Path.GetFileName))),
        };
    }

    /// <summary>The folder already holding that title among the parent's children, or <c>null</c>.</summary>
    private string? SiblingWithTitle(string parent, LibraryEntryKind kind, string title)
    {
        var ignored = 0;
        return Children(parent, kind, ref ignored).FirstOrDefault(folder => SameTitle(TitleOf(folder, kind), title));
    }

    /// <summary>
    /// Any kind other than Project or Experiment reads the folder as a work.
    /// </summary>
    private string? TitleOf(string folder, LibraryEntryKind kind) => kind switch
    {
        LibraryEntryKind.Project => ReadProject(folder)?.Title,
        LibraryEntryKind.Experiment => ReadExperiment(folder)?.Title,
        _ => ReadWork(folder)?.Title,
    };

    /// <summary>
    /// Both sides are uppercased with the invariant culture and then compared ordinally, giving a
    /// case-insensitive match that does not depend on culture; a null existing title never matches.
    /// </summary>
    private static bool SameTitle(string? existing, string title) =>
        existing is not null && string.Equals(existing.ToUpperInvariant(), title.ToUpperInvariant(), StringComparison.Ordinal);

    /// <summary>Every folder name already present at the project, experiment or work level under the works folder — unreadable folders take no part.</summary>
    private HashSet<string> TakenCodes()
    {
        // The set ignores case, like the paths on a Windows file system.
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var project in SafeDirectories(WorksFolder))
        {
            taken.Add(Path.GetFileName(project));
            foreach (var experiment in SafeDirectories(project))
            {
                taken.Add(Path.GetFileName(experiment));
                foreach (var work in SafeDirectories(experiment))
                    taken.Add(Path.GetFileName(work));
            }
        }
        return taken;
    }

    /// <summary>Draws a fresh code for <paramref name="kind"/>, creates its folder under the parent and registers the code as held.</summary>
    private string NewFolder(string parent, LibraryEntryKind kind, HashSet<string> taken)
    {
        // The generator receives the set so it can avoid codes that are in use, and the set is
        // then updated for the next draw in the same call.
        var code = codes.NewCode(kind, taken);
        taken.Add(code);
        var folder = Path.Combine(parent, code);
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// A folder's subfolders whose names are codes of that kind (<b>sorted by code</b>); everything else is counted as <paramref name="ignored"/>, except study subfolders among the works, which are skipped silently.
    /// </summary>
    private static IEnumerable<string> Children(string parent, LibraryEntryKind kind, ref int ignored)
    {
        // The method builds and returns a list rather than yielding, which is what lets it take a
        // ref counter.
        var found = new List<string>();
        foreach (var folder in SafeDirectories(parent))
        {
            var name = Path.GetFileName(folder);
            // At work level, study folders are neither kept nor counted; any other non-code name
            // is counted as ignored.
            if (LibraryCodes.IsCodeOf(kind, name))
                found.Add(folder);
            else if (kind != LibraryEntryKind.Work || !StudyFolders.IsStudyName(name))
                ignored++;
        }
        // Sorting gives a stable order, so listings and the first-match lookups do not depend on
        // the order the file system returns folders in.
        found.Sort(StringComparer.OrdinalIgnoreCase);
        return found;
    }

    private static string[] SafeDirectories(string parent)
    {
        try
        {
            // A missing or unreadable folder yields no children, so an unreadable branch of the
            // tree silently drops out of lookups and listings.
            return Directory.Exists(parent) ? Directory.GetDirectories(parent) : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>
    /// Returns null when the file is missing, cannot be read, or does not parse as project
    /// properties.
    /// </summary>
    private LibraryProjectProperties? ReadProject(string folder) =>
        PropertiesXml.TryReadProject(files.ReadText(Path.Combine(folder, BrivirelWorkFiles.PropertiesFileName)), out var properties) ? properties : null;

    private LibraryExperimentProperties? ReadExperiment(string folder) =>
        PropertiesXml.TryReadExperiment(files.ReadText(Path.Combine(folder, BrivirelWorkFiles.PropertiesFileName)), out var properties) ? properties : null;

    private LibraryWorkProperties? ReadWork(string folder) =>
        PropertiesXml.TryReadWork(files.ReadText(Path.Combine(folder, BrivirelWorkFiles.PropertiesFileName)), out var properties) ? properties : null;

    /// <summary>
    /// An absolute path with no trailing separator and no <c>.</c>/<c>..</c> segments.
    /// </summary>
    private static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

    /// <summary>
    /// The separator is appended so that a sibling folder with the same starting name does not
    /// count as being under the folder.
    /// </summary>
    private static bool IsUnder(string path, string folder) =>
        string.Equals(path, folder, StringComparison.OrdinalIgnoreCase)
        || path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The four dependencies below are set once in the constructor and never replaced.
    /// </summary>
    private readonly ILibraryCodeGenerator codes;
    private readonly IPropertiesFile files;
    private readonly BaseNameServices names;
    private readonly Func<DateTime> now;
}
