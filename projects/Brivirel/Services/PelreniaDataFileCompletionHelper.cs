using Pelrenia.ProcessCodeBasic;
using Pelrenia.Objects;

namespace Brivirel.Services;

/// <summary>
/// Editor-local helpers for caret location, quote state, and filtering already-present file-name
/// literals when Data or BackgroundFile are completed.
/// </summary>
/// <param name="pelreniaTextServices">
/// Pelrenia text services used for line and comment scanning; must not be null.
/// </param>
public class PelreniaDataFileCompletionHelper(IPelreniaTextServices pelreniaTextServices) : IPelreniaDataFileCompletionHelper
{
   /// <summary>
   /// Fails at construction on a null argument; the process text services are captured once and
   /// reused for every call.
   /// </summary>
   private readonly IProcessTextServices _pts =
      (pelreniaTextServices ?? throw new ArgumentNullException(nameof(pelreniaTextServices))).ProcessTextServices;

   /// <summary>
   /// Determines whether the caret is on the empty remainder of the current line after optional
   /// leading whitespace, which is the expected situation when completing a new file-name literal.
   /// </summary>
   /// <param name="text">Full document text.</param>
   /// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
   /// <param name="insideOpenQuote">
   /// True when an odd number of code-level double-quote characters precede the caret on the line,
   /// meaning the caret is inside an unclosed string literal.
   /// </param>
   /// <returns>True when the caret is at a new value position on the current line.</returns>
   public bool IsCaretAtNewFilePosition(string text, int caretOffset, out bool insideOpenQuote)
   {
      insideOpenQuote = false;
      // Unlike the static helpers, an empty text or an out-of-range caret gives false instead of
      // throwing.
      if (string.IsNullOrEmpty(text) || caretOffset < 0 || caretOffset > text.Length) return false;

      int lineStart = caretOffset;
      if (lineStart > 0 && !_pts.IsEndLineChar(text[Math.Min(lineStart - 1, text.Length - 1)]))
      {
         // At the end of the text the caret is one past the last index, so the line-start scan
         // begins at the last character.
         int lineStartRef = lineStart >= text.Length ? text.Length - 1 : lineStart;
         _pts.GoStartLine(ref text, ref lineStartRef);
         lineStart = lineStartRef;
      }

      int lineEnd = lineStart;
      while (lineEnd < text.Length && !_pts.IsEndLineChar(text[lineEnd])) lineEnd++;

      // Any non-whitespace after the caret on the same line means the caret is not at a new value
      // position.
      for (int i = caretOffset; i < lineEnd; i++)
      {
         if (!_pts.IsWhiteSpace(text[i])) return false;
      }

      int quoteCount = 0;
      for (int i = lineStart; i < caretOffset; i++)
      {
         // Quotes inside comments are not counted. An odd count means an unclosed literal: Data
         // "a.dat" "b has three quotes.
         if (text[i] == '"' && !_pts.IsInComment(ref text, i)) quoteCount++;
      }
      insideOpenQuote = quoteCount % 2 != 0;
      return true;
   }

   /// <summary>
   /// Removes file-name strings that already appear as quoted values on the current line from a
   /// completion list so the same file cannot be added twice via autocompletion.
   /// </summary>
   /// <param name="text">Full document text.</param>
   /// <param name="caretOffset">Caret offset on the line being edited.</param>
   /// <param name="fileNames">Candidate file names from the project and disk queries.</param>
   /// <returns>File names that are not already present on the current line.</returns>
   public IReadOnlyList<string> ExcludeFilesAlreadyOnLine(string text, int caretOffset, IReadOnlyList<string> fileNames)
   {
      ArgumentNullException.ThrowIfNull(fileNames);
      if (fileNames.Count == 0 || string.IsNullOrEmpty(text)) return fileNames;

      // The caret is not range-checked here, so this call throws when it lies outside the text.
      IReadOnlyList<string> present = PelreniaCodeCompletionContextHelper.GetCurrentLineReferencedFileNames(
         text,
         caretOffset);
      if (present.Count == 0) return fileNames;

      // The match is ordinal and ignores case, so "A.DAT" on the line also removes "a.dat" from
      // the candidates.
      HashSet<string> presentSet = new(present, StringComparer.OrdinalIgnoreCase);
      return fileNames.Where(name => !presentSet.Contains(name)).ToArray();
   }
}
