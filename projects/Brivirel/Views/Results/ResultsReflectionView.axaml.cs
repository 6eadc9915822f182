/*
 * Shows the results of a reflection list in three Avalonia TreeDataGrid controls: a tree of
 * reflections, a flat list of equivalent h, k, l triples and a flat list of site contributions.
 * The grid sources are built from the view model's collections in AssociatedVM and then attached
 * to the controls. Changes to the reflection row selection are passed on to the view model. Escape
 * clears that selection, and Enter or a tap runs the view model's show-planes command when it is
 * allowed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Brivirel.CustomControls;
using Brivirel.Models.Results;
using Brivirel.Services;
using Brivirel.ViewModels.Results;
using Pelrenia.Results;

namespace Brivirel.Views.Results;

public partial class ResultsReflectionView : UserControlViewModelInterface<ResultsReflectionViewModel>
    {
    public ResultsReflectionView()
    {
        // The grids get no source here; they receive one in AssociatedVM.
        InitializeComponent();
    }

        /// <summary>
        /// Built once, in InitialOperations, and null until a view model is present.
        /// </summary>
        private HierarchicalTreeDataGridSource<ResultsReflection>? _sourceReflection;
        /// <summary>
        /// Each row is an int array read as h, k, l from indices 0, 1 and 2, so every array needs
        /// at least three elements.
        /// </summary>
        private FlatTreeDataGridSource<int[]>? _sourceEquivalent;
        private FlatTreeDataGridSource<SiteContributionToShow>? _sourceSiteContributions;

        /// <summary>
        /// Returns true only when the command was started, so callers mark their event handled only
        /// in that case.
        /// </summary>
        private bool TryShowPlanes()
        {
            var cmd = vm?.ShowPlanesCommand;
            // A non-null cmd means vm was non-null, so the null-forgiving vm! cannot fail here.
            if (cmd == null || !vm!.CanShowPlanes) return false;
            // The empty handlers discard every emitted value and any error, so nothing reaches the
            // caller.
            cmd.Execute().Subscribe(_ => { }, _ => { });
            return true;
        }

        protected override void AssociatedVM()
        {
            // The sources must exist before they are assigned; if vm is null they stay null and
            // the grids get null sources.
            InitialOperations();
            listReflection.Source = _sourceReflection;
            listEquivalent.Source = _sourceEquivalent;
            listSiteContributions.Source = _sourceSiteContributions;
        }

        private void InitialOperations()
        {
            // This guard builds the sources once. Later calls reuse the sources made from the
            // collections of the view model present at the first call, and the SelectionChanged
            // handler is not attached twice.
            if (_sourceReflection != null || vm == null)
                return;
            // The first column shows Count and expands each row into its SubReflections, and child
            // rows use the same columns. The IObs and ICalc columns display text but sort on the
            // numbers; for example, as text "12.3(4)" sorts before "9.1(2)", while the numeric
            // comparer puts 9.1 first when ascending. A null row is compared as NaN.
            _sourceReflection = new HierarchicalTreeDataGridSource<ResultsReflection>(vm.Reflections)
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<ResultsReflection>(
                        new TextColumn<ResultsReflection, int>(TreeDataGridColumnHeaders.Reflections.Number, x => x.Count),
                        x => x.SubReflections),
                    new TextColumn<ResultsReflection, int?>(TreeDataGridColumnHeaders.Reflections.H, x => x.H),
                    new TextColumn<ResultsReflection, int?>(TreeDataGridColumnHeaders.Reflections.K, x => x.K),
                    new TextColumn<ResultsReflection, int?>(TreeDataGridColumnHeaders.Reflections.L, x => x.L),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.TwoTheta, x => x.TwoTheta),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.D, x => x.D),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Zero, x => x.Zero),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Displacement, x => x.Displacement),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.ShiftPeak, x => x.ShiftPeak),
                    new TextColumn<ResultsReflection, int?>(TreeDataGridColumnHeaders.Reflections.Multiplicity, x => x.Multiplicity),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.F, x => x.F),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.F2, x => x.F2),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.PreferredOrientation, x => x.MultPO),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Absorption, x => x.Absorption),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Polarization, x => x.Polarization),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Intensity, x => x.I),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.PeakHeight, x => x.Y),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.RelativeIntensity, x => x.IRelative),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Fwhm, x => x.ProfileTotal.Fwhm),
                    new TextColumn<ResultsReflection, BaseLibrary.Numbers.NumberESD>(TreeDataGridColumnHeaders.Reflections.Beta, x => x.ProfileTotal.Beta),
                    new TextColumn<ResultsReflection, string>(TreeDataGridColumnHeaders.Reflections.IObs,
                        x => ResultsNumberText.IObsWithEsdText(x),
                        options: new TextColumnOptions<ResultsReflection>
                        {
                            CompareAscending = (a, b) => ResultsNumberText.CompareFinite(a?.IObs ?? double.NaN, b?.IObs ?? double.NaN, descending: false),
                            CompareDescending = (a, b) => ResultsNumberText.CompareFinite(a?.IObs ?? double.NaN, b?.IObs ?? double.NaN, descending: true),
                        }),
                    new TextColumn<ResultsReflection, string>(TreeDataGridColumnHeaders.Reflections.ICalc,
                        x => ResultsNumberText.ICalcWithEsdText(x),
                        options: new TextColumnOptions<ResultsReflection>
                        {
                            CompareAscending = (a, b) => ResultsNumberText.CompareFinite(a?.ICalcInRange ?? double.NaN, b?.ICalcInRange ?? double.NaN, descending: false),
                            CompareDescending = (a, b) => ResultsNumberText.CompareFinite(a?.ICalcInRange ?? double.NaN, b?.ICalcInRange ?? double.NaN, descending: true),
                        }),
                    new TextColumn<ResultsReflection, string>(TreeDataGridColumnHeaders.Reflections.DeltaNormalized,
                        x => ResultsNumberText.DeltaWithEsdText(x),
                        options: new TextColumnOptions<ResultsReflection>
                        {
                            CompareAscending = (a, b) => ResultsNumberText.CompareDelta(a, b, descending: false),
                            CompareDescending = (a, b) => ResultsNumberText.CompareDelta(a, b, descending: true),
                        }),
                    new TextColumn<ResultsReflection, string>(TreeDataGridColumnHeaders.Reflections.TopSite,
                        x => vm.TopSiteText(x),
                        options: new TextColumnOptions<ResultsReflection>
                        {
                            CompareAscending = (a, b) => vm.CompareTopSite(a, b, descending: false),
                            CompareDescending = (a, b) => vm.CompareTopSite(a, b, descending: true),
                        }),
                },
            };
            // With single selection, the SelectedItems passed to the view model holds at most one
            // reflection.
            _sourceReflection.RowSelection!.SingleSelect = true;
            _sourceReflection.RowSelection!.AnchorIndex = 0;
            // The whole SelectedItems list is forwarded on every change, including the empty list
            // left after Escape clears the selection.
            _sourceReflection.RowSelection.SelectionChanged += (sender, e) =>
            {
                vm?.SetSelectedReflection(_sourceReflection!.RowSelection.SelectedItems);
            };
            // The initial order is ascending by the first column, which sorts on the Count values.
            _sourceReflection.SortBy(_sourceReflection.Columns[0], ListSortDirection.Ascending);

            _sourceEquivalent = new FlatTreeDataGridSource<int[]>(vm.EquivalentReflections)
            {
                Columns =
                {
                    new TextColumn<int[],int>(TreeDataGridColumnHeaders.EquivalentReflections.H, x => x[0]),
                    new TextColumn<int[],int>(TreeDataGridColumnHeaders.EquivalentReflections.K, x => x[1]),
                    new TextColumn<int[],int>(TreeDataGridColumnHeaders.EquivalentReflections.L, x => x[2])
                }
            };
            // Only the selection mode is set for this grid; no handler reports its selection to
            // the view model.
            _sourceEquivalent.RowSelection!.SingleSelect = true;
            _sourceEquivalent.RowSelection!.AnchorIndex = 0;


            // Every column here is a string, so sorting these columns compares the display text,
            // not the numbers behind it.
            _sourceSiteContributions = new FlatTreeDataGridSource<SiteContributionToShow>(vm.SiteContributions)
            {
                Columns =
                {
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.Site, x => x.Site),
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.Ion, x => x.Ion),
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.Share, x => x.ShareText),
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.FSite, x => x.FSiteText),
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.PhaseDelta, x => x.PhaseDeltaText),
                    new TextColumn<SiteContributionToShow, string>(TreeDataGridColumnHeaders.SiteContributions.C, x => x.CText),
                }
            };
            // Single selection with no handler attached; a selection here does not reach the view
            // model.
            _sourceSiteContributions.RowSelection!.SingleSelect = true;
        }

        // Escape (bubbling) clears the reflection selection; Enter shows the planes of a single
        // selected reflection.
        private void OnListKeyDown(object? sender, KeyEventArgs e)
        {
            // Only the bubbling pass is handled, so Escape takes effect after child controls have
            // had the chance to handle it.
            if (e.Key == Key.Escape && e.Route == RoutingStrategies.Bubble)
            {
                // When nothing is selected the event is left unhandled, so an ancestor can still
                // react to Escape.
                if (_sourceReflection?.RowSelection!.SelectedItems.Count > 0)
                {
                    // An IndexPath of -1 selects no row; this raises SelectionChanged, which sends
                    // the now empty selection to the view model.
                    _sourceReflection.RowSelection!.SelectedIndex = new Avalonia.Controls.IndexPath(-1);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Enter && TryShowPlanes())
            {
                // Enter is marked handled only when the command actually ran; otherwise it keeps
                // bubbling.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tap counterpart of Enter, sharing the same checks through TryShowPlanes.
        /// </summary>
        private void OnShowPlanesTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            // When the command is missing or CanShowPlanes is false, the tap stays unhandled.
            if (TryShowPlanes())
                e.Handled = true;
        }
    }
