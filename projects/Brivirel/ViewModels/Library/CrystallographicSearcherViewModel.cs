/*
 * Holds the filter state for a crystallographic database search and turns it into a CodQuery.
 * Reactive subscriptions set up once in the constructor keep conflicting filters apart: a formula
 * and a composition (elements, element counts) clear each other, and a lattice system and a
 * concrete space group clear each other. The same subscriptions recompute HasAnyFilter after every
 * property change. BuildQuery treats blank text and zero or negative numbers as unset, and Clear
 * restores every field to the default that ComputeHasAnyFilter compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Brivirel.Models.COD;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Crystallography;
using Lattice = Pelrenia.Crystallography.Symbols.Lattice;

namespace Brivirel.ViewModels.Library;

public partial class CrystallographicSearcherViewModel : ViewModelBase
{
    /// <summary>
    /// One entry of the space-group dropdown. Index -2 with IsNone is the "(Any)" entry, Index -1
    /// with IsOther is the custom-text entry, and every other entry carries its SpaceGroupInfo,
    /// whose Hermann–Mauguin symbol BuildQuery sends.
    /// </summary>
    public sealed record SpaceGroupItem(
        int Index,
        string Display,
        bool IsOther,
        SpaceGroupInfo? Info = null,
        bool IsNone = false);

    public sealed partial class LatticeSystemOption(Lattice lattice) : ReactiveObject
    {
        public Lattice Lattice { get; } = lattice;
        public string Name { get; } = lattice.ToString();

        /// <summary>
        /// Each change is observed in SetupReactiveRules, both to clear the space group and to
        /// recompute HasAnyFilter.
        /// </summary>
        [Reactive] public partial bool IsSelected { get; set; }
    }

    /// <summary>
    /// Re-entrancy guards: a subscription raises one of these flags while it writes properties of
    /// the opposing filter group, so the opposite subscription skips the change it would otherwise
    /// react to. _suppressLattice is shared by both lattice and space-group directions.
    /// </summary>
    private bool _suppressLattice;
    private bool _suppressFormula;
    private bool _suppressComposition;
    /// <summary>
    /// Sentinel instances compared by reference in the subscriptions, in Clear and in the
    /// constructor's default selection.
    /// </summary>
    private readonly SpaceGroupItem _spaceGroupNone;
    private readonly SpaceGroupItem _spaceGroupOther;

    private IReadOnlyList<string> availableDatabases = ["COD"];
    private bool showDatabaseFilter = true;
    /// <summary>
    /// Keys checked by IsFilterEnabled; any key present here reports its filter as disabled.
    /// </summary>
    public IReadOnlySet<string> UnsupportedFilters { get; set; } = new HashSet<string>();
    /// <summary>
    /// Baseline for FilterDataBase, used by Clear and by ComputeHasAnyFilter, so the default
    /// database does not count as an active filter.
    /// </summary>
    private string _defaultDatabase = "COD";

    public IReadOnlyList<string> AvailableDatabases
    {
        get => availableDatabases;
        private set
        {
            this.RaiseAndSetIfChanged(ref availableDatabases, value);
        }
    }

    public bool IsDataBaseDropdownEnabled => AvailableDatabases.Count > 1;

    public bool ShowDatabaseFilter
    {
        get => showDatabaseFilter;
        set
        {
            this.RaiseAndSetIfChanged(ref showDatabaseFilter, value);
        }
    }

    public bool IsFilterEnabled(string key) => !UnsupportedFilters.Contains(key);

    public event System.Action? SearchRequested;
    public void RequestSearch() => SearchRequested?.Invoke();

    private bool hasAnyFilter;

    public bool HasAnyFilter
    {
        get => hasAnyFilter;
        private set
        {
            this.RaiseAndSetIfChanged(ref hasAnyFilter, value);
        }
    }

    /// <summary>
    /// A null list falls back to the single "COD" entry. The default is stored and also selected.
    /// IsDataBaseDropdownEnabled is a computed property, so its change must be raised by hand here.
    /// </summary>
    public void SetAvailableDatabases(IReadOnlyList<string> databases, string defaultSelection)
    {
        AvailableDatabases = databases ?? ["COD"];
        _defaultDatabase = defaultSelection;
        FilterDataBase = defaultSelection;
        this.RaisePropertyChanged(nameof(IsDataBaseDropdownEnabled));
    }

    [Reactive] private string filterDataBase = "COD";
    [Reactive] private string filterId = string.Empty;
    [Reactive] private string filterMineral = string.Empty;
    [Reactive] private string filterChemName = string.Empty;
    [Reactive] private string filterFormula = string.Empty;

    /// <summary>
    /// Index into TemperatureOptions; BuildQuery maps it to kelvin bounds.
    /// </summary>
    [Reactive] private int selectedTemperatureIndex;

    [Reactive] private bool excludeRetracted = true;

    public IReadOnlyList<string> TemperatureOptions { get; } =
    [
        "Any",
        "Room temperature (0 to 50 °C)",
        "High temperature (> 50 °C)",
        "Low temperature (< 0 °C)",
    ];

    /// <summary>
    /// Zero means no bound on the element count; BuildQuery sends only positive values.
    /// </summary>
    [Reactive] private int filterNelMin;
    [Reactive] private int filterNelMax;

    /// <summary>
    /// Element lists separated by spaces or commas, split by ParseElements.
    /// </summary>
    [Reactive] private string filterElementsInclude = string.Empty;
    [Reactive] private string filterElementsExclude = string.Empty;

    public IReadOnlyList<SpaceGroupItem> SpaceGroupItems { get; }

    /// <summary>
    /// Assigned in the constructor before any subscription exists, so null! is never observed.
    /// </summary>
    [Reactive] private SpaceGroupItem selectedSpaceGroupItem = null!;
    private bool isOtherSpaceGroup;

    public bool IsOtherSpaceGroup
    {
        get => isOtherSpaceGroup;
        private set
        {
            this.RaiseAndSetIfChanged(ref isOtherSpaceGroup, value);
        }
    }

    [Reactive] private string filterSpaceGroupCustom = string.Empty;

    public IReadOnlyList<LatticeSystemOption> LatticeOptions { get; }

    /// <summary>
    /// Cell-edge and volume bounds; zero or less is treated as unset.
    /// </summary>
    [Reactive] private double filterAMin;
    [Reactive] private double filterAMax;
    [Reactive] private double filterBMin;
    [Reactive] private double filterBMax;
    [Reactive] private double filterCMin;
    [Reactive] private double filterCMax;
    [Reactive] private double filterVolMin;
    [Reactive] private double filterVolMax;

    [Reactive] private string filterTitle = string.Empty;
    [Reactive] private string filterAuthors = string.Empty;
    [Reactive] private string filterJournal = string.Empty;
    [Reactive] private int filterYearMin;
    [Reactive] private int filterYearMax;
    [Reactive] private string filterDoi = string.Empty;

    public CrystallographicSearcherViewModel()
    {
        // The sentinels come first in the list, so the dropdown opens with "(Any)" and then
        // "(Other / custom)" above the real groups.
        _spaceGroupNone = new SpaceGroupItem(-2, "(Any)", false, IsNone: true);
        _spaceGroupOther = new SpaceGroupItem(-1, "(Other / custom)", true);

        var spaceGroups = new List<SpaceGroupItem>(Symbols.SpaceGroups.Length + 2)
        {
            _spaceGroupNone,
            _spaceGroupOther
        };
        foreach (var sg in Symbols.SpaceGroups)
            spaceGroups.Add(new SpaceGroupItem(sg.Index, sg.ToString(), false, sg));
        SpaceGroupItems = spaceGroups;
        // Set before the subscriptions exist, so no rule fires for this initial choice.
        SelectedSpaceGroupItem = _spaceGroupNone;
        LatticeOptions =
        [
            new(Lattice.Triclinic),
            new(Lattice.Monoclinic),
            new(Lattice.Orthorhombic),
            new(Lattice.Tetragonal),
            new(Lattice.Trigonal),
            new(Lattice.Hexagonal),
            new(Lattice.Cubic),
        ];

        // Must run last: it iterates LatticeOptions, which has to be assigned already.
        SetupReactiveRules();
    }

    private void SetupReactiveRules()
    {
        // Any composition value clears the formula. The first emission on subscribe has all
        // defaults and is dropped by the Where. Example: typing "Fe" into the include field while
        // the formula is "Fe2O3" empties the formula.
        this.WhenAnyValue(
                x => x.FilterElementsInclude, x => x.FilterElementsExclude,
                x => x.FilterNelMin, x => x.FilterNelMax,
                (inc, exc, nelMin, nelMax) =>
                    !string.IsNullOrEmpty(inc) || !string.IsNullOrEmpty(exc) ||
                    nelMin > 0 || nelMax > 0)
            .Where(hasValue => hasValue && !_suppressComposition)
            .Subscribe(_ =>
            {
                if (!string.IsNullOrEmpty(FilterFormula))
                {
                    // The formula rule also ignores empty strings, so emptying the formula here
                    // cannot bounce back.
                    _suppressFormula = true;
                    FilterFormula = string.Empty;
                    _suppressFormula = false;
                }
            });

        // A non-empty formula clears all four composition fields.
        this.WhenAnyValue(x => x.FilterFormula)
            .Where(f => !string.IsNullOrEmpty(f) && !_suppressFormula)
            .Subscribe(_ =>
            {
                // The flag is needed because clearing happens field by field. With include "Fe"
                // and exclude "O", emptying include still leaves exclude filled. Without the flag,
                // the composition rule would fire and wipe the formula the user just typed.
                _suppressComposition = true;
                FilterElementsInclude = string.Empty;
                FilterElementsExclude = string.Empty;
                FilterNelMin = 0;
                FilterNelMax = 0;
                _suppressComposition = false;
            });

        // Lattice system ↔ space group: mutually exclusive
        foreach (var option in LatticeOptions)
        {
            // Selecting any lattice system resets the space group to "(Any)" and empties the
            // custom text. Deselecting only raises the notification.
            option.WhenAnyValue(x => x.IsSelected).Subscribe(_ =>
            {
                this.RaisePropertyChanged("HasLatticeFilter");
                if (option.IsSelected && !_suppressLattice)
                {
                    _suppressLattice = true;
                    SelectedSpaceGroupItem = _spaceGroupNone;
                    FilterSpaceGroupCustom = string.Empty;
                    _suppressLattice = false;
                }
            });
        }

        // IsOtherSpaceGroup mirrors whether the custom entry is chosen. Only a concrete group
        // clears the lattice checkboxes; "(Any)" and "(Other / custom)" leave them as they are.
        this.WhenAnyValue(x => x.SelectedSpaceGroupItem).Subscribe(item =>
        {
            IsOtherSpaceGroup = item?.IsOther == true;
            if (item is not null && !item.IsOther && !item.IsNone && !_suppressLattice)
            {
                _suppressLattice = true;
                ClearLatticeSelection();
                _suppressLattice = false;
            }
        });

        // Typing custom text switches the dropdown to the custom entry, so BuildQuery reads the
        // text instead of a dropdown symbol.
        this.WhenAnyValue(x => x.FilterSpaceGroupCustom).Where(s => !string.IsNullOrEmpty(s)).Subscribe(_ =>
        {
            if (SelectedSpaceGroupItem is null || !SelectedSpaceGroupItem.IsOther)
                SelectedSpaceGroupItem = _spaceGroupOther;
        });

        // Changed fires for every property of this object. HasAnyFilter's own notification is
        // excluded so that setting it does not trigger a further recompute.
        this.Changed
            .Where(e => e.PropertyName != nameof(HasAnyFilter))
            .Subscribe(_ => HasAnyFilter = ComputeHasAnyFilter());
        // Lattice options are separate objects whose changes do not appear in this object's
        // Changed stream, so they need their own subscription.
        foreach (var option in LatticeOptions)
            option.WhenAnyValue(x => x.IsSelected).Subscribe(_ => HasAnyFilter = ComputeHasAnyFilter());
    }

    /// <summary>
    /// Returns false only when every filter equals its default. This includes the default database
    /// and ExcludeRetracted being true, so unticking it counts as a filter. Whitespace-only text
    /// counts as empty.
    /// </summary>
    internal bool ComputeHasAnyFilter()
    {
        bool isDefaultDatabase = string.Equals(FilterDataBase, _defaultDatabase, System.StringComparison.Ordinal);
        if (isDefaultDatabase &&
            !Filled(FilterId) && !Filled(FilterMineral) && !Filled(FilterChemName) && !Filled(FilterFormula) &&
            SelectedTemperatureIndex == 0 && ExcludeRetracted &&
            FilterNelMin == 0 && FilterNelMax == 0 &&
            !Filled(FilterElementsInclude) && !Filled(FilterElementsExclude) &&
            (SelectedSpaceGroupItem is null || SelectedSpaceGroupItem.IsNone) &&
            !Filled(FilterSpaceGroupCustom) &&
            !LatticeOptions.Any(o => o.IsSelected) &&
            FilterAMin == 0 && FilterAMax == 0 && FilterBMin == 0 && FilterBMax == 0 &&
            FilterCMin == 0 && FilterCMax == 0 && FilterVolMin == 0 && FilterVolMax == 0 &&
            !Filled(FilterTitle) && !Filled(FilterAuthors) && !Filled(FilterJournal) &&
            FilterYearMin == 0 && FilterYearMax == 0 && !Filled(FilterDoi))
        {
            return false;
        }
        return true;
    }

    private static bool Filled(string? s) => !string.IsNullOrWhiteSpace(s);

    public CodQuery BuildQuery()
    {
        string? spaceGroup = null;
        // The custom text is trimmed and blank becomes null. Otherwise the sentinels have no Info
        // and yield null, as does a group with a blank symbol.
        if (IsOtherSpaceGroup)
            spaceGroup = NullifyStr(FilterSpaceGroupCustom);
        else
        {
            var info = SelectedSpaceGroupItem?.Info;
            spaceGroup = info is not null && !string.IsNullOrWhiteSpace(info.Value.HermannMauguin)
                ? info.Value.HermannMauguin
                : null;
        }

        int[]? latticeIndices = null;
        // Lattice enum values are sent as their integer values; an empty selection becomes null
        // rather than an empty array.
        var selectedLattices = LatticeOptions.Where(o => o.IsSelected).Select(o => (int)o.Lattice).ToArray();
        if (selectedLattices.Length > 0)
            latticeIndices = selectedLattices;

        float? tempMin = null;
        float? tempMax = null;
        // Bounds in kelvin: 0 °C is 273.15 K and 50 °C is 323.15 K. Index 0 ("Any") leaves both
        // bounds null.
        switch (SelectedTemperatureIndex)
        {
            case 1: tempMin = 273.15f; tempMax = 323.15f; break;
            case 2: tempMin = 323.15f; break;
            case 3: tempMax = 273.15f; break;
        }

        var elInclude = ParseElements(FilterElementsInclude);
        var elExclude = ParseElements(FilterElementsExclude);

        // Text that is not a whole number leaves Id null, so "12a" searches without an ID. The
        // database is sent only when there is a real choice (more than one entry) and the
        // selection is neither blank nor "Any".
        return new CodQuery
        {
            Id = int.TryParse(FilterId, out var id) ? id : null,
            Formula = NullifyStr(FilterFormula),
            MineralName = NullifyStr(FilterMineral),
            ChemName = NullifyStr(FilterChemName),
            SpaceGroup = spaceGroup,
            Title = NullifyStr(FilterTitle),
            Authors = NullifyStr(FilterAuthors),
            Journal = NullifyStr(FilterJournal),
            YearMin = FilterYearMin > 0 ? FilterYearMin : null,
            YearMax = FilterYearMax > 0 ? FilterYearMax : null,
            Doi = NullifyStr(FilterDoi),
            TempMin = tempMin,
            TempMax = tempMax,
            NelMin = FilterNelMin > 0 ? FilterNelMin : null,
            NelMax = FilterNelMax > 0 ? FilterNelMax : null,
            ElementsMustInclude = elInclude,
            ElementsMustExclude = elExclude,
            LatticeIndices = latticeIndices,
            AMin = FilterAMin > 0 ? FilterAMin : null,
            AMax = FilterAMax > 0 ? FilterAMax : null,
            BMin = FilterBMin > 0 ? FilterBMin : null,
            BMax = FilterBMax > 0 ? FilterBMax : null,
            CMin = FilterCMin > 0 ? FilterCMin : null,
            CMax = FilterCMax > 0 ? FilterCMax : null,
            VolMin = FilterVolMin > 0 ? FilterVolMin : null,
            VolMax = FilterVolMax > 0 ? FilterVolMax : null,

            ExcludeRetracted = ExcludeRetracted,
            DataBase = (AvailableDatabases.Count > 1 &&
                        !string.IsNullOrWhiteSpace(FilterDataBase) &&
                        !string.Equals(FilterDataBase, "Any", System.StringComparison.Ordinal))
                ? FilterDataBase
                : null,
        };
    }

    /// <summary>
    /// Every assignment fires the reactive rules and a HasAnyFilter recompute. Once all fields hold
    /// their defaults, the result is false. Space group is reset before the lattice checkboxes, and
    /// neither reset triggers the opposing rule.
    /// </summary>
    public void Clear()
    {
        FilterDataBase = _defaultDatabase;
        FilterId = string.Empty;
        FilterMineral = string.Empty;
        FilterChemName = string.Empty;
        FilterFormula = string.Empty;

        SelectedTemperatureIndex = 0;
        ExcludeRetracted = true;

        FilterNelMin = 0;
        FilterNelMax = 0;
        FilterElementsInclude = string.Empty;
        FilterElementsExclude = string.Empty;

        SelectedSpaceGroupItem = _spaceGroupNone;
        FilterSpaceGroupCustom = string.Empty;
        ClearLatticeSelection();

        FilterAMin = 0;
        FilterAMax = 0;
        FilterBMin = 0;
        FilterBMax = 0;
        FilterCMin = 0;
        FilterCMax = 0;
        FilterVolMin = 0;
        FilterVolMax = 0;

        FilterTitle = string.Empty;
        FilterAuthors = string.Empty;
        FilterJournal = string.Empty;
        FilterYearMin = 0;
        FilterYearMax = 0;
        FilterDoi = string.Empty;
    }

    private void ClearLatticeSelection()
    {
        foreach (var option in LatticeOptions)
            option.IsSelected = false;
    }

    /// <summary>
    /// Blank becomes null and anything else is trimmed, e.g. "  Quartz " becomes "Quartz".
    /// </summary>
    private static string? NullifyStr(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Splits on spaces and commas, trimming and dropping empty pieces. For example, "Fe, O  Si"
    /// gives ["Fe","O","Si"], while ", ," gives no pieces and returns null, just as blank input
    /// does.
    /// </summary>
    private static string[]? ParseElements(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;
        var parts = input.Split([' ', ','], System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        return parts.Length > 0 ? parts : null;
    }
}
