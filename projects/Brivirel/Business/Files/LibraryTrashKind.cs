namespace Brivirel.Business.Files;

/// <summary>
/// What kind of library material a trash entry held.
/// </summary>
public enum LibraryTrashKind
{
    /// <summary>
    /// Each value records what an entry held, so it can be restored as the same kind.
    /// </summary>
    Work,
    Experiment,
    Project,
    DataFiles
}
