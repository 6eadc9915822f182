namespace Pelrenia.Workspace;

/// <summary>The constants of the materialized Pelrenia study format.</summary>
public static class StudyFolders
{
    /// <summary>The name of the study folder bound to a recognized Project or Work.</summary>
    public const string Name = "pelrenia-study";
    public const string ConversationsFolder = "conversations";
    public const string ScriptsFolder = "scripts";
    public const string CalcFolder = "calc";
    public const string ReportsFolder = "reports";
    public const string NotesJsonFile = "notes.json";
    public const string NotesMarkdownFile = "notes.md";
    /// <summary>A free-form planning note kept at the study root.</summary>
    public const string PlanFile = "plan.md";
    /// <summary>A guide to this study's folders.</summary>
    public const string ReadmeFile = "README.md";
    /// <summary>Role planning, execution and verdict records at the study root.</summary>
    public const string RolesFolder = "roles";
    public const string RolePlanFile = "plan.json";
    public const string RoleExecutionFile = "execution.json";
    public const string RoleVerdictFile = "verdict.json";
    public const string RoleExecutionMarkdownFile = "execution.md";
    public const string RoleVerdictMarkdownFile = "verdict.md";
    public const string PlanBeforeRolesFile = "plan-before-roles.md";
    /// <summary>
    /// 1 MiB, that is 1 * 1024 * 1024 = 1,048,576 bytes.
    /// </summary>
    public const long MaxFileBytes = 1 * 1024 * 1024;

    /// <summary>
    /// Matching ignores case, so "Pelrenia-Study" counts as the study folder too.
    /// </summary>
    public static bool IsStudyName(string folderName) =>
        string.Equals(folderName, Name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Extensions are matched with the dot and ignoring case, so "notes.MD" is accepted; a path
    /// with no extension gives "" and is never allowed.
    /// </summary>
    public static bool IsAllowedText(string path) =>
        AllowedTextExtensions.Contains(Path.GetExtension(path));

    /// <summary>The study folders that hold records.</summary>
    public static IReadOnlyList<string> RecordFolders { get; } = [RolesFolder];
    /// <summary>The folders an agent may write artifacts into — never a record.</summary>
    public static IReadOnlyList<string> AgentWritableFolders { get; } = [ScriptsFolder, CalcFolder, ReportsFolder];
    /// <summary>
    /// The roles folder is not in this list, and neither are root files such as the plan or the
    /// readme.
    /// </summary>
    public static IReadOnlyList<string> AllFolders { get; } = [ConversationsFolder, ScriptsFolder, CalcFolder, ReportsFolder];
    public static IReadOnlySet<string> AllowedTextExtensions { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".md", ".txt", ".json", ".jsonl", ".csv", ".tsv", ".py", ".ps1", ".sh",
        ".r", ".m", ".jl", ".sin", ".xy", ".xye", ".dat", ".log", ".tex", ".bib",
        ".yaml", ".yml", ".ini", ".cfg", ".xml", ".html", ".svg"
    };
}

/// <summary>Resolves the study folder behind a recognized project or work path without inventing directories.</summary>
public sealed class StudyLocator(IBrivirelLibrary? library) : IStudyLocator
{
    /// <summary>The materialized Pelrenia study folder a recognized project or work is bound to, if any.</summary>
    public string? StudyFolderFor(string workFolder)
    {
        // Paths that are empty or cannot be made absolute resolve to no study at all, without
        // throwing.
        if (TryFull(workFolder) is not { } full) return null;
        // Without a library every path is unrecognized, so no study folder is ever returned.
        var kind = library?.Classify(full) ?? LibraryPathKind.Outside;
        return kind switch
        {
            LibraryPathKind.Project => Path.Combine(full, StudyFolders.Name),
            LibraryPathKind.Work => Path.Combine(Path.GetDirectoryName(full)!, StudyFolders.Name),
            _ => null
        };
    }

    /// <summary>True when a given Windows path is literally a Pelrenia study folder.</summary>
    public bool IsStudyFolder(string path)
    {
        // The trailing separator is trimmed first; otherwise GetFileName would return "" for
        // "...\\pelrenia-study\\".
        if (TryFull(path) is not { } full || !StudyFolders.IsStudyName(Path.GetFileName(full))) return false;
        var parent = Path.GetDirectoryName(full);
        if (parent is null) return false;
        var kind = library?.Classify(parent) ?? LibraryPathKind.Outside;
        // Here a study folder counts only when its parent is a Project or an Experiment, never a
        // Work.
        return kind == LibraryPathKind.Project || kind == LibraryPathKind.Experiment;
    }

    private static string? TryFull(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        try { return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)); }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException) { return null; }
    }
}
