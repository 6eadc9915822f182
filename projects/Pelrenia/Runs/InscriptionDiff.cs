namespace Pelrenia.Runs;

/// <summary>
/// One numeric parameter whose value differs between two edited copies of an
/// inscription. <see cref="DeltaOverEsd"/> is the change in units of the
/// parameter's own esd, so a rerun can say "moved 2.4 sigma" rather than
/// "changed by a lot".
/// </summary>
public sealed record InscriptionValueChange(string Path, double Before, double After, double? DeltaOverEsd)
{
    /// <summary>Signed change in value.</summary>
    public double Delta => After - Before;
}

/// <summary>
/// One named item whose structure differs between the base and the editee.
/// Path is the item's slash path; Label is the short text a summary shows.
/// </summary>
public sealed record InscriptionStructureChange(InscriptionChangeKind Kind, string Path, string Label);

/// <summary>
/// What edit made the editee from the base, in the two currencies a rerun
/// receipt has to speak: numbers that moved, and named items that changed.
/// </summary>
public sealed record InscriptionDiffResult(
    IReadOnlyList<InscriptionValueChange> Values,
    IReadOnlyList<InscriptionStructureChange> Structure)
{
    /// <summary>
    /// How many structure changes a summary names before it turns to counting.
    /// </summary>
    public const int SummaryItems = 4;

    /// <summary>An edit that changed nothing.</summary>
    public bool IsEmpty => Values.Count == 0 && Structure.Count == 0;

    /// <summary>The change in the shape a nag or a receipt wants, or null when
    /// <see cref="IsEmpty"/>. Structure changes lead, value counts follow.</summary>
    public string? Summary
    {
        get
        {
            if (IsEmpty) return null;
            // Shows at most the first four structure labels. With six structure changes and three
            // value changes the summary reads "a; b; c; d; +2 more; 3 values edited".
            var parts = Structure.Take(SummaryItems).Select(s => s.Label).ToList();
            if (Structure.Count > SummaryItems)
                parts.Add(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"+{Structure.Count - SummaryItems} more"));
            // Value changes are only counted here, never named, so structure changes always lead.
            if (Values.Count > 0)
                parts.Add(Values.Count == 1 ? "1 value edited" : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{Values.Count} values edited"));
            return string.Join("; ", parts);
        }
    }

    /// <summary>True when an added, removed or renamed structure change names a
    /// Phase key, matched on the last segment of its path.</summary>
    public bool ChangesPhaseSet => Structure.Any(c =>
        c.Kind is InscriptionChangeKind.Added or InscriptionChangeKind.Removed
        && IsPhaseKey(c.Path[(c.Path.LastIndexOf('/') + 1)..]));

    /// <summary>
    /// Matches "Phase", "Phase[..." and "Phase(..." in any case, but not longer keys such as
    /// "Phases".
    /// </summary>
    private static bool IsPhaseKey(string key) =>
        string.Equals(key, "Phase", StringComparison.OrdinalIgnoreCase)
        || key.StartsWith("Phase[", StringComparison.OrdinalIgnoreCase)
        || key.StartsWith("Phase(", StringComparison.OrdinalIgnoreCase);
}
