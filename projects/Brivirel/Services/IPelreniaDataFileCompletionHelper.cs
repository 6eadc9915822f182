/*
 * Declares caret-based queries on raw text: one tests a position and reports quote state, the
 * other filters a list of file names.
 */
namespace Brivirel.Services;

public interface IPelreniaDataFileCompletionHelper
{
    bool IsCaretAtNewFilePosition(string text, int caretOffset, out bool insideOpenQuote);

    System.Collections.Generic.IReadOnlyList<string> ExcludeFilesAlreadyOnLine(string text, int caretOffset,
        System.Collections.Generic.IReadOnlyList<string> fileNames);
}
