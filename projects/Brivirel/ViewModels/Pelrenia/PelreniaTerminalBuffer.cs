/*
 * Keeps a bounded terminal text log and counts its lines by '\n'. Append first trims old lines to
 * about half of MaxLines once the count has passed it, adds a marker line, and then returns a full
 * Reset instead of just the new piece. Reset replaces the text and recounts.
 */
using System;

namespace Brivirel.ViewModels.Pelrenia;

public sealed class PelreniaTerminalBuffer
{
    public const int DefaultMaxLines = 500;
    private const string TruncatedMarker = "... TRUNCATED ...";

    private readonly int maxLines;
    private string text = string.Empty;
    /// <summary>
    /// Empty text counts as one line, and each '\n' adds one more.
    /// </summary>
    private int lineCount = 1;

    public PelreniaTerminalBuffer(int maxLines = DefaultMaxLines)
    {
        // Clamped to 2 so that maxLines / 2 still keeps at least one line.
        if (maxLines < 2)
        {
            maxLines = 2;
        }

        this.maxLines = maxLines;
    }

    public int MaxLines => maxLines;

    public string Text => text;

    public bool HasContent => text.Length > 0;

    public TerminalWrite Append(string? appended)
    {
        if (string.IsNullOrEmpty(appended))
        {
            return TerminalWrite.Append(string.Empty);
        }

        bool truncated = false;
        // This is checked before adding, so the text can exceed MaxLines until the next non-empty
        // Append. For example, 501 lines with a limit of 500 drops 251, leaving 250 plus the
        // marker, 251.
        if (lineCount > maxLines)
        {
            int dropCount = lineCount - maxLines / 2;
            DropLeadingLines(dropCount);
            text = TruncatedMarker + Environment.NewLine + text;
            lineCount = lineCount - dropCount + 1;
            truncated = true;
        }

        text += appended;
        lineCount += CountNewLines(appended);

        if (!truncated)
        {
            return TerminalWrite.Append(appended);
        }

        return TerminalWrite.Reset(text);
    }

    public TerminalWrite Reset(string? newText)
    {
        text = newText ?? string.Empty;
        lineCount = 1 + CountNewLines(text);
        return TerminalWrite.Reset(text);
    }

    private void DropLeadingLines(int lines)
    {
        int index = 0;
        for (int i = 0; i < lines && index < text.Length; i++)
        {
            int newLine = text.IndexOf('\n', index);
            if (newLine < 0)
            {
                // If there are fewer newlines than requested, all of the text is dropped.
                index = text.Length;
                break;
            }
            index = newLine + 1;
        }

        text = text.Substring(index);
    }

    private static int CountNewLines(string value)
    {
        int n = 0;
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '\n')
            {
                n++;
            }
        }
        return n;
    }
}
