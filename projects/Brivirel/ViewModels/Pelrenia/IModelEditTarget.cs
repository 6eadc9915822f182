/*
 * Declares a target for applying and undoing model-driven edits, given expected text, span,
 * replacement and line.
 */
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Pelrenia;

public interface IModelEditTarget
{
  System.Threading.Tasks.Task<bool> EnsureWorkDocumentAsync();

  string GetDocumentText();

  bool ApplyModelEdit(string expectedText, int start, int length, string replacement, int line);

  bool TryUndoModelEdit();
}
