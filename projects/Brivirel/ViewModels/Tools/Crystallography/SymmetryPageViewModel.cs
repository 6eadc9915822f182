using ReactiveUI;
using Unit = ReactiveUI.Primitives.RxVoid;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Common base for the symmetry pages: shows a snapshot and copies the page's table to the clipboard.
/// </summary>
public abstract partial class SymmetryPageViewModel : ViewModelBase
{
  /// <summary>What "needs a structure" reads as, shared by the pages and the host that reports it.</summary>
  public const string NeedsStructureText = "Needs a structure: load or write a Cell with lattice parameters.";

  private readonly EvroMex.ICopyTextClipboard? clipboard;

  protected SymmetryPageViewModel(
    EvroMex.ICopyTextClipboard? clipboard)
  {
    // When no clipboard is passed in, the one registered in the container is used, so the field is
    // only null if that lookup returns null.
    this.clipboard = clipboard ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<EvroMex.ICopyTextClipboard>();

    // Copying is disabled until the first Show sets HasData.
    CopyTableCommand = ReactiveCommand.Create(CopyTable, this.WhenAnyValue(x => x.HasData));
  }

  /// <summary>Whether a snapshot has been shown.</summary>
  [Reactive]
  public partial bool HasData { get; private set; }

  /// <summary>Whether the snapshot is a query: the group of a symbol written in the text.</summary>
  [Reactive]
  public partial bool IsQuery { get; private set; }

  /// <summary>
  /// Why there is no structure to describe, when the snapshot is a query; <see langword="null"/> otherwise.
  /// </summary>
  [Reactive]
  public partial string? QueryReason { get; private set; }

  /// <summary>The snapshot on show.</summary>
  protected CrystallographySymmetrySnapshot Snapshot { get; private set; } = null!;

  public ReactiveCommand<Unit, Unit> CopyTableCommand { get; }

  /// <summary>The errors raised while copying the table.</summary>
  public virtual IObservable<Exception> Faults => this.CopyTableCommand.ThrownExceptions;

  /// <summary>Shows a freshly produced snapshot on the page.</summary>
  internal void Show(CrystallographySymmetrySnapshot snapshot)
  {
    ArgumentNullException.ThrowIfNull(snapshot);

    // The snapshot, IsQuery and QueryReason are set before OnShow so the page override can read
    // them; HasData comes last, so the copy command only becomes enabled once the page is filled.
    Snapshot = snapshot;
    IsQuery = snapshot.IsQuery;
    QueryReason = snapshot.IsQuery ? NeedsStructureText : null;
    OnShow(snapshot);
    HasData = true;
  }

  protected abstract void OnShow(CrystallographySymmetrySnapshot snapshot);

  private void CopyTable()
  {
    string table = TableText();
    // A blank table is never put on the clipboard.
    if (!string.IsNullOrWhiteSpace(table))
      this.clipboard?.CopyToClipBoard(table);
  }

  internal abstract string TableText();
}
