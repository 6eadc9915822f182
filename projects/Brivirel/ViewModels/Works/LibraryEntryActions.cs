namespace Brivirel.ViewModels.Works;

using Models.HubWorks;

/// What a rename resolved to.
public enum LibraryRenameResult {
  Renamed,

  /// The entry already carries the new title; nothing to write.
  Unchanged,

  /// A title is required and the text is blank.
  Empty,
}

/// Writes a library entry's title and description back. Returning an outcome, rather than raising, lets callers
/// decide how to present an empty title.
public static class LibraryEntryRename {
  public static LibraryRenameResult Title(WorkInfoBase entry, string? title) {
    ArgumentNullException.ThrowIfNull(entry);

    // Null and whitespace-only titles both become empty and are rejected before anything is
    // written.
    string value = title?.Trim() ?? string.Empty;

    if(value.Length == 0) return LibraryRenameResult.Empty;

    // Compared after trimming, so "  A " over "A" is Unchanged and nothing is written.
    if(entry.Title == value) return LibraryRenameResult.Unchanged;

    entry.Title = value;

    // Runs after assigning and before writing, so whatever VerifyTitle changes is what gets
    // written.
    entry.VerifyTitle();

    entry.WriteProperty();

    return LibraryRenameResult.Renamed;
  }

  /// Writes a new description; returns false when the description is unchanged.
  public static bool Description(WorkInfoBase entry, string? description) {
    ArgumentNullException.ThrowIfNull(entry);

    string value = description?.Trim() ?? string.Empty;

    // A null description equals an empty one, so clearing an already empty description writes
    // nothing.
    if((entry.Description ?? string.Empty) == value) return false;

    entry.Description = value;
    entry.WriteProperty();

    return true;
  }

  /// The message a surface should offer when the user commits an empty title.
  public static string EmptyNameMessage(WorkInfoBase entry) =>
    $"The {LibraryEntryText.Kind(entry).ToLowerInvariant()} needs a name. Type one, or press Escape to keep "
    + $"\"{entry.Title}\".";
}
