/*
 * Keeps the list of up to 8 defects that are combined in one block, and builds animation frames
 * for the mechanism views. The selected defect lives in the editor fields while the others are
 * stored as `DefectEntry` snapshots. Every list edit first writes the fields back into the
 * selected slot, then loads the new selection and calls `StartGenerate`. `WithDefectList` and
 * `ApplyEntries` save the list into a `CrystalDefectsState` and restore it from one, and
 * `WithEntries` merges the list into a single `DefectRequest`. The `configuring` and
 * `syncingEntries` flags are shared state: they make `SelectEntry` ignore changes that this code
 * raises itself. `ComposeFramesAsync` passes frame building through a ticketed gate, so a newer
 * composition can make an older one give up.
 */
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using BaseLibrary.DependencyInjection;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D;

namespace Brivirel.ViewModels.Tools.CrystalDefects {

    /// <summary>
    /// The Crystal Defects provider. It derives a faulted block from the currently loaded ideal cell:
    /// a chosen defect is applied inside that cell, the cell is repeated, and the result opens in the
    /// crystal viewer, where it can be compared with the ideal structure.
    /// </summary>
    public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction {

        public bool IsComparison {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        public string PrimaryCaption {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        public string SecondaryCaption {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        /// <summary>
        /// Starts as an empty array rather than null, so readers can enumerate it before any
        /// comparison has been composed.
        /// </summary>
        internal IReadOnlyList<DefectStructure> ComparisonScenes {
            get;
            private set;
        } = Array.Empty<DefectStructure>();
        internal DefectAnimation? ComparisonAnimation => comparison;
        public IReadOnlyList<CrystalDefectItem>? Choices => CrystalDefectCatalog.ScreenChoices;
        public IReadOnlyList<CrystalDefectItem>? ScreenItems => CrystalDefectCatalog.AllScreenChoices;
        public IReadOnlyList<CrystalDefectItem>? ModelItems => CrystalDefectCatalog.ScreenModels;
        public bool IsMechanism {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        /// <summary>
        /// The setter does not clamp the value; `ClampFrames` further down bounds a frame count to
        /// the range 2..240.
        /// </summary>
        public int AnimationFrames {
            get;
            set => this.RaiseAndSetIfChanged(ref field, value);
        } = 6;
        public bool IsBuildingAnimation {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        public string AnimationBusyText {
            get;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }
        public ReactiveCommand<Unit, Unit> StopAnimationCommand { get; private set; }
        internal IReadOnlyList<DefectStructure> FrameScenes {
            get;
            private set;
        } = Array.Empty<DefectStructure>();
        internal IReadOnlyList<DefectAppearance> FrameAppearances {
            get;
            private set;
        } = Array.Empty<DefectAppearance>();
        internal IReadOnlyList<DefectAppearance> ComparisonAppearances {
            get;
            private set;
        } = Array.Empty<DefectAppearance>();
        internal DefectAnimation? Animation => animation;
        /// <summary>
        /// Starts as an already completed task, so awaiting it before any composition has run
        /// returns at once.
        /// </summary>
        internal Task ComposeTask {
            get;
            private set;
        } = Task.CompletedTask;

        // Runs inside the gate's critical section with whether an older task has to yield.
        internal Action<bool>? ComposeProbe { get; set; }

        /// <summary>
        /// The selected row is named from `SelectedDefect`, not from its stored entry, because that
        /// slot can be out of date while it is being edited. For example, with entries [Vacancy,
        /// Vacancy] and selection 1 after a kind change, the names read "1. Vacancy" and "2.
        /// &lt;new kind&gt;". Adding is allowed only when every entry is combinable and fewer than
        /// 8 exist.
        /// </summary>
        private void UpdateEntryList() {
            if (entries.Count == 0) {
                return;
            }
            var names = entries.Select((e, i) => $"{i + 1}. {(i == selectedEntry ? SelectedDefect : e.Item).Name}").ToArray();
            var combinable = IsCombinable(SelectedDefect)
                && entries.Where((_, i) => i != selectedEntry).All(e => IsCombinable(e.Item));
            CanAddDefect = combinable && entries.Count < 8;
            AddDefectToolTip = !combinable
                ? AddDefectAloneToolTipText
                : entries.Count >= 8 ? "A block holds at most 8 defects." : AddDefectToolTipText;
            CanRemoveDefect = entries.Count > 1;
            RemoveDefectToolTip = CanRemoveDefect ? RemoveDefectToolTipText : RemoveDefectUnavailableToolTipText;
            // With more than one entry, the picker offers only combinable items, so the selected
            // entry cannot turn into a kind that cannot share a block.
            var choices = entries.Count > 1 ? CombinableItems : CrystalDefectCatalog.ScreenModels;
            // `ReferenceEquals` skips the swap when the same list is already shown.
            // `swappingChoices` is reset in `finally` even if a change handler throws.
            if (!ReferenceEquals(choices, DefectChoices)) {
                swappingChoices = true;
                try {
                    DefectChoices = choices;
                } finally {
                    swappingChoices = false;
                }
                // Raised after the list swap, so bindings read the current choice again against
                // the new list.
                this.RaisePropertyChanged(nameof(DefectChoice));
            }
            // `SelectEntry` returns early while this flag is set, so setting `SelectedEntryIndex`
            // here does not loop back as a user selection.
            syncingEntries = true;
            try {
                if (!names.SequenceEqual(BlockDefects)) {
                    BlockDefects = names;
                }
                SelectedEntryIndex = selectedEntry;
            } finally {
                syncingEntries = false;
            }
        }
        private void SelectEntry(int index) {
            // The uint casts reject both negative and too-large indexes in one comparison; -1
            // becomes 4294967295. The old slot is written back before the new entry is loaded, so
            // edits made to it are kept.
            if (syncingEntries || configuring || isClosed || (uint)index >= (uint)entries.Count || index == selectedEntry) {
                return;
            }
            entries[selectedEntry] = CaptureEntry();
            selectedEntry = index;
            LoadEntry(entries[index]);
            StartGenerate(false);
        }
        /// <summary>
        /// The new entry is a vacancy placed away from the origin. Its offset pair is taken in turn
        /// from `AddOffsets` and scaled by the distance from `DefectSceneComposer.Nearest`. With 3
        /// entries, pair (3-1) % `AddOffsets.Length` is used. With no block or no atoms the site
        /// stays null.
        /// </summary>
        private void AddDefect() {
            if (!CanAddDefect || isClosed) {
                return;
            }
            entries[selectedEntry] = CaptureEntry();
            var (offsetX, offsetY) = AddOffsets[(entries.Count - 1) % AddOffsets.Length];
            var block = Block;
            var nearest = block?.Atoms is { Count: > 0 } ? DefectSceneComposer.Nearest(block) : 0;
            DefectVector? site = nearest > 0 ? new DefectVector(offsetX * nearest, offsetY * nearest, 0) : null;
            var item = CrystalDefectCatalog.Of(DefectKind.Vacancy);
            entries.Add(new DefectEntry(
                item,
                CrystalDefectCatalog.DefaultRadiusRatio(item.Kind),
                string.Empty,
                "C",
                VoidKind,
                1,
                site,
                null,
                null));
            selectedEntry = entries.Count - 1;
            LoadEntry(entries[selectedEntry]);
            StartGenerate(false);
        }
        /// <summary>
        /// At least one entry always remains. The removed slot is not written back first, because
        /// it is being thrown away. Removing index 2 of 3 moves the selection to 1 through
        /// `Math.Min`.
        /// </summary>
        private void RemoveDefect() {
            if (entries.Count < 2 || isClosed) {
                return;
            }
            entries.RemoveAt(selectedEntry);
            selectedEntry = Math.Min(selectedEntry, entries.Count - 1);
            LoadEntry(entries[selectedEntry]);
            StartGenerate(false);
        }
        /// <summary>
        /// Leaves a single entry built from the current editor fields, with no stored defect list.
        /// </summary>
        private void ResetEntries() {
            entries.Clear();
            selectedEntry = 0;
            entries.Add(CaptureEntry());
            UpdateEntryList();
        }
        private CrystalDefectsState WithDefectList(CrystalDefectsState state) {
            // A single-defect block is saved without a `Defects` list, so its state is the same as
            // that of the plain editor fields.
            if (entries.Count < 2) {
                return state;
            }
            return state with {
                Defects = Entries.Select(e => new CrystalDefectsEntryState {
                    Kind = e.Item.Kind,
                    RadiusRatio = e.RadiusRatio,
                    SubstitutionalElement = e.SubstitutionalElement,
                    InterstitialElement = e.InterstitialElement,
                    VoidKind = e.VoidKind,
                    CoreRadiusFactor = e.CoreRadiusFactor,
                    SitePosition = ToArray(e.Site),
                    VoidSitePosition = ToArray(e.VoidSite),
                    CorePosition = ToArray(e.Core)
                }).ToList(),
                SelectedDefectIndex = selectedEntry
            };
        }
        /// <summary>
        /// Restoring happens only when the saved list is consistent. It needs at least 2 defects
        /// and a selected index in range. The live defect must also be combinable and of the same
        /// kind as the saved selected slot. Otherwise the single live entry made by `ResetEntries`
        /// stays in place.
        /// </summary>
        private void ApplyEntries(CrystalDefectsState state) {
            ResetEntries();
            var saved = state.Defects;
            if (saved is null || saved.Count < 2 || state.SelectedDefectIndex is not int selected
                    || (uint)selected >= (uint)saved.Count || !IsCombinable(SelectedDefect)
                    || saved[selected].Kind != SelectedDefect.Kind) {
                return;
            }
            var list = new List<DefectEntry>();
            var at = -1;
            // The saved selected slot is replaced by the live entry, and invalid saved entries are
            // dropped. For example, saved [Vacancy, invalid, Interstitial] with selection 2 gives
            // [Vacancy, live] with selection 1. At most 8 entries are kept.
            for (var i = 0; i < saved.Count && list.Count < 8; i++) {
                if (i == selected) {
                    at = list.Count;
                    list.Add(entries[0]);
                    continue;
                }
                var entry = EntryOf(saved[i]);
                if (entry is not null) {
                    list.Add(entry);
                }
            }
            // If fewer than 2 entries survive, the list is left as the single live entry.
            if (list.Count < 2 || at < 0) {
                return;
            }
            entries.Clear();
            entries.AddRange(list);
            selectedEntry = at;
            UpdateEntryList();
        }
        /// <summary>
        /// Cleans a saved entry. The kind must be a defined enum value and combinable, or null is
        /// returned. A ratio that is not finite or not positive falls back to the catalog default.
        /// The core factor is clamped to 0.25..4, so 10 becomes 4 and NaN becomes 1. An unknown
        /// void kind falls back to the current `VoidKind`.
        /// </summary>
        private DefectEntry? EntryOf(CrystalDefectsEntryState state) {
            if (state.Kind is not { } kind || !Enum.IsDefined(kind) || CrystalDefectCatalog.Of(kind) is not { } item
                    || !IsCombinable(item)) {
                return null;
            }
            var ratio = state.RadiusRatio is { } r && double.IsFinite(r) && r > 0
                ? r
                : CrystalDefectCatalog.DefaultRadiusRatio(kind);
            var factor = state.CoreRadiusFactor is { } f && double.IsFinite(f)
                ? Math.Clamp(f, 0.25, 4)
                : 1;
            var voidKind = state.VoidKind is not null && VoidKinds.Contains(state.VoidKind)
                ? state.VoidKind
                : VoidKind;
            return new DefectEntry(
                item,
                ratio,
                state.SubstitutionalElement ?? string.Empty,
                state.InterstitialElement ?? "C",
                voidKind,
                factor,
                FromArray(state.SitePosition),
                FromArray(state.VoidSitePosition),
                FromArray(state.CorePosition));
        }
        /// <summary>
        /// The selected slot uses the live request, so unsaved edits take part. The other slots are
        /// rebuilt from their stored entries. `PrimaryDefect` records which slot is the live one.
        /// </summary>
        private DefectRequest WithEntries(DefectRequest live) {
            var defects = new DefectRequest[entries.Count];
            for (var i = 0; i < defects.Length; i++) {
                defects[i] = i == selectedEntry ? live : RequestOf(entries[i]);
            }
            return live with { Defects = defects, PrimaryDefect = selectedEntry };
        }
        private void ChangeEntryKind(CrystalDefectItem previous, CrystalDefectItem item) {
            // The site is kept only when both the old and the new kind are point kinds. Any other
            // change clears placement, because an old position may not fit the new defect.
            var position = IsPointKind(previous.Kind) && IsPointKind(item.Kind)
                ? sitePosition
                : (DefectVector?)null;
            // While `configuring` is set, `SelectEntry` stays idle. Generation starts once, after
            // all fields are set, not once per field change.
            configuring = true;
            try {
                ClearPositions();
                sitePosition = position;
                UpdateHasPlacement();
                ConfigureForDefect(item);
                RadiusRatio = CrystalDefectCatalog.DefaultRadiusRatio(item.Kind);
            } finally {
                configuring = false;
            }
            StartGenerate(false);
        }
        /// <summary>
        /// The `Defects` arrays are compared element by element, and the rest of the two records is
        /// then compared with `Defects` nulled out. Default record equality would compare the
        /// arrays by reference, so two separately built requests with equal entries would not
        /// match. When `request` has no defects, plain `Equals` decides.
        /// </summary>
        private static bool SameRequest(GenerationRequest request, GenerationRequest other) {
            if (other is null) {
                return false;
            }
            if (request.Request.Defects is { } defects) {
                if (other.Request.Defects is not { } same || !defects.SequenceEqual(same)) {
                    return false;
                }
                return (request with { Request = request.Request with { Defects = null } })
                    .Equals(other with { Request = other.Request with { Defects = null } });
            }
            return request.Equals(other);
        }
        /// <summary>
        /// Frames used for animation leave out the circuit overlay, its step and the
        /// closure-failure marker.
        /// </summary>
        private DefectSceneOptions FrameOptions => SceneOptions with {
            ShowCircuit = false,
            CircuitStep = null,
            ShowClosureFailure = false
        };
        internal static long MaxAtomFrames => 1_000_000;
        /// <summary>
        /// The generator is chosen in this order: the passed one, then one registered in the
        /// container, then the defect generator itself if it can animate, then a new
        /// `CrystalDefectGenerator`.
        /// </summary>
        private static IDefectAnimationGenerator ResolveAnimator(IDefectAnimationGenerator? animationGenerator, ICrystalDefectGenerator generator) {
            return animationGenerator ?? (IDefectAnimationGenerator?)Locator.ConstantContainer.Resolve<IDefectAnimationGenerator>()
                ?? (generator as IDefectAnimationGenerator)
                ?? new CrystalDefectGenerator(Locator.ConstantContainer.Resolve<IVoidAnalysisService>());
        }
        private void CreateMechanisms() {
            // Stop is enabled only while `IsBuildingAnimation` is true.
            StopAnimationCommand = ReactiveCommand.Create(StopAnimation, this.WhenAnyValue(x => x.IsBuildingAnimation));
            // Once a non-null scene arrives and a mechanism view is pending, the flag is used up
            // first, so the camera is aimed only once per request.
            disposables.Add(Structure.WhenAnyValue(x => x.Scene).Where(scene => scene is not null).Subscribe(_ => {
                if (!pendingMechanismView) {
                    return;
                }
                pendingMechanismView = false;
                LookAtMechanism();
            }));
        }
        internal static bool AlongGlidePlane(DefectAnimationKind mechanism) => mechanism is DefectAnimationKind.RigidSlip or DefectAnimationKind.EdgeGlide
            or DefectAnimationKind.ScrewGlide;
        /// <summary>
        /// For example, 1 becomes 2 and 500 becomes 240.
        /// </summary>
        private static int ClampFrames(int frames) => Math.Clamp(frames, 2, 240);
        internal static string MechanismCaption(DefectAnimationKind mechanism) => mechanism switch {
            DefectAnimationKind.RigidSlip => "Rigid slip",
            DefectAnimationKind.EdgeGlide => "Edge dislocation glide",
            DefectAnimationKind.ScrewGlide => "Screw dislocation glide",
            _ => CrystalDefectCatalog.OfMechanism(mechanism).Name
        };
        /// <summary>
        /// Cancelling a source that has already been disposed throws `ObjectDisposedException`. It
        /// is ignored here, because such a source has nothing left to stop.
        /// </summary>
        private static void CancelQuietly(CancellationTokenSource? cts) {
            if (cts is null) {
                return;
            }
            try {
                cts.Cancel();
            } catch (ObjectDisposedException) {
            }
        }
        /// <summary>
        /// Clears `frameOnNextBlock`, then cancels whichever source `animationCts` holds at that
        /// moment. `Volatile.Read` ensures it reads the latest source written to that field.
        /// </summary>
        private void StopAnimation() {
            frameOnNextBlock = false;
            CancelQuietly(Volatile.Read(ref animationCts));
        }
        /// <summary>
        /// Puts the editor back to the fields of the request currently on screen. If nothing is
        /// shown, `lastStarted` is cleared. All field setters run under `configuring`.
        /// </summary>
        private void RestoreShownRequest() {
            var shown = shownRequest;
            if (shown is null) {
                Volatile.Write(ref lastStarted, null);
                return;
            }
            var fields = shown.Fields;
            string? adoptedText = null;
            configuring = true;
            try {
                if (SelectedDefect != shown.Defect) {
                    SelectedDefect = shown.Defect;
                    ConfigureForDefect(shown.Defect);
                }
                if (fields.AnimationFrames is { } frames) {
                    AnimationFrames = frames;
                }
                if (fields.BlockCells is { } blockCells) {
                    ApplyBlockCells(blockCells);
                }
                if (fields.Cells is { } cells) {
                    SetExplicitCells(cells.A, cells.B, cells.C);
                }
                ApplyModels(fields);
                ApplyPlacement(fields);
                if (fields.Poisson is { } poisson) {
                    Poisson = poisson;
                }
                if (fields.RadiusRatio is { } ratio) {
                    RadiusRatio = ratio;
                }
                SubstitutionalElement = fields.SubstitutionalElement ?? SubstitutionalElement;
                InterstitialElement = fields.InterstitialElement ?? InterstitialElement;
                if (fields.VoidKind is { } stored) {
                    VoidKind = stored;
                }
                RelaxVacancy = fields.RelaxVacancy ?? RelaxVacancy;
                if (fields.NearDistance is { } nearDistance) {
                    NearDistance = nearDistance;
                }
                // Text that the user has edited is kept and recorded as adopted. Otherwise the
                // preset, source and text of the shown request are restored, but only when the
                // text differs.
                if (IsEdited) {
                    adoptedText = CellText;
                } else if (!string.Equals(CellText, shown.Request.Text, StringComparison.Ordinal)) {
                    settledPreset = shown.Preset;
                    selection.Quietly(() => SelectedPreset = shown.Preset);
                    loadedText = shown.LoadedText;
                    sourceLabel = shown.SourceLabel;
                    CellText = shown.Request.Text;
                    UpdateEdited();
                }
                // Runs after `SelectedDefect` has been restored, because `ApplyEntries` needs the
                // live defect to match the saved selected kind.
                ApplyEntries(fields);
            } finally {
                configuring = false;
            }
            // `lastStarted` becomes the shown request, with its text replaced by the adopted text
            // when the user had edited it.
            Volatile.Write(ref lastStarted, adoptedText is null ? shown.Request : shown.Request with { Text = adoptedText });
        }
        private async Task<(int Ticket, DefectFrames? Frames, DefectFrames? Comparison)> ComposeFramesAsync(DefectAnimation source, DefectAnimation? compared, DefectSceneOptions options, DefectRequest request, bool alongGlidePlane, bool yieldToNewer, CancellationToken token) {
            // The ticket is taken before waiting on the gate. This lets `IsCurrent` later tell
            // whether a newer call began while this one waited.
            var composeTicket = composeGate.Begin();
            var entered = false;
            try {
                await composeGate.EnterAsync().ConfigureAwait(false);
                entered = true;
                ComposeProbe?.Invoke(yieldToNewer);
                // A caller that yields to newer work gets nulls once a later ticket exists. A
                // cancelled call also gets nulls, and no frames are built in either case.
                if ((yieldToNewer && !composeGate.IsCurrent(composeTicket)) || token.IsCancellationRequested) {
                    return (composeTicket, null, null);
                }
                // The source and comparison sets are each composed against the other's frames.
                // Per-atom values are computed only for colour modes that use them, and strain
                // measures only when bond arrows are shown. All of this runs on the thread pool.
                var radius = DefectSceneComposer.DefectRadius(source.Frames[0], request);
                var shear = DefectSceneComposer.UsesAtomValues(options.ColorMode);
                var bonds = options.BondArrows != DefectBondArrows.None;
                var composed = await Task.Run(() => (
                    Structure: DefectSceneComposer.ComposeFrames(source.Frames, options, radius, compared?.Frames,
                        shear ? AtomValuesOf(source.Frames, options, token) : null, alongGlidePlane,
                        bonds ? MeasuresOf(source.Frames, token) : null),
                    Comparison: compared is null ? null : DefectSceneComposer.ComposeFrames(compared.Frames, options, DefectSceneComposer.DefectRadius(compared.Frames[0], request), source.Frames,
                        shear ? AtomValuesOf(compared.Frames, options, token) : null, alongGlidePlane,
                        bonds ? MeasuresOf(compared.Frames, token) : null)), token).ConfigureAwait(false);
                return (composeTicket, composed.Structure, composed.Comparison);
            } catch (OperationCanceledException) when (token.IsCancellationRequested) {
                return (composeTicket, null, null);
            } finally {
                // `Abandon` releases the ticket when `EnterAsync` did not complete, so a failed
                // wait does not leave the gate holding it.
                if (entered) {
                    composeGate.Exit();
                } else {
                    composeGate.Abandon();
                }
            }
        }

        /// <summary>
        /// The token is checked before each frame. For 6 frames cancelled after the third, the
        /// exception raised here is caught by the filter in `ComposeFramesAsync`.
        /// </summary>
        private IReadOnlyList<IReadOnlyList<double>> AtomValuesOf(IReadOnlyList<DefectBlock> frames, DefectSceneOptions options, CancellationToken token) {
            var shear = new IReadOnlyList<double>[frames.Count];
            for (var i = 0; i < frames.Count; i++) {
                token.ThrowIfCancellationRequested();
                shear[i] = AtomValuesOf(frames[i], options);
            }
            return shear;
        }

        /// <summary>
        /// The cancellation check runs once per frame, the same as in `AtomValuesOf`, so a long run
        /// stops between frames rather than partway through one.
        /// </summary>
        private IReadOnlyList<AtomicStrainResult> MeasuresOf(IReadOnlyList<DefectBlock> frames, CancellationToken token) {
            var measures = new AtomicStrainResult[frames.Count];
            for (var i = 0; i < frames.Count; i++) {
                token.ThrowIfCancellationRequested();
                measures[i] = MeasureOf(frames[i]);
            }
            return measures;
        }
    }
}
