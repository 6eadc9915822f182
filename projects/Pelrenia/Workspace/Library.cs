namespace Pelrenia.Workspace;

/// <summary>
/// One work as the library holds it: the work properties beside the position the work occupies,
/// which is the enclosing project and, for a task, the experiment holding it. A field left unreadable
/// arrives empty rather than failing the listing as a whole.
/// </summary>
public sealed record LibraryWorkEntry(
    string Folder,
    string Code,
    LibraryWorkProperties Properties,
    string ProjectCode,
    string ProjectTitle,
    string ExperimentCode,
    string ExperimentTitle);

/// <summary>The library listing: every work found, with how many folders were set aside.</summary>
public sealed record LibraryListing(bool Found, IReadOnlyList<LibraryWorkEntry> Works, int IgnoredFolders);
