namespace Brivirel.ViewModels.Works;

using System.Reactive.Linq;
using Models.HubWorks;

/// Work commands a tile invokes.
public interface ITileCommandHost {
  /// <summary>
  /// Defaults to one null value for hosts with no active work.
  /// </summary>
  IObservable<WorkInfo?> ActiveWorkChanges => Observable.Return<WorkInfo?>(null);

  Task CopyAsync(WorkInfoBase work);

  Task DeleteAsync(WorkInfoBase work);

  /// Writes the new title through the library; false when the title is blank.
  bool Rename(WorkInfoBase work, string title) =>
    LibraryEntryRename.Title(work, title) != LibraryRenameResult.Empty;

  /// <summary>
  /// The bool from Description is discarded.
  /// </summary>
  void Describe(WorkInfoBase work, string description) => LibraryEntryRename.Description(work, description);

  Task MoveAsync(WorkInfoBase work);

  Task ExportAsync(WorkInfoBase work);

  /// Reports a failure from an asynchronous command.
  void ReportCommandError(Exception ex);
}
