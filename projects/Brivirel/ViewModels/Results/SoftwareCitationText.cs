using System;
using Pelrenia.Citation;

namespace Brivirel.ViewModels.Results;

/// <summary>Builds the software-details block of a fit report from the version stamp. Testable without a UI.</summary>
static class SoftwareCitationText
{
  /// <summary>
  /// The software block citing the versions the fit ran with, or <c>null</c> before a project has generated its stamp
  /// in this folder.
  /// </summary>
  internal static string? Build(ISoftwareCitation citation, string? folder, string newLine)
  {
    var lines = Lines(citation, folder);

    return lines.Length == 0
      ? null
      : "Software (cite the version used)" + newLine + string.Join(newLine, lines);
  }

  /// <summary>
  /// The citation lines of exactly Brivirel and Pelrenia, in that order, as the fit ran with; empty before a project has
  /// generated its stamp in this folder.
  /// </summary>
  internal static string[] Lines(ISoftwareCitation citation, string? folder)
  {
    ArgumentNullException.ThrowIfNull(citation);

    var record = citation.TryRead(folder);

    return record is null
      ? []
      : [citation.Apa(record, record.Brivirel, false), citation.Apa(record, record.Pelrenia, false)];
  }

  /// <summary>
  /// <paramref name="text"/> with its trailing line breaks replaced by a blank line, the block and a closing line
  /// break, or <paramref name="text"/> unchanged when the block is absent.
  /// </summary>
  internal static string Append(string text, ISoftwareCitation citation, string? folder)
  {
    ArgumentNullException.ThrowIfNull(text);

    // The block uses the text's own line endings: CRLF if it appears anywhere, otherwise LF.
    var newLine = text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
    var block = Build(citation, folder, newLine);

    if (block is null)
    {
      return text;
    }

    // Trailing CR/LF are stripped so exactly one blank line comes before the block, however the
    // report ended.
    var trimmed = text.TrimEnd(['\r', '\n']);

    return trimmed + newLine + newLine + block + newLine;
  }
}
