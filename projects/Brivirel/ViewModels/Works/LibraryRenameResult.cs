/*
 * Three possible outcomes of a library rename: renamed, unchanged or empty.
 */
namespace Brivirel.ViewModels.Works;

public enum LibraryRenameResult
{
    Renamed,
    Unchanged,
    Empty
}
