using System;

namespace Pelrenia.Telchar;

/// <summary>
/// A progress line: the phase (level 1) or the step currently unfolding inside it
/// (level 2), with an optional timing. The console renders it with its display indent.
/// </summary>
public sealed record TelcharMessage
{
    const string Indent1 = "    ";
    const string Indent2 = "        ";

    /// <summary>1, 2, or 0 (verbatim).</summary>
    public int Level { get; init; }

    /// <summary>Working step tag, or empty for unclassified lines.</summary>
    public string Step { get; init; } = string.Empty;

    /// <summary>The message body.</summary>
    public string Detail { get; init; } = string.Empty;

    /// <summary>Whether the line is charged with an elapsed time.</summary>
    public bool Timed { get; init; }

    /// <summary>Interval the caller measured; null for lines without a clock.</summary>
    public double? ElapsedSeconds { get; init; }

    /// <summary>Verbatim line: no tag and no time.</summary>
    public bool Raw { get; init; }

    /// <summary>Shown only in the verbose log.</summary>
    public bool Verbose { get; init; }

    /// <summary>A minor note, rendered muted.</summary>
    public bool Soft { get; init; }

    /// <summary>A line to stand out.</summary>
    public bool Important { get; init; }

    /// <summary>A step about one single parameter.</summary>
    public bool Individual { get; init; }

    /// <summary>Whether the console keeps the '=' of the detail as written.</summary>
    public bool PreserveEquals { get; init; } = true;

    public static TelcharMessage Phase(string step, string detail, bool timed = false, bool verbose = false, bool soft = false, bool important = false)
        => new() { Level = 1, Step = step, Detail = detail, Timed = timed, Verbose = verbose, Soft = soft, Important = important };

    public static TelcharMessage Step2(string step, string detail, bool timed = false, bool soft = false, bool important = false, bool individual = false, bool preserveEquals = true)
        => new() { Level = 2, Step = step, Detail = detail, Timed = timed, Soft = soft, Important = important, Individual = individual, PreserveEquals = preserveEquals };

    /// <summary>A verbatim line such as the iteration divider or the closing cycle verdict.</summary>
    public static TelcharMessage Verbatim(string text)
        => new() { Raw = true, Detail = text };

    public override string ToString()
    {
        // Levels 0 and below get no indent, and every level above 1 gets the deeper indent.
        string indent = Level <= 0 ? string.Empty : Level == 1 ? Indent1 : Indent2;
        // A raw line ignores Step and ElapsedSeconds but is still indented by Level, which
        // Verbatim leaves at 0.
        if(Raw)
        {
            return indent + Detail; // no tag, no time
        }

        // With no step, the detail stands alone without an empty tag.
        string tag = string.IsNullOrEmpty(Step) ? Detail : "[" + Step + "] " + Detail;
        // Only ElapsedSeconds prints a time; Timed is not read here. It uses three invariant
        // decimals, so 1.23456 gives " [1.235s]".
        string time = ElapsedSeconds is double seconds ? FormattableString.Invariant($" [{seconds:0.000}s]") : string.Empty;
        return indent + tag + time;
    }
}
