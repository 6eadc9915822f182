namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Which newly available site a previous display-set checkbox is to be switched on for
/// (ADR A5 amended). Identity is found where it is still visible: a site whose stable
/// <see cref="PolyhedronSite.Label"/> was saved keeps it, as does one legacy-labelled
/// after a bare output, and, when the center's atom type cannot say, one whose
/// <see cref="PolyhedronSite.CompositionShape"/> was the only one saved.
/// </summary>
internal static class PolyhedronSiteMatch
{
    /// <summary>
    /// The saved name chosen for the new site, or <see langword="null"/> when none is
    /// identifiable.
    /// </summary>
    public static string? Find(PolyhedronSiteOption                 site,
                               IReadOnlyList<PolyhedronSiteOption>   sites,
                               IReadOnlyCollection<string>           saved)
    {
        ArgumentNullException.ThrowIfNull(site);
        ArgumentNullException.ThrowIfNull(sites);
        ArgumentNullException.ThrowIfNull(saved);

        // An exact stable label saved earlier wins over every weaker match.
        if (saved.Contains(site.Label, StringComparer.Ordinal))
            return site.Label;

        // The legacy label is trusted only when it picks out exactly one current site; a legacy
        // label shared by two sites would switch both on from one saved entry.
        if (sites.Count(s => string.Equals(s.LegacyLabel, site.LegacyLabel, StringComparison.Ordinal)) == 1
            && saved.Contains(site.LegacyLabel, StringComparer.Ordinal))
            return site.LegacyLabel;

        // Composition matching needs a shape, and one that is unique among the current sites, for
        // the same reason.
        if (site.CompositionShape is not { } shape
            || sites.Count(s => string.Equals(s.CompositionShape, shape, StringComparison.Ordinal)) != 1)
            return null;

        // The saved side must also be unambiguous: two saved names of the same shape give null
        // rather than a guess.
        var match = saved
                    .Where(n => string.Equals(SiteDisplayName.Shape(n), shape, StringComparison.Ordinal))
                    .ToArray();
        return match.Length == 1 ? match[0] : null;
    }
}
