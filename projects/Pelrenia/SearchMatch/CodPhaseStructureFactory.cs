using Pelrenia.CIF;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Makes a COD phase structure — the default <see cref="ICodPhaseStructureFactory"/>.
///
/// Priority, most authoritative first:
/// <list type="number">
/// <item><description>the CIF held behind the entry's identifier — the file itself;</description></item>
/// <item><description>the export's inline atom listing — the quantised structure in the database;</description></item>
/// </list>
/// and <c>null</c> when neither yields a structure.
/// </summary>
public sealed class CodPhaseStructureFactory : ICodPhaseStructureFactory
{
    private readonly ICodCifSource? cifSource;

    public CodPhaseStructureFactory(ICodCifSource? cifSource = null)
    {
        this.cifSource = cifSource;
    }

    /// <summary>
    /// Builds the phase from the database entry alone, without consulting the CIF source.
    /// </summary>
    public Pelrenia.SearchMatch.Contracts.CodPhaseStructure? BuildFromDatabase(CodStructureEntry entry)
    {
        if (entry is null)
        {
            return null;
        }

        DBCrystal? built = CodCrystalStructureBuilder.Build(entry);
        return built is null ? null : new Pelrenia.SearchMatch.Contracts.CodPhaseStructure(built, CodStructureOrigin.DatabaseByChoice);
    }

    public async Task<Pelrenia.SearchMatch.Contracts.CodPhaseStructure?> BuildAsync(
        CodStructureEntry entry,
        CancellationToken cancellationToken = default)
    {
        if (entry is null)
        {
            return null;
        }

        (DBCrystal? cif, string why, CodCifOutcome? cifOutcome) =
            await TryBuildFromCifAsync(entry, cancellationToken).ConfigureAwait(false);
        // A usable CIF always wins. The database listing is built only when the CIF path returns
        // nothing.
        if (cif is not null)
        {
            return new Pelrenia.SearchMatch.Contracts.CodPhaseStructure(cif, CodStructureOrigin.OriginalCif);
        }

        // The reason the CIF path came up empty travels with the database structure.
        DBCrystal? built = CodCrystalStructureBuilder.Build(entry);
        // The outcome is kept only on the fallback, so the caller can tell a timeout from a
        // missing file when it explains the fallback.
        if (built is not null)
        {
            return new Pelrenia.SearchMatch.Contracts.CodPhaseStructure(built, CodStructureOrigin.QuantisedDatabase, why)
            {
                CifOutcome = cifOutcome
            };
        }

        return null;
    }

    /// <summary>
    /// Source CIF, when there is one to take: a COD number to ask about, a source that
    /// delivered text, and text the parser accepts. The database identity of the entry is
    /// stamped onto the parsed crystal.
    /// </summary>
    /// <returns>
    /// The crystal, and on failure a lowercase reason the caller may show the user
    /// ( "the entry has no COD number", "the CIF could not be read" , … ) and the typed outcome
    /// of the attempt when one was made (<c>null</c> before any attempt: no source, no id).
    /// </returns>
    private async Task<(DBCrystal? Crystal, string Why, CodCifOutcome? Outcome)> TryBuildFromCifAsync(
        CodStructureEntry entry,
        CancellationToken ct)
    {
        if (cifSource is null)
        {
            return (null, CodFallbackNotice.NoSourceConfigured, null);
        }

        // Ids of zero or below cannot be looked up, so the source is never asked. No outcome is
        // returned because no attempt was made.
        if (entry.File <= 0)
        {
            return (null, "the entry has no COD number", null);
        }

        CodCifResult fetched = await cifSource.TryGetAsync(entry.File, ct).ConfigureAwait(false);
        // When no text arrives, the source's own outcome is turned into the user-facing cause and
        // passed on unchanged.
        if (!fetched.HasText)
        {
            return (null, CodFallbackNotice.Reason(fetched.Outcome), fetched.Outcome);
        }

        List<DBCrystal> crystals = new();
        // Every exception from the parser is absorbed here. A malformed CIF must degrade to the
        // database structure instead of aborting the build.
        try
        {
            CifMethods.GetCrystalInfoFromCIF(fetched.CifText!, crystals);
        }
        catch (Exception)
        {
            // Any parse failure falls back to the database structure.
            return (null, Unreadable(entry.File), fetched.Outcome);
        }

        // Parsing can succeed yet yield no crystal, or a first crystal with no atoms. Both cases
        // are treated like a parse failure, and only the first data block is ever used.
        if (crystals.Count == 0)
        {
            return (null, Unreadable(entry.File), fetched.Outcome);
        }

        DBCrystal crystal = crystals[0];
        if (crystal.DBCrystallographic?.DBAtoms is not { Count: > 0 })
        {
            return (null, Unreadable(entry.File), fetched.Outcome);
        }

        // The parsed CIF's own identifiers are overwritten with the entry's database identity, so
        // both origins report the same id.
        StampDatabaseIdentity(crystal, entry);
        return (crystal, string.Empty, fetched.Outcome);
    }

    /// <summary>
    /// Drops the source's copy of the unusable text and returns the matching reason.
    /// </summary>
    private string Unreadable(int codId)
    {
        // Invalidating the source's copy means a later request fetches the text again rather than
        // reusing the rejected text.
        cifSource?.Invalidate(codId);
        return CodFallbackNotice.UnreadableCif;
    }

    private static void StampDatabaseIdentity(DBCrystal crystal, CodStructureEntry entry)
    {
        // Identity fields are always replaced. The descriptive names are filled only where the CIF
        // left them null, so names the CIF supplied are kept.
        crystal.Database = string.IsNullOrWhiteSpace(entry.DataBase) ? "COD" : entry.DataBase!;
        crystal.DataBaseCode = entry.File.ToString(System.Globalization.CultureInfo.InvariantCulture);
        crystal.DBCrystalId = entry.File;
        crystal.MineralName ??= entry.Mineral;
        crystal.ChemicalName ??= entry.ChemName ?? entry.CommonName;
        crystal.ChemicalFormula ??= entry.Formula;
    }
}
