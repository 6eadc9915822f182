using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

public sealed partial class SizeComparisonViewModel : ViewModelBase
    {
        private readonly Subject<Unit> changed = new();

        /// <summary>
        /// Suppresses re-entry while the editor itself changes a value.
        /// </summary>
        private bool suppress;

        /// <summary>
        /// Whether the user has picked a dimension. An empty state is left on the automatic choice, so
        /// the chart keeps showing what it always did.
        /// </summary>
        private bool quantityChosen;

        /// <summary>
        /// Raised when the chosen dimension or what is compared changes, so <see cref="IsActive"/> can be
        /// asked again.
        /// </summary>
        internal IObservable<Unit> SelectionChanged => changed;

        /// <summary>
        /// Raised when an edit may have changed what an already-drawn overlay would show: a manual value,
        /// or the direction the size is taken along.
        /// </summary>
        private readonly Subject<Unit> edited = new();

        internal IObservable<Unit> Edited => edited;

        public IReadOnlyList<SizeQuantityOption> QuantityOptions { get; }

        [Reactive]
        public partial SizeQuantityOption? SelectedQuantity { get; set; }

        [Reactive]
        public partial bool IsDirection { get; private set; }

        [Reactive]
        public partial double U { get; set; } = 1;

        [Reactive]
        public partial double V { get; set; }

        [Reactive]
        public partial double W { get; set; }

        [Reactive]
        public partial string? DirectionError { get; private set; }

        public ObservableCollection<SizeComparisonSource> Available { get; } = [];

        public ObservableCollection<SizeComparisonSource> Compared { get; } = [];

        [Reactive]
        public partial SizeComparisonSource? SelectedAvailable { get; set; }

        [Reactive]
        public partial bool HasAvailable { get; private set; }

        [Reactive]
        private partial bool HasCompared { get; set; } = false;

        public ObservableCollection<SizeManualCurveViewModel> Manual { get; } = [];

        [Reactive]
        public partial bool HasManual { get; private set; } = false;

        [Reactive]
        public partial string NotesText { get; internal set; } = string.Empty;

        [Reactive]
        public partial bool HasNotes { get; private set; } = false;

        public SizeComparisonViewModel()
        {
            QuantityOptions =
            [
                new(SizeQuantity.Native,           "Native size (as refined)"),
                new(SizeQuantity.Diameter,         "Diameter D (spheres only)"),
                new(SizeQuantity.CubeRootVolume,   "Cube root of volume V^(1/3)"),
                new(SizeQuantity.EquivalentDiameter, "Equivalent sphere diameter"),
                new(SizeQuantity.Direction,        "Size along a direction [uvw]")
            ];
            // Native size until a dimension is chosen.
            SelectedQuantity = QuantityOptions[0];

            // Skip(1) drops the value current at subscription, so only later changes count as the
            // user's choice.
            this.WhenAnyValue(x => x.SelectedQuantity).Skip(1).Where(_ => !suppress)
                .Subscribe(q => { quantityChosen = true; IsDirection = q?.Value == SizeQuantity.Direction; changed.OnNext(Unit.Default); });

            // The direction is checked on every edit, but an overlay is asked to redraw only while
            // the size is taken along a direction.
            this.WhenAnyValue(x => x.U, x => x.V, x => x.W).Skip(1).Where(_ => !suppress)
                .Subscribe(_ => { ValidateDirection(); if (IsDirection) edited.OnNext(Unit.Default); });
        }

        internal SizeQuantity Quantity => SelectedQuantity?.Value ?? SizeQuantity.Native;

        /// <summary>
        /// The direction as whole lattice numbers, or <see langword="null"/> when the input is not one.
        /// Whether it is a valid direction is decided by <see cref="SizeQuantities"/>.
        /// </summary>
        internal int[]? Direction
        {
            get
            {
                // Null whenever any component is not a whole number within ±99, which also keeps
                // the casts to int in range.
                return IsIntegral(U) && IsIntegral(V) && IsIntegral(W)
                    ? [(int)U, (int)V, (int)W]
                    : null;
            }
        }

        /// <summary>
        /// Whether the editor has anything to change the chart by. Native size is the chart the run
        /// already drew, so with nothing else chosen the editor stays out of the way.
        /// </summary>
        internal bool IsActive => Quantity != SizeQuantity.Native
            || Compared.Any(c => c.IsAvailable) || Manual.Count > 0;

        /// <summary>
        /// A direction is passed only when sizing along it; for other dimensions the U, V, W fields
        /// are ignored.
        /// </summary>
        internal SizeOverlayOptions Options(SizeWeighting weighting) =>
            new(weighting, Quantity, Quantity == SizeQuantity.Direction ? Direction : null, 300);

        /// <summary>
        /// What the editor says to draw together: the drawn chart first, then everything compared in the
        /// order it was added. Manual curves follow, only those that are complete enough to mean
        /// something.
        /// </summary>
        internal IReadOnlyList<SizeDistributionSource> Sources(string label, SizeDistributionChartInfo info)
        {
            // The drawn chart always comes first and is the only source passed true.
            List<SizeDistributionSource> sources = [SizeDistributionSource.FromChart(label, info, true)];
            foreach (SizeComparisonSource source in Compared)
            {
                // Sources without a record, such as placeholders for missing saved distributions,
                // are left out of the drawing.
                if (source.Record is { } record)
                    sources.Add(SizeDistributionSource.FromRecord(record, false, source.DisplayName));
            }

            // The index is taken before filtering, so each manual curve keeps its position in the
            // full list even when earlier curves are incomplete.
            SizeOverlayManualCurve[] manual =
                [.. Manual.Select((m, i) => (curve: m, i)).Where(p => p.curve.IsValid).Select(p => p.curve.ToState(p.i))];
            if (manual.Length > 0)
                sources.AddRange(new SizeOverlayRequest(Manual: manual).ManualSources());
            return sources;
        }

        public void AddSource()
        {
            // Ignores a selection that cannot be drawn or is already compared, so a source is
            // never added twice.
            if (SelectedAvailable is not { IsAvailable: true } source
                || Compared.Any(c => c.Id == source.Id))
                return;
            Compared.Add(source);
            HasCompared = true;
            AfterComparisonAdded();
        }

        public void RemoveSource(object? item)
        {
            if (item is not SizeComparisonSource source || !Compared.Remove(source))
                return;
            HasCompared = Compared.Count > 0;
            changed.OnNext(Unit.Default);
        }

        public void AddManual()
        {
            SizeManualCurveViewModel curve = new();
            Track(curve);
            Manual.Add(curve);
            HasManual = true;
            AfterComparisonAdded();
        }

        public void RemoveManual(object? item)
        {
            if (item is not SizeManualCurveViewModel curve || !Manual.Remove(curve))
                return;
            HasManual = Manual.Count > 0;
            changed.OnNext(Unit.Default);
        }

        /// <summary>
        /// Offers the distributions that could be drawn instead. A saved distribution that is no longer
        /// there stays in the comparison, with the reason it cannot be drawn.
        /// </summary>
        internal void SetSources(IReadOnlyList<SizeComparisonSource> sources, IReadOnlyList<string> savedIds)
        {
            Available.Clear();
            foreach (SizeComparisonSource source in sources)
                Available.Add(source);
            HasAvailable = Available.Count > 0;
            // Picks the first drawable source; null when none can be drawn, which makes AddSource
            // do nothing.
            SelectedAvailable = Available.FirstOrDefault(s => s.IsAvailable);

            Compared.Clear();
            // Blank and repeated ids are dropped, so each saved distribution is compared at most
            // once.
            foreach (string id in (savedIds ?? []).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct())
            {
                SizeComparisonSource? found = sources.FirstOrDefault(s => s.Id == id);
                // An id that is not offered, or is offered but cannot be drawn, is kept as a
                // placeholder with no record and a reason, so the user sees it and can remove it.
                Compared.Add(found is { IsAvailable: true }
                    ? found
                    : new SizeComparisonSource(id, found?.DisplayName ?? id, null,
                        found?.UnavailableReason
                        ?? "This saved distribution was not found. The model or the phase it came from was deleted, or the run changed. Remove it from the comparison."));
            }
            HasCompared = Compared.Count > 0;
        }

        /// <summary>
        /// Puts back what was chosen last time. The dimension is restored only when one was chosen:
        /// otherwise the editor stays on native size.
        /// </summary>
        internal void Restore(ResultsChartEntryState? saved)
        {
            // Every change made while restoring is suppressed, so restoring neither marks the
            // dimension as chosen nor raises SelectionChanged or Edited.
            suppress = true;
            try
            {
                SizeQuantity? quantity = SizeQuantities.Parse(saved?.SizeQuantity);
                quantityChosen = quantity.HasValue;
                SelectedQuantity = QuantityOptions.FirstOrDefault(o => o.Value == (quantity ?? SizeQuantity.Native))
                                   ?? QuantityOptions[0];
                // Set here because the subscription that normally keeps IsDirection in step is
                // suppressed during restore.
                IsDirection = Quantity == SizeQuantity.Direction;

                int[]? direction = saved?.SizeDirection;
                // A missing direction, or one without exactly three numbers, falls back to [1 0
                // 0].
                int[] d = direction is { Length: 3 } ? direction : [1, 0, 0];
                U = d[0];
                V = d[1];
                W = d[2];
                ValidateDirection();

                Manual.Clear();
                foreach (SizeOverlayManualCurve state in saved?.ManualDistributions ?? [])
                {
                    // Null entries in the saved list are skipped rather than failing the restore.
                    if (state is null)
                        continue;
                    SizeManualCurveViewModel curve = SizeManualCurveViewModel.FromState(state);
                    Track(curve);
                    Manual.Add(curve);
                }
                HasManual = Manual.Count > 0;
            }
            finally
            {
                suppress = false;
            }
        }

        internal void WriteState(ResultsChartEntryState entry)
        {
            // Native size is written only when the user chose it; otherwise null is saved, so a
            // restore stays on the automatic choice and a later added comparison can still switch
            // to the cube root of the volume.
            entry.SizeQuantity = quantityChosen || Quantity != SizeQuantity.Native ? Quantity.ToString() : null;
            entry.SizeDirection = Direction;
            entry.ComparedSources = [.. Compared.Select(c => c.Id)];
            entry.ManualDistributions = [.. Manual.Select(m => m.ToState(null))];
        }

        /// <summary>
        /// Shows the notes the results give, one per line.
        /// </summary>
        internal void SetNotes(IReadOnlyList<string> notes)
        {
            // An empty list gives an empty string, which hides the notes.
            NotesText = string.Join("\r\n", notes);
            HasNotes = NotesText.Length > 0;
        }

        internal void Clear()
        {
            // Suppressed so clearing the lists does not raise Edited from curve subscriptions.
            suppress = true;
            try
            {
                Available.Clear();
                Compared.Clear();
                Manual.Clear();
                SelectedAvailable = null;
                HasAvailable = HasCompared = HasManual = false;
                SetNotes([]);
            }
            finally
            {
                suppress = false;
            }
        }

        /// <summary>
        /// A distribution drawn on its own says nothing about which dimension it is in, so when one is
        /// added while the editor is still on native size, the cube root of the volume is chosen instead.
        /// </summary>
        private void AfterComparisonAdded()
        {
            // Only an automatic native choice is switched; a dimension the user picked, even
            // native size, is kept because quantityChosen is then true.
            if (!quantityChosen && Quantity == SizeQuantity.Native)
            {
                // Suppressed so the subscription in the constructor does not mark the dimension as
                // chosen, which would make it be saved as the user's choice.
                suppress = true;
                try
                {
                    SelectedQuantity = QuantityOptions.First(o => o.Value == SizeQuantity.CubeRootVolume);
                    IsDirection = false;
                }
                finally
                {
                    suppress = false;
                }
            }
            // Raised even when the dimension did not change, since what is compared did and
            // IsActive may now differ.
            changed.OnNext(Unit.Default);
        }

        /// <summary>
        /// Edits are forwarded only outside a restore or clear, so rebuilding the curves does not
        /// trigger redraws.
        /// </summary>
        private void Track(SizeManualCurveViewModel curve) =>
            curve.Edited.Where(_ => !suppress).Subscribe(_ => edited.OnNext(Unit.Default));

        private void ValidateDirection()
        {
            int[]? direction = Direction;
            DirectionError = direction is not null && SizeQuantities.IsValidDirection(direction)
                ? null
                : "The direction is not valid. A lattice direction [u v w] needs three whole numbers that are not all zero. Enter whole numbers, such as 1 0 0.";
        }

        /// <summary>
        /// Example: 2.0 passes, 2.5 fails, 100 fails and NaN or infinity fail.
        /// </summary>
        private static bool IsIntegral(double value) =>
            double.IsFinite(value) && value == Math.Round(value) && Math.Abs(value) <= 99;
    }
