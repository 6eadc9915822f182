using Brivirel.Business.Crystals;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Brivirel.ViewModels.Crystals;
using CrystalToShow = Brivirel.ViewModels.Crystals.CrystalToShow; // the view-model crystal (ITrackedCrystal), not Brivirel.Models.Crystals.CrystalToShow
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// The big, virtual collection of ALL remote COD crystals matching a query: only the pages the
    /// user actually scrolls to are fetched, each row wrapped as a <see cref="CrystalToShow"/>.
    /// Sorting is server-side (the COD DB columns), fixed per instance.
    /// </summary>
    public sealed class VirtualCrystalCollection : VirtualPagedCollection<CrystalToShow>
    {
        private readonly ICrystalsDBBusiness _db;
        private readonly CodQuery _query;
        private readonly CrystalSortColumn _sort;
        private readonly bool _descending;
        private readonly BaseLibrary.IUIThreadServices _ui;
        private readonly global::Pelrenia.CIF.ICrystalServices _crystalServices;

        public VirtualCrystalCollection(ICrystalsDBBusiness db, CodQuery query, CrystalSortColumn sort,
                                        bool descending, BaseLibrary.IUIThreadServices ui,
                                        global::Pelrenia.CIF.ICrystalServices crystalServices, long totalCount)
            : base(CreatePlaceholder(crystalServices, ui), ui, totalCount)
        {
            // The placeholder was already built from crystalServices and ui before these checks
            // run, so a null there may fail inside the base call first.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _query = query ?? throw new ArgumentNullException(nameof(query));
            _ui = ui ?? throw new ArgumentNullException(nameof(ui));
            _crystalServices = crystalServices ?? throw new ArgumentNullException(nameof(crystalServices));
            // Sort column and direction are captured once; a different order needs a new
            // collection.
            _sort = sort;
            _descending = descending;
        }

        /// <remarks>
        /// The non-null placeholder handed to <see cref="VirtualPagedCollection{TItem}"/>: a
        /// <see cref="CrystalToShow"/> of one zero-valued row.
        /// </remarks>
        private static CrystalToShow CreatePlaceholder(global::Pelrenia.CIF.ICrystalServices crystalServices, BaseLibrary.IUIThreadServices ui)
        {
            // Carrier only — pages arrive via FetchPageAsync. A CrystalToShow of one
            // default row (Id 0).
            return new CrystalToShow(new[] { new DBCrystalToShowInList(0, string.Empty, string.Empty, default(DateOnly), -1, -1, string.Empty, string.Empty, string.Empty) }, 0, crystalServices, ui);
        }

        protected override async Task<CrystalToShow[]> FetchPageAsync(int skip, int take, CancellationToken ct)
        {
            // The token is not passed to the search, so cancelling does not stop a request already
            // sent; skip/take come from the base class's paging.
            DBCrystalToShowInList[] page = await _db.SearchPageAsync(_query, skip, take, _sort, _descending).ConfigureAwait(false);
            CrystalToShow[] rows = new CrystalToShow[page.Length];
            // Each remote row becomes its own single-row CrystalToShow at index 0, so the result
            // has exactly one element per fetched row and may be shorter than take at the end.
            for (int i = 0; i < page.Length; i++) rows[i] = new CrystalToShow(new[] { page[i] }, 0, _crystalServices, _ui);
            return rows;
        }
    }
}
