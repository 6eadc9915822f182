#region Using Directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Crystals;
using Brivirel.Business.COD;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.Basic;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;
#endregion
namespace Brivirel.ViewModels.Tools.Crystallography
{
	/// <summary>
	/// Runs crystal-source searches and materialises a selected entry, independently of any dialog.
	/// </summary>
	public sealed class CrystalEntrySources
	{
		/// <summary>Rows fetched per search.</summary>
		public const int PageSize = 50;

		private readonly IMyCrystalsDBBusiness myCrystals;
		private readonly ICodDbAccess cod;
		private readonly ICodPhaseStructureFactory codFactory;
		private readonly ICodCifSource cifSource;
		private IAppState appState;

		/// <summary>
		/// Dependencies that are not supplied are resolved from the locator.
		/// </summary>
		public CrystalEntrySources(IMyCrystalsDBBusiness myCrystals = null, ICodDbAccess cod = null,
			ICodPhaseStructureFactory codFactory = null, ICodCifSource cifSource = null)
		{
			this.myCrystals = myCrystals ?? Locator.ConstantContainer.Resolve<IMyCrystalsDBBusiness>();
			this.cod = cod ?? Locator.ConstantContainer.Resolve<ICodDbAccess>();
			this.cifSource = cifSource ?? Locator.ConstantContainer.Resolve<ICodCifSource>();
			this.codFactory = codFactory ?? new CodPhaseStructureFactory(this.cifSource);
		}

		/// <summary>Publishes the application state holding the My Crystals and COD database locations.</summary>
		public void SetAppState(IAppState state)
		{
			appState = state;
		}

		/// <summary>
		/// Searches one source. Digit input is looked up as an entry id; other text is tried against the mineral
		/// name, the chemical name and the formula in turn, and the first query that finds anything wins.
		/// </summary>
		public Task<IReadOnlyList<CrystalEntry>> SearchAsync(CrystalSourceKind kind, string text,
			CancellationToken ct = default)
		{
			return SearchAsync(kind, text, null, ct);
		}

		/// <summary>
		/// Like <see cref="SearchAsync(CrystalSourceKind,string,CancellationToken)">SearchAsync</see>, but restricted
		/// by an additional structured <paramref name="filter"/>. Every query runs inside the filter, and fields the
		/// filter already sets are not searched with the text. A filter alone needs no text at all, and searches with
		/// <see langword="null"/> or empty text.
		/// </summary>
		public async Task<IReadOnlyList<CrystalEntry>> SearchAsync(CrystalSourceKind kind, string text,
			CodQuery filter, CancellationToken ct = default)
		{
			string t = text?.Trim() ?? string.Empty;
			if (t.Length == 0 && filter == null) {
				return Array.Empty<CrystalEntry>();
			}

			// With no text the filter alone is searched once; Limited mutates its argument, so the
			// caller's filter is cloned first and never gets its MaxResults changed.
			IEnumerable<CodQuery> steps = t.Length == 0 ? new[] { Limited(filter.Clone()) } : Queries(t, filter);
			foreach (var query in steps) {
				IReadOnlyList<CrystalEntry> results;
				switch (kind) {
				case CrystalSourceKind.MyCrystals:
					results = await SearchMyCrystalsAsync(query, ct).ConfigureAwait(false);
					break;
				case CrystalSourceKind.Cod:
					results = await SearchCodAsync(query, ct).ConfigureAwait(false);
					break;
				default:
					results = Array.Empty<CrystalEntry>();
					break;
				}
				// Steps run in order and stop at the first non-empty page, so a mineral-name hit
				// hides any chemical-name or formula hits for the same text.
				if (results.Count > 0) {
					return results;
				}
			}
			return Array.Empty<CrystalEntry>();
		}

