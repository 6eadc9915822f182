/*
 * Splices analysis text into an engine report after its first Chi² line, or after the Corrected
 * esd line that follows it; when there is no Chi² line, it appends the analysis after a CRLF.
 */
using System;
using System.Linq;

namespace Brivirel.ViewModels.Results;

/// <summary>Rebuilds the engine reports so the analysis appears inside the engine's own layout,
/// right after its statistics lines.</summary>
public sealed class ResultsTextComposer : IResultsTextComposer
{
    /// <inheritdoc/>
    public string Compose(string engineText, string analysisText)
    {
        ArgumentNullException.ThrowIfNull(engineText);
        ArgumentNullException.ThrowIfNull(analysisText);

        string[] lines = engineText.Split('\n');
        int statistics = Array.FindIndex(lines, l => l.TrimStart().StartsWith("Chi²:", StringComparison.Ordinal));
        if (statistics < 0)
            return engineText + "\r\n" + analysisText;

        int insert = statistics;
        // The esd line is used only when at least one more element follows it.
        if (statistics + 2 < lines.Length
            && lines[statistics + 1].TrimStart().StartsWith("Corrected esd:", StringComparison.Ordinal))
            insert = statistics + 1;

        // Splitting on '\n' leaves '\r' on CRLF lines, so the inserted block copies the report's
        // own line ending.
        string separator = lines[insert].EndsWith('\r') ? "\r\n" : "\n";
        string inserted = analysisText.Replace("\r\n", "\n").TrimEnd('\n').Replace("\n", separator);

        string head = string.Join('\n', lines, 0, insert + 1);
        string tail = string.Join('\n', lines, insert + 1, lines.Length - insert - 1);
        // For example, lines "A\r", "Chi²: 1\r", "B" give "A\r\nChi²: 1\r\n", then the analysis,
        // then "\r\nB".
        return head + "\n" + inserted + separator + tail;
    }
}
