/*
 * Splits what a Basic run needs from the main window into two interfaces: one for editor access
 * (formatting, saving, read-only state, Telchar options and text) and one for the error list and
 * terminal output.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brivirel.Models.Job;
using Pelrenia;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>Editor-Zugriff während eines Basic-Laufs (RUN/Breakpoint).</summary>
public interface IRunEditor
{
  bool IsAutoAdjustFormat { get; }

  /// <summary>
  /// Unlike IsAutoAdjustFormat, this one is settable, so implementers must accept writes.
  /// </summary>
  bool IsEditorReadOnly { get; set; }

  void FormatDocument();

  void SaveCurrentDocumentText();

  Task<bool> EnsureTelcharOptionsBeforeRunAsync();

  TelcharWorkOptions LoadTelcharWorkOptions();

  string GetDocumentText();

  void SetPelreniaText(string text);
}

/// <summary>Fehlerliste und Terminal-Ausgabe während eines Basic-Laufs.</summary>
public interface IRunTerminal
{
  void ClearErrors();

  /// <summary>
  /// Takes a list of Pelrenia errors, whereas AddRunFailure takes one prepared EditorDiagnostic.
  /// </summary>
  void SetErrors(IReadOnlyList<Error> errors);

  void AddRunFailure(EditorDiagnostic failure);

  void TerminalAppendLine(string text);
}
