using System;

namespace Pelrenia.Workspace;

/// <summary>
/// How entries are named on disk: a letter for what the entry is, then a 10-digit number,
/// 11 characters in all. A code is only ever minted from a <see cref="LibraryEntryKind"/>.
/// </summary>
public static class LibraryCodes
{
    /// <summary>
    /// Every code this fixes is this many characters: the letter, plus the digits.
    /// </summary>
    public const int Length = 11;

    /// <summary>The one-letter prefix a new entry of this kind is minted with.</summary>
    public static char Prefix(LibraryEntryKind kind) => kind switch
    {
        LibraryEntryKind.Project => 'P',
        LibraryEntryKind.Experiment => 'E',
        LibraryEntryKind.Work => 'W',
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
    };

    /// <summary>
    /// True for anything shaped like one of these codes, whichever kind it is: the right
    /// length, and one of the known leading letters.
    /// </summary>
    public static bool Verify(string code)
    {
        // Null, blank or wrong-length input is rejected before code[0] is read, so the indexer
        // never throws.
        if (string.IsNullOrWhiteSpace(code) || code.Length != Length)
            return false;

        // Wider than Prefix: 'D', 'R', 'S' and '_' pass though no kind mints them, and the ten
        // characters after the letter are not checked at all.
        return code[0] switch
        {
            'P' or 'E' or 'W' or 'D' or 'R' or 'S' or '_' => true,
            _ => false,
        };
    }

    /// <summary>
    /// <see cref="Verify"/>, and the prefix is the one this kind mints — so a Work's code can't
    /// be tested as a Project's.
    /// </summary>
    public static bool IsCodeOf(LibraryEntryKind kind, string code)
        => Verify(code) && code[0] == Prefix(kind);
}
