namespace Brivirel.ViewModels.DiffractogramProcessing;

using BaseLibrary.DependencyInjection;
using Brivirel.Business.Crystals;
using Brivirel.Business.DiffractogramProcessing;
using CodCrystalStructureBuilder = Brivirel.Business.DiffractogramProcessing.CodCrystalStructureBuilder;
using Brivirel.Business.COD;
using Brivirel.Models.DiffractogramProcessing;
using global::Pelrenia.CIF;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Resolves a peak search-match phase into a <see cref="DBCrystal"/>: the local database through
/// <see cref="IMyCrystalsDBBusiness"/>, COD through <see cref="ICodPhaseStructureFactory"/>.
/// </summary>
public sealed class PhaseStructureResolver
    {
        private readonly IMyCrystalsDBBusiness? myCrystals;
        private readonly ICodDbAccess? cod;
        private readonly Action ensureCodDatabasePath;
        private readonly ICodPhaseStructureFactory phases;

        public PhaseStructureResolver(IMyCrystalsDBBusiness? myCrystals, ICodDbAccess? cod,
            Action ensureCodDatabasePath, ICodPhaseStructureFactory? phases = null)
        {
            this.myCrystals = myCrystals;
            this.cod = cod;
            // Only this delegate is required; the two database accessors may be null and then make
            // their lookups return null.
            this.ensureCodDatabasePath = ensureCodDatabasePath
                ?? throw new ArgumentNullException(nameof(ensureCodDatabasePath));
            // When no factory is passed, one is built over the CIF source resolved from the
            // constant container at construction time.
            this.phases = phases ?? new CodPhaseStructureFactory(Locator.ConstantContainer.Resolve<ICodCifSource>());
        }

        /// <summary>A resolved phase structure, paired with how it was obtained (for diagnostics).</summary>
        public sealed record PhaseStructure(DBCrystal Crystal, CodStructureOrigin Origin, string? FallbackReason)
        {
            /// <summary>CIF sub-policy outcome (<see cref="CodCifOutcome"/>), null outside the CIF path.</summary>
            public CodCifOutcome? CifOutcome { get; init; }
        }

        /// <summary>
        /// Resolves a phase: local database phases go to the database crystal; COD phases are looked up
        /// by entry id and built through the phase structure factory.
        /// </summary>
        public async Task<PhaseStructure?> GetWithOriginAsync(SearchMatchPhase phase, CancellationToken ct)
        {
            // Local phases never reach the COD path, so the path delegate is not invoked for them.
            if (phase.Source == SearchMatchSource.MyCrystals)
            {
                return await GetFromMyCrystalsAsync(phase, ct).ConfigureAwait(false);
            }

            var entry = await GetCodEntryAsync(phase, ct).ConfigureAwait(false);
            if (entry is null) return null;

            var resolved = await phases.BuildAsync(entry, ct).ConfigureAwait(false);
            // The factory result is copied into this resolver's own record, with the CIF outcome
            // carried over through its init property.
            var named = resolved is null ? null : new PhaseStructure(resolved.Crystal, resolved.Origin, resolved.FallbackReason)
            {
                CifOutcome = resolved.CifOutcome
            };
            return named;
        }

        /// <summary>
        /// Resolves a phase for the preliminary estimate: COD first builds the structure from the database
        /// entry and only falls back to <see cref="ICodPhaseStructureFactory.BuildAsync"/> when that yields nothing.
        /// Local database phases as in <see cref="GetWithOriginAsync"/>.
        /// </summary>
        public async Task<PhaseStructure?> GetPreliminaryAsync(SearchMatchPhase phase, CancellationToken ct)
        {
            if (phase.Source == SearchMatchSource.MyCrystals)
            {
                return await GetFromMyCrystalsAsync(phase, ct).ConfigureAwait(false);
            }

            var entry = await GetCodEntryAsync(phase, ct).ConfigureAwait(false);
            if (entry is null) return null;

            // The database-entry build runs synchronously and without the token; only the fallback
            // build can observe cancellation.
            var structure = phases.BuildFromDatabase(entry);
            if (structure is null)
            {
                // Fallback: no structure from the database entry, build it the full way.
                structure = await phases.BuildAsync(entry, ct).ConfigureAwait(false);
            }
            return structure is null ? null : new PhaseStructure(structure.Crystal, structure.Origin, structure.FallbackReason)
            {
                CifOutcome = structure.CifOutcome
            };
        }

        private async Task<PhaseStructure?> GetFromMyCrystalsAsync(SearchMatchPhase phase, CancellationToken ct)
        {
            // A resolver built without the local database yields null for local phases instead of
            // throwing.
            if (myCrystals is null) return null;
            // Checked before the local lookup because that call takes no cancellation token.
            ct.ThrowIfCancellationRequested();
            var crystal = await myCrystals.GetDBCrystalComplete(phase.EntryId).ConfigureAwait(false);
            // Local crystals carry no fallback reason and no CIF outcome.
            return crystal is null ? null : new PhaseStructure(crystal, CodStructureOrigin.OriginalCif, null);
        }

        /// <summary>
        /// The phase's lines as a search gives them: the COD entry's peaks, or the reflections of the My
        /// Crystals entry. None when the entry is not found.
        /// </summary>
        public async Task<IReadOnlyList<SearchMatchLine>> GetLinesAsync(SearchMatchPhase phase, CancellationToken ct)
        {
            if (phase.Source == SearchMatchSource.MyCrystals)
            {
                var crystal = myCrystals is null ? null : await myCrystals.GetDBCrystalComplete(phase.EntryId).ConfigureAwait(false);
                return crystal is null ? Array.Empty<SearchMatchLine>() : SearchMatchService.MyCrystalLines(crystal);
            }

            ensureCodDatabasePath();
            var entry = cod is null ? null : await cod.GetByIdAsync(phase.EntryId, ct).ConfigureAwait(false);
            return entry is null ? Array.Empty<SearchMatchLine>() : SearchMatchService.UnpackCodLines(entry.Peaks, entry.PeakFormatVersion);
        }

        // Resolves the COD match entry from the COD database by entry id.
        private async Task<CodStructureEntry?> GetCodEntryAsync(SearchMatchPhase phase, CancellationToken ct)
        {
            // Runs before the null check on the COD accessor, so the database path is set up even
            // when that accessor is absent and the call then returns null.
            ensureCodDatabasePath();
            if (cod is null) return null;
            ct.ThrowIfCancellationRequested();
            var codEntry = await cod.GetByIdAsync(phase.EntryId, ct).ConfigureAwait(false);
            return codEntry is null ? null : CodCrystalStructureBuilder.ToStructureEntry(codEntry);
        }

        /// <summary>Sets the isotropic displacement of every atom and clears the anisotropic ones.</summary>
        public static void SetUisoAll(DBCrystallographic cryst, double uiso)
        {
            // An atom-less crystal is left unchanged.
            if (cryst.DBAtoms == null) return;
            foreach (var atom in cryst.DBAtoms)
            {
                atom.Uiso = uiso;
                // Clears all six anisotropic components so the single isotropic value is the only
                // displacement left on each atom.
                atom.U11 = atom.U22 = atom.U33 = atom.U12 = atom.U13 = atom.U23 = null;
            }
        }
    }
