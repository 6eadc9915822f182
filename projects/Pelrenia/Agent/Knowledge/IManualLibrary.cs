namespace Pelrenia.Agent.Knowledge;

// === MANUAL LIBRARY (the knowledge tools' independent layer; both consumers -- the tools and
// Layer 2 of Object Help -- go through it rather than generating reference again) ===

/// <summary>
/// Read access to the sbi_manual library: lean entries drawn from the content-reference chapter
/// of every host's manual, with LaTeX already handled at extraction time (the runtime parses
/// it at seed), plus the manual's own section outline for the structure tools.
/// </summary>
public interface IManualLibrary
{
    /// <summary>The manual version these entries were extracted from (manual.json version).</summary>
    string Version { get; }

    /// <summary>Number of entries the library holds.</summary>
    int EntryCount { get; }

    /// <summary>
    /// The manual entry for <paramref name="objectClass"/>, or null. Case-insensitive, with a
    /// leading '%' tolerated (the "%m" sigil convention); in the library the sigil is optional
    /// (it appears only for String methods, per spec).
    /// </summary>
    ManualEntry? FindEntry(string objectClass);

    /// <summary>Every section of the source manual, in document order (for the Structure tools).</summary>
    IReadOnlyList<ManualSectionHeading> Sections { get; }

    /// <summary>The section with this number (e.g. "10.4") or title; ManualReadSection's lookup.</summary>
    ManualSection? FindSection(string numberOrTitle);

    /// <summary>The direct child subsections of the section with this number, in reading order.</summary>
    IReadOnlyList<ManualSectionHeading> Children(string number);
}
