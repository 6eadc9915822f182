/*
 * Finds the smallest edit turning old text into new text by trimming their shared prefix and
 * suffix, then returns the window's start, the old characters it covers and their replacement,
 * never splitting a CRLF pair at either edge.
 */
using System;

namespace Brivirel.Models.Basic;

/// <summary>
/// Minimal edit for a model inscription rewrite: the small changed window calculated from the old and new text.
/// </summary>
public static class ModelEditSpan
{
    public static (int Start, int OldLength, string NewText) Compute(string oldText, string newText)
    {
        ArgumentNullException.ThrowIfNull(oldText);
        ArgumentNullException.ThrowIfNull(newText);

        var min = Math.Min(oldText.Length, newText.Length);
        var head = 0;
        while (head < min && oldText[head] == newText[head])
        {
            head++;
        }

        // Example: old "a\r\n" and new "a\rx" share two characters, so head drops from 2 to 1 and
        // the window starts at the CR.
        if (head > 0
            && head < oldText.Length
            && oldText[head - 1] == '\r'
            && oldText[head] == '\n')
        {
            head--;
        }

        var tail = 0;
        // Capping at min - head keeps the suffix from overlapping the prefix.
        while (tail < min - head
               && oldText[oldText.Length - 1 - tail] == newText[newText.Length - 1 - tail])
        {
            tail++;
        }

        var tailStart = oldText.Length - tail;
        if (tail > 0 && tailStart > 0 && oldText[tailStart - 1] == '\r' && oldText[tailStart] == '\n')
        {
            tail--;
        }

        var start = head;
        var oldLength = oldText.Length - head - tail;
        var replacement = newText.Substring(head, newText.Length - head - tail);
        return (start, oldLength, replacement);
    }
}