		/// <summary>
		/// Materialises a selected entry: the crystal written as a cell-and-sites CIF for the import path, plus the
		/// declared density when one is recorded. Returns null when the entry cannot be resolved.
		/// </summary>
		public Task<LoadedCrystal> LoadAsync(CrystalEntry entry, CancellationToken ct = default)
		{
			ArgumentNullException.ThrowIfNull(entry);
			switch (entry.Kind) {
			case CrystalSourceKind.MyCrystals:
				return LoadMyCrystalAsync(entry);
			case CrystalSourceKind.Cod:
				return LoadCodAsync(entry, ct);
			default:
				return Task.FromResult<LoadedCrystal>(null);
			}
		}

		// Digit input is looked up as an entry id on its own, unless the filter already fixes an id. Other text is
		// tried against each field the filter leaves free, and the filter alone is searched when no text query ran.
		private static IEnumerable<CodQuery> Queries(string text, CodQuery filter)
		{
			// Each step gets its own clone, so setting one field never leaks into the next query
			// or into the caller's filter.
			CodQuery BaseFilter() => Limited(filter?.Clone() ?? new CodQuery());

			bool textQueried = false;
			// Only a positive whole number counts as an id; "0", "-5" or a number too large for
			// int fall through to the name and formula queries.
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) && id > 0) {
				// When the filter already fixes an id, the digits are not searched at all, and
				// since textQueried stays false the filter alone runs instead.
				if (filter?.Id == null) {
					CodQuery q = BaseFilter();
					q.Id = id;
					yield return q;
					// An id lookup is the only step for digit input, so a formula or name made
					// only of digits is never searched by text.
					yield break;
				}
			} else {
				if (string.IsNullOrWhiteSpace(filter?.MineralName)) {
					textQueried = true;
					CodQuery q = BaseFilter();
					q.MineralName = text;
					yield return q;
				}
				if (string.IsNullOrWhiteSpace(filter?.ChemName)) {
					textQueried = true;
					CodQuery q = BaseFilter();
					q.ChemName = text;
					yield return q;
				}
				if (string.IsNullOrWhiteSpace(filter?.Formula)) {
					textQueried = true;
					CodQuery q = BaseFilter();
					q.Formula = text;
					yield return q;
				}
			}
			// This covers a filter that already sets mineral name, chemical name and formula, and
			// one that already fixes an id; the text is then ignored and the filter still yields
			// one query.
			if (!textQueried) {
				yield return BaseFilter();
			}
		}

		private static CodQuery Limited(CodQuery query)
		{
			// Keeps the query's own limit equal to the page size passed to SearchPageAsync, so
			// both bound the result at 50 rows.
			query.MaxResults = PageSize;
			return query;
		}

		private async Task<IReadOnlyList<CrystalEntry>> SearchMyCrystalsAsync(CodQuery query, CancellationToken ct)
		{
			if (!EnsureMyCrystals()) {
				return Array.Empty<CrystalEntry>();
			}
			var rows = await Task.Run(() => myCrystals.SearchPageAsync(query, 0, PageSize,
				CrystalSortColumn.Name, false), ct).ConfigureAwait(false);
			var result = new List<CrystalEntry>();
			result.AddRange(rows.Select(r =>
				new CrystalEntry(CrystalSourceKind.MyCrystals, r.DBCrystalId,
					FirstNonEmpty(r.MineralName, r.ChemicalName, r.Code),
					r.ChemicalFormula ?? string.Empty, (r.Database + " " + r.Code).Trim())));
			return result;
		}

		private async Task<IReadOnlyList<CrystalEntry>> SearchCodAsync(CodQuery query, CancellationToken ct)
		{
			if (!EnsureCod()) {
				return Array.Empty<CrystalEntry>();
			}
			var rows = await Task.Run(() => cod.SearchPageAsync(query, 0, PageSize, ct), ct).ConfigureAwait(false);
			var result = new List<CrystalEntry>();
			result.AddRange(rows.Select(r =>
				new CrystalEntry(CrystalSourceKind.Cod, r.File,
					FirstNonEmpty(r.Mineral, r.ChemName, r.CommonName, r.File.ToString(CultureInfo.InvariantCulture)),
					r.Formula ?? string.Empty,
					"COD " + r.File.ToString(CultureInfo.InvariantCulture) + ", " + r.Sg)));
			return result;
		}

		// A My Crystals entry is already a complete crystal with its cell, so the CIF is simply written from it.
		private async Task<LoadedCrystal> LoadMyCrystalAsync(CrystalEntry entry)
		{
			if (!EnsureMyCrystals()) {
				return null;
			}
			DBCrystal crystal = await Task.Run(() => myCrystals.GetDBCrystalComplete(entry.Id)).ConfigureAwait(false);
			if (crystal == null) {
				return null;
			}
			// The density is taken only when the stored CIF declares one; the crystal is still
			// returned without it.
			double? density = CifMethods.TryGetDeclaredDensity(crystal.CIFFile, out double computed)
				? computed : (double?)null;
			return new LoadedCrystal(CifMethods.WriteCellSin(crystal, false), density,
				"My Crystals: " + entry.Title, null);
		}

		// A COD entry is built through the structure factory and written as a cell-and-sites CIF for the import path.
		// When the build falls back, the reason is surfaced as a note.
		private async Task<LoadedCrystal> LoadCodAsync(CrystalEntry entry, CancellationToken ct)
		{
			if (!EnsureCod()) {
				return null;
			}
			CodEntry row = await Task.Run(() => cod.GetByIdAsync(entry.Id, ct), ct).ConfigureAwait(false);
			if (row == null) {
				return null;
			}
			var source = Brivirel.Business.DiffractogramProcessing.CodCrystalStructureBuilder.ToStructureEntry(row);
			if (source == null) {
				return null;
			}
			CodPhaseStructure built = await codFactory.BuildAsync(source, ct).ConfigureAwait(false);
			if (built == null) {
				return null;
			}

			double? density = null;
			// Only a structure rebuilt from the database rows (not the original CIF) fetches the source CIF for its declared density;
			// any other origin leaves the density null.
			if (built.Origin != CodStructureOrigin.OriginalCif && cifSource != null) {
				CodCifResult cif = await cifSource.TryGetAsync(entry.Id, ct).ConfigureAwait(false);
				if (cif.HasText && CifMethods.TryGetDeclaredDensity(cif.CifText, out double computed)) {
					density = computed;
				}
			}

			// A null or empty FallbackReason gives no note; otherwise the note reads "Built from
			// the COD database, not the original CIF: <reason>."
			string note = built.FallbackReason is { Length: > 0 } reason
				? "Built from the COD database, not the original CIF: " + reason + "." : null;
			return new LoadedCrystal(CifMethods.WriteCellSin(built.Crystal, false), density,
				"COD " + entry.Id.ToString(CultureInfo.InvariantCulture) + ": " + entry.Title, note);
		}

		private bool EnsureMyCrystals()
		{
			if (myCrystals == null) {
				return false;
			}
			// The path is set again on every call, so a folder changed in the app state since the
			// last search is picked up; with no folder the service keeps whatever path it had.
			string folder = appState?.FolderMyCrystals;
			if (!string.IsNullOrWhiteSpace(folder)) {
				myCrystals.SetDBFilePath(System.IO.Path.Combine(folder, "MyCrystals.db"));
			}
			return true;
		}

		private bool EnsureCod()
		{
			if (cod == null) {
				return false;
			}
			// The configured file is only applied while the database is unavailable, so a working
			// connection is not switched by a later state change.
			if (!cod.IsDatabaseAvailable()) {
				string path = appState?.FileCODDatabase;
				if (!string.IsNullOrWhiteSpace(path)) {
					cod.SetDbFilePath(path);
				}
			}
			// Checked again after setting the path, because the file named in the app state may
			// itself be missing or unreadable.
			return cod.IsDatabaseAvailable();
		}

		private static string FirstNonEmpty(params string[] values)
		{
			// Blank or whitespace values are skipped; with none left the title is an empty string,
			// never null.
			return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim() ?? string.Empty;
		}
	}
}
