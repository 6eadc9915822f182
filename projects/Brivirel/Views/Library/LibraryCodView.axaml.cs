/*
 * Shows the results of a COD search in a multi-select flat grid bound to a LibraryCodViewModel.
 * When the DataContext changes, the view detaches from the old view model, builds the grid source
 * once, subscribes to the new view model and loads its Results. Later Results notifications
 * replace the grid's items. Selection changes flow back to the view model as a filtered list of
 * entries. Numeric cell parameters go through Fmt with the invariant culture, so the text does not
 * depend on the user's locale.
 */
#pragma warning disable CS8618 // Non-nullable field must be initialized - assigned via InitializeComponent

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;

using Brivirel.Models.COD;
using Brivirel.Services;
using Brivirel.ViewModels.Library;

namespace Brivirel.Views.Library
    {
    #region Public classes

    /// <summary>
    /// Display the results of a search in the Crystallography Open Database (COD)
    /// </summary>
    public partial class LibraryCodView : UserControl
        {
        /// <summary>
        /// Built once by EnsureSource and reused across later view model changes; stays null until
        /// a LibraryCodViewModel arrives as DataContext.
        /// </summary>
        private FlatTreeDataGridSource<CodEntry> _source;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the LibraryCodView class.
        /// </summary>
        public LibraryCodView()
            {
            InitializeComponent();
            }

        #endregion

        #region Private fields

        /// <summary>
        /// The view model currently subscribed to, kept so the handler can be detached from it when
        /// the DataContext changes.
        /// </summary>
        private LibraryCodViewModel _vm;

        #endregion

        #region Protected methods

        /// <summary>
        /// Re-apply the grid whenever the DataContext (and VM instance) changes.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnDataContextChanged(EventArgs e)
            {
            base.OnDataContextChanged(e);

            // Detach from the previous view model first, so a replaced view model no longer drives
            // this grid.
            if (_vm != null)
                _vm.PropertyChanged -= OnVmPropertyChanged;

            // A DataContext of any other type gives null here, and the grid keeps whatever items
            // it last held.
            _vm = DataContext as LibraryCodViewModel;

            if (_vm != null)
                {
                // The source must exist before UpdateItems runs, because UpdateItems returns early
                // without it.
                EnsureSource();
                _vm.PropertyChanged += OnVmPropertyChanged;
                UpdateItems();
                }
            }

        #endregion

        #region Private methods

        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            // Only Results changes reload the grid; other property notifications are ignored.
            if (e.PropertyName == nameof(LibraryCodViewModel.Results))
                UpdateItems();
            }

        private void EnsureSource()
            {
            // This guard stops columns and the selection handler from being added a second time
            // when the DataContext changes again.
            if (_source != null)
                return;

            // The source starts empty and UpdateItems fills it. Every column turns off user
            // sorting through NoSort. Cell lengths show four decimals, while angles and volume
            // show two.
            var source = new FlatTreeDataGridSource<CodEntry>(System.Array.Empty<CodEntry>())
                {
                Columns =
                    {
                    new TextColumn<CodEntry, int>(TreeDataGridColumnHeaders.Cod.CodId, x => x.File, width: new GridLength(70), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Formula, x => x.FormulaDisplay, width: new GridLength(130), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Name, x => x.DisplayName, width: new GridLength(120), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.SpaceGroup, x => x.Sg, width: new GridLength(100), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Lattice, x => x.LatticeName, width: new GridLength(100), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.A, x => Fmt(x.CellLengthA, "F4"), width: new GridLength(72), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.B, x => Fmt(x.CellLengthB, "F4"), width: new GridLength(72), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.C, x => Fmt(x.CellLengthC, "F4"), width: new GridLength(72), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Alpha, x => Fmt(x.Alpha, "F2"), width: new GridLength(58), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Beta, x => Fmt(x.Beta, "F2"), width: new GridLength(58), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Gamma, x => Fmt(x.Gamma, "F2"), width: new GridLength(58), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Volume, x => Fmt(x.Vol, "F2"), width: new GridLength(80), options: NoSort()),
                    new TextColumn<CodEntry, short?>(TreeDataGridColumnHeaders.Cod.Year, x => x.Year, width: new GridLength(55), options: NoSort()),
                    new TextColumn<CodEntry, string>(TreeDataGridColumnHeaders.Cod.Journal, x => x.Journal, width: new GridLength(160), options: NoSort())
                    }
                };

            _source = source;
            // Multi-select lets several entries reach the view model together.
            _source.RowSelection.SingleSelect = false;
            _source.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
            CodTree.Source = _source;
            }

        private void UpdateItems()
            {
            if (_source == null || _vm == null)
                return;

            // A null Results becomes an empty array, so the grid clears instead of keeping stale
            // rows. Assigning Items replaces the whole collection.
            _source.Items = (System.Collections.Generic.IEnumerable<CodEntry>?)_vm.Results ?? System.Array.Empty<CodEntry>();
            }

        private void RowSelection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs<CodEntry> e)
            {
            // A selection event can arrive while no view model is attached; it is then dropped.
            if (_vm == null || _source == null)
                return;

            // Collect the selected entries, skipping empty ones and those without a COD ID.
            var selected = new List<CodEntry>(_source.RowSelection.SelectedItems.Count);

            foreach (CodEntry entry in _source.RowSelection.SelectedItems)
                {
                // For example, selecting three rows where one has File 0 passes two entries on.
                if (entry != null && entry.File != 0)
                    selected.Add(entry);
                }

            // A fresh list goes to the view model on each change, and it is empty when no valid
            // rows are selected.
            _vm.SetSelectedEntries(selected);
            }

        /// <summary>
        /// Text column options with user sorting disabled.
        /// </summary>
        private static TextColumnOptions<CodEntry> NoSort()
            {
            // A new options object is created for each column rather than shared between them.
            return new TextColumnOptions<CodEntry>
                {
                CanUserSortColumn = false
                };
            }

        #endregion

        #region Public methods

        /// <summary>
        /// Format a nullable cell parameter with the invariant culture, empty when null.
        /// </summary>
        public static string Fmt(double? v, string fmt)
            {
            // Null gives an empty cell. For example, 5.4309 with "F4" gives "5.4309" and 90 with
            // "F2" gives "90.00", always with a dot as the decimal separator.
            return v.HasValue ? v.Value.ToString(fmt, CultureInfo.InvariantCulture) : string.Empty;
            }

        /// <summary>
        /// Format a nullable cell parameter with the invariant culture, empty when null.
        /// </summary>
        public static string Fmt(float? v, string fmt)
            {
            // Matches the double overload for float values, formatting the float directly.
            return v.HasValue ? v.Value.ToString(fmt, CultureInfo.InvariantCulture) : string.Empty;
            }

        #endregion
        }

    #endregion
    }
