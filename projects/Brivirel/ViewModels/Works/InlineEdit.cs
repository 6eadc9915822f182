/*
 * Holds a text being edited in place. Commit hands the text to the apply function and leaves edit
 * mode only when that function accepts it.
 */
namespace Brivirel.ViewModels.Works;

using System.Diagnostics.CodeAnalysis;
using Brivirel.ViewModels.Base;

public sealed partial class InlineEdit: ViewModelBase {
  private readonly Func<string, bool> apply;

  [Reactive] public partial bool IsEditing { get; private set; }

  [Reactive] public partial string Text { get; [MemberNotNull("field")] set; } = string.Empty;

  public InlineEdit(Func<string, bool> apply) {
    ArgumentNullException.ThrowIfNull(apply);
    this.apply = apply;
  }

  public void Begin(string? current) {
    Text = current ?? string.Empty;

    IsEditing = true;
  }

  public void Cancel() {
    IsEditing = false;
  }

  public bool Commit() {
    if(!IsEditing) return false;

    // A rejected text keeps the editor open so the user can correct it.
    if(!apply(Text)) return false;

    IsEditing = false;

    return true;
  }
}
