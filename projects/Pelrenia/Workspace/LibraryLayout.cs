using System.Collections.Generic;

namespace Pelrenia.Workspace;

public interface IPropertiesFile
{
    string ReadText(string path);
    void WriteText(string path, string text);
}

/// <summary>The <c>Library</c> sub-folder and its three tiers (<see cref="LibraryEntryKind"/>).</summary>
public interface IBrivirelLibrary
{
    string LibraryFolder { get; }
    string WorksFolder { get; }
    bool Exists { get; }

    LibraryListing ListWorks();
    string? FindWorkByCode(string code);
    /// <summary>
    /// Tells where a path falls relative to the library tiers, from outside it down to inside a
    /// work.
    /// </summary>
    LibraryPathKind Classify(string path);

    /// <summary>
    /// A new work is placed under a project and an experiment.
    /// </summary>
    LibraryCreateResult CreateWork(string project, string experiment, string title, string description);

    /// <summary>The experiment folder named by its F13 code, or <c>null</c> if no such experiment.</summary>
    string? FindExperimentByCode(string code);

    /// <summary>Humanly named; the reason is shown when refused.</summary>
    LibraryDeleteResult DeleteWork(string workFolder, string reason);

    LibraryMoveResult MoveWork(string workFolder, string experimentFolder);
}

public interface ILibraryCodeGenerator
{
    /// <summary>
    /// The returned code must not be one already in taken, the set of codes in use.
    /// </summary>
    string NewCode(LibraryEntryKind kind, IReadOnlySet<string> taken);
}

public interface IBrivirelGuiProbe
{
    bool IsRunning();
}

public interface IBrivirelLibraryWatchProbe
{
    bool IsWatched(string libraryFolder);
}

public enum LibraryEntryKind
{
    Project,
    Experiment,
    Work
}

public enum LibraryPathKind
{
    Outside,
    LibraryOther,
    WorksRoot,
    Project,
    Experiment,
    Work,
    /// <summary>
    /// Any path below a work folder, as opposed to the work folder itself.
    /// </summary>
    InsideWork
}

public enum LibraryRunOutcome
{
    Finished,
    Stopped,
    Cancelled
}
