/*
 * Defines a severity enum and an immutable diagnostic record. The record holds a zero-based line
 * index plus an optional error, labels, report or write failure.
 */
using Brivirel.Models.Job;

namespace Brivirel.ViewModels.Pelrenia;

public enum DiagnosticSeverity
{
  Error,
  Warning
}

/// <summary>Eine einzelne Meldung für die Fehleransicht (Farbe, Zeile, Typ, Objekt, …).</summary>
public sealed record EditorDiagnostic(
  int LineIndex0,
  DiagnosticSeverity Severity,
  string Message,
  global::Pelrenia.Error? Error = null,
  string? TypeLabel = null,
  string? ObjectLabel = null,
  Brivirel.Models.ToXML.InscriptionDiagnostic? Report = null,
  Brivirel.Models.Job.TelcharWriteFailure? WriteFailure = null)
{
  public EditorDiagnostic? ApplyFallbackLine(int fallbackLineIndex0)
  {
    if (LineIndex0 >= 0)
      return this;

    return this with { LineIndex0 = fallbackLineIndex0 };
  }
}
