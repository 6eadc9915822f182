using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary;
using ElmeVex;
using Brivirel.Business.Crystals;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using Viewer3D.Crystal;
using UiThread = BaseLibrary.IUIThreadServices;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   /// <summary>
   /// The Crystallography tool: a Cell in an editable box, the 3D model of the structure it describes, the model's
   /// numbers below, and the places a Cell comes from.
   /// Typing waits for a quiet half second; a preset or a search result loads at once.
   /// </summary>
   public sealed partial class CrystallographyToolViewModel : ToolViewModelBase
   {
      /// <summary>How long the inscription is quiet before the structure is read again.</summary>
      public static readonly TimeSpan ReadDelay = TimeSpan.FromMilliseconds(500);

      /// <summary>The angles the depth profile is shown at.</summary>
      public static readonly IReadOnlyList<double> DepthTwoThetas = [20, 40, 60, 80, 100, 120, 140];

      /// <summary>
      /// The preset Reset loads; when the catalog lacks it, Reset falls back to the first preset.
      /// </summary>
      public const string DefaultPresetKey = "Copper";
      /// <summary>
      /// Cut from the label before a new setting's name is added, so repeated transformations do
      /// not stack suffixes.
      /// </summary>
      internal const string TransformedSuffix = ", transformed to ";
      public const double DefaultTwoTheta = 30;

      private readonly global::Pelrenia.CIF.ICellInscriptionReader? reader;
      private readonly ICrystalPresetCatalog catalog;
      private readonly CrystalEntrySources sources;
      private readonly ICrystallographyStatePersistenceService persistence;
      private readonly UiThread ui;
      private readonly IDialogService? dialog;
      private readonly EvroMex.ICopyTextClipboard? clipboard;
      private readonly Subject<Exception> faults;
      private readonly CompositeDisposable disposables;
      private readonly CrystallographyEngineGate engineGate;
      private readonly CrystallographySymmetryCoordinator symmetry;
      private readonly Viewer3D.ObjReadOptions objOptions;
      private readonly CrystallographyAnimationCoordinator animation;
      private System.Threading.CancellationTokenSource? modelCancel;
      private string? modelNotice;

      /// <summary>Raised by every read started, so only the newest read shows its result.</summary>
      private int generation;
      private ReadRequest? lastStarted;
      /// <summary>
      /// Null while the text was not loaded from a source, so typed text is never counted as edited
      /// from a loaded baseline.
      /// </summary>
      private string? loadedText = string.Empty;
      private string? settingsFolder;
      private IAppState? appState;
      private bool hasValidStructure;
      private bool isClosed;

      // What the Preset choice selects after its own read, kept apart from SelectedPreset.
      private CrystalPresetView pendingView, appliedView;

      private IReadOnlyList<BondDrawingRow> selectedBondRows = [];

      public override string Title => "Crystallography";

      /// <summary>
      /// Every command's exceptions and those of the pages meet in one stream for the host to
      /// report.
      /// </summary>
      public override IObservable<Exception> Faults => Observable.Merge<Exception>(
         LoadPresetCommand.ThrownExceptions, SearchMyCrystalsCommand.ThrownExceptions, SearchCodCommand.ThrownExceptions,
         LoadEntryCommand.ThrownExceptions, LoadFromActiveWorkCommand.ThrownExceptions, SearchCommand.ThrownExceptions,
         StopSearchCommand.ThrownExceptions, ClearSearchCommand.ThrownExceptions, ResetCommand.ThrownExceptions,
         RestoreDefaultViewCommand.ThrownExceptions, FocusStructureCommand.ThrownExceptions, ExitStructureFocusCommand.ThrownExceptions,
         CopyInscriptionCommand.ThrownExceptions, DeleteFromDrawingCommand.ThrownExceptions, RestoreToDrawingCommand.ThrownExceptions,
         OpenModelCommand.ThrownExceptions, CancelModelCommand.ThrownExceptions, CloseModelCommand.ThrownExceptions,
         OpenAnimationCommand.ThrownExceptions, OpenAnimationFolderCommand.ThrownExceptions,
         StructureWindow.DetachCommand.ThrownExceptions, StructureWindow.BringBackCommand.ThrownExceptions,
         faults, SpaceGroupPage.Faults, OperationsPage.Faults, WyckoffPage.Faults, ConditionsPage.Faults, SettingsPage.Faults);

      private IBondDrawingTarget Drawing => Structure;

      [Reactive] public partial IReadOnlyList<BondDrawingRow> BondRows { get; private set; }

      [Reactive] public partial IReadOnlyList<int> RowsSelectedInDrawing { get; private set; }

      [Reactive] public partial bool CanDeleteFromDrawing { get; private set; }

      [Reactive] public partial bool CanRestoreToDrawing { get; private set; }

      /// <summary>
      /// Removes the selected engine rows from the structure drawn.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> DeleteFromDrawingCommand { get; }

      /// <summary>
      /// Brings the selected engine rows back into the structure drawn.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> RestoreToDrawingCommand { get; }

      /// <summary>
      /// Receives the rows selected in the bond list from its code behind; a view model never reaches into a view.
      /// </summary>
      public void SetBondSelection(IEnumerable<BondDrawingRow> rows)
      {
         // Null rows from the view are dropped; the list is copied so later changes in the view do
         // not reach it.
         selectedBondRows = [.. rows.Where(r => r != null)];
         UpdateDrawingCommands();
      }

      /// <summary>
      /// Selects, in the drawing, the bonds of the rows chosen in the bond list, with every row that stands for the
      /// same bond.
      /// </summary>
      public void SelectInDrawing() => Drawing.SelectBondRows([.. SelectedRows()]);

      /// <summary>
      /// The engine rows the bond list has selected.
      /// </summary>
      private IReadOnlyList<int> SelectedRows()
         => Brivirel.ViewModels.Results.Structure.BondRowAliases.Expand(Aliases(), selectedBondRows.Select(r => r.Row));

      /// <summary>
      /// Which rows stand for the same bond, compared by central site, neighbor site and distance.
      /// </summary>
      private IReadOnlyList<int[]> Aliases()
      {
         List<global::Pelrenia.Results.ResultsBondDistance> engine = Result?.Cell?.BondDistances ?? [];
         // Rows are grouped by central and neighbor labels, their engine sites and distance, so
         // every row of one bond acts together.
         return Brivirel.ViewModels.Results.Structure.BondRowAliases.Groups([.. BondRows.Select(r => (r.Bond.Central, Site(r.Row, central: true), r.Bond.Neighbor, Site(r.Row, central: false), r.Bond.Distance))]);

         // A row index outside the engine's bond list gets site -1 instead of throwing.
         int Site(int row, bool central) => row >= 0 && row < engine.Count && engine[row] is global::Pelrenia.Results.ResultsBondDistance bond ? central ? bond.CentralSiteIndex : bond.NeighborSiteIndex : -1;
      }

      /// <summary>
      /// Updates each row's drawn flag from the lines actually drawn, and the buttons that act on the selection.
      /// </summary>
      private void RefreshDrawn()
      {
         System.Collections.Generic.IReadOnlySet<int> removed = Drawing.RemovedBondRows;
         IReadOnlyList<int[]> aliases = Aliases();
         foreach (BondDrawingRow row in BondRows)
            row.IsDrawn = Brivirel.ViewModels.Results.Structure.BondRowAliases.IsDrawn(aliases, row.Row, removed);
         UpdateDrawingCommands();
      }

      private void UpdateDrawingCommands()
      {
         // Both buttons can be on at once when the selection mixes drawn and removed rows.
         CanDeleteFromDrawing = selectedBondRows.Any(r => r.IsDrawn);
         CanRestoreToDrawing = selectedBondRows.Any(r => !r.IsDrawn);
      }

      [Reactive] public partial string CellText { get; set; }

      [Reactive] public partial CrystalSourceKind Source { get; private set; }

      [Reactive] public partial string SourceLabel { get; private set; }

      [Reactive] public partial bool IsEdited { get; private set; }

      [Reactive] public partial string SourceCaption { get; private set; }

      [Reactive] public partial CrystalPreset? SelectedPreset { get; set; }

      [Reactive] public partial string? SearchText { get; set; }

      [Reactive] public partial CrystalEntry? SelectedEntry { get; set; }

      /// <summary>
      /// The packing fraction of the powder given to the engine; a value outside (0, 1] reads as 1.
      /// </summary>
      [Reactive] public partial double PowderPackingFraction { get; set; }

      public IReadOnlyList<RadiationOption> Radiations { get; }

      [Reactive] public partial RadiationOption SelectedRadiation { get; set; }

      [Reactive] public partial double TwoTheta { get; set; }

      [Reactive] public partial double? DeclaredDensity { get; private set; }

      [Reactive] public partial global::Pelrenia.CIF.CellInscriptionResult? Result { get; private set; }

      [Reactive] public partial CrystallographyInfo? Info { get; private set; }

      /// <summary>
      /// How much of the space the drawn spheres fill, in the Packing section. Null while no structure is shown.
      /// </summary>
      [Reactive] public partial double? SpherePackingFraction { get; private set; }

      [Reactive] public partial string? Banner { get; private set; }

      [Reactive] public partial string? Notice { get; private set; }

      [Reactive] public partial bool AllAtomsHidden { get; private set; }

      /// <summary>
      /// The read of the symmetry, after the structure's own: awaited by the tests.
      /// </summary>
      internal System.Threading.Tasks.Task SymmetryTask => symmetry.UpdateTask;

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> LoadPresetCommand { get; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> SearchMyCrystalsCommand { get; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> SearchCodCommand { get; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> LoadEntryCommand { get; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> ResetCommand { get; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> RestoreDefaultViewCommand { get; }
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> CopyInscriptionCommand { get; }

      /// <summary>
      /// The last model read, awaited by the tests.
      /// </summary>
      internal System.Threading.Tasks.Task ModelTask { get; private set; } = System.Threading.Tasks.Task.CompletedTask;

      /// <summary>
      /// The last read of the structure, awaited by the tests.
      /// </summary>
      internal System.Threading.Tasks.Task ReadTask { get; private set; } = System.Threading.Tasks.Task.CompletedTask;

      /// <summary>
      /// The folder images are saved in: a Crystallography folder in the user folder; null while there is none.
      /// </summary>
      internal string? ImagesFolder
      {
         get
         {
            string? folder = appState?.FolderUser;

            // An empty or blank user folder gives null, so images are not saved to a relative
            // path.
            return string.IsNullOrWhiteSpace(folder) ? null : System.IO.Path.Combine(folder, "Crystallography");
         }
      }

      /// <summary>
      /// Passes the application state on to the entry sources.
      /// </summary>
      public override void SetAppState(IAppState state)
      {
         appState = state;
         sources.SetAppState(state);
      }

      /// <summary>
      /// Saves to the old folder, then reads the state kept in the new one and persists there from now on.
      /// </summary>
      public override void SetSettingsFolder(string folder)
      {
         string? target = string.IsNullOrWhiteSpace(folder) ? null : folder;

         // The same folder again, or a closed tool, does nothing; otherwise the state is saved to
         // the old folder before switching.
         if (isClosed || string.Equals(target, settingsFolder, StringComparison.Ordinal))
            return;

         SaveNow();
         settingsFolder = target;

         try
         {
            // A missing state leaves the current values; a failure to load is reported, and the
            // tool keeps running.
            if (persistence.Load(target) is CrystallographyState state)
               Apply(state);
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
         }
      }

      /// <summary>
      /// Writes the state out and stops everything behind the view.
      /// </summary>
      public override void Closing()
      {
         if (isClosed)
            return;

         // Saving comes before isClosed is set, since SaveNow does nothing once the tool is
         // closed.
         SaveNow();
         isClosed = true;

         StructureWindow.BringBack();

         // Raising the generation drops the results of reads still running.
         System.Threading.Interlocked.Increment(ref generation);
         StopSearch();
         CancelModelRead();
         symmetry.Close();
         // Disposing the subscriptions stops the throttled saves and the selection watchers.
         disposables.Dispose();
         Structure.IsClosing();
      }

      internal CrystallographyState ToState() => new()
      {
         RememberCustomizationsBetweenSessions = RememberCustomizationsBetweenSessions,
         Customizations = RememberCustomizationsBetweenSessions ? CaptureCustomizationState() : null,
         CellText = CellText,
         Source = Source,
         PresetKey = SelectedPreset?.Key,
         SourceLabel = SourceLabel,
         IsEdited = IsEdited,
         PowderPackingFraction = PowderPackingFraction,
         DeclaredDensity = DeclaredDensity,
         Radiation = SelectedRadiation?.Anode.ToString(),
         TwoTheta = TwoTheta,
         Style = RememberCustomizationsBetweenSessions ? Structure.Style.ToString() : null,
         RepeatA = RememberCustomizationsBetweenSessions ? Structure.RepeatA : null,
         RepeatB = RememberCustomizationsBetweenSessions ? Structure.RepeatB : null,
         RepeatC = RememberCustomizationsBetweenSessions ? Structure.RepeatC : null,
         ShowBoundaryAtoms = RememberCustomizationsBetweenSessions ? Structure.ShowBoundaryAtoms : null,
         CompleteCoordination = RememberCustomizationsBetweenSessions ? Structure.CompleteCoordination : null,
         ShowLabels = RememberCustomizationsBetweenSessions ? Structure.ShowLabels : null,
         BallScale = RememberCustomizationsBetweenSessions ? Structure.BallScale : null,
         IsPerspective = RememberCustomizationsBetweenSessions ? Structure.IsPerspective : null,
         IsSphere = RememberCustomizationsBetweenSessions ? Structure.IsSphere : null,
         SphereRadius = RememberCustomizationsBetweenSessions ? Structure.SphereRadius : null,
         SphereCenterX = RememberCustomizationsBetweenSessions ? Structure.SphereCenterX : null,
         SphereCenterY = RememberCustomizationsBetweenSessions ? Structure.SphereCenterY : null,
         SphereCenterZ = RememberCustomizationsBetweenSessions ? Structure.SphereCenterZ : null,
         MaxBondLength = RememberCustomizationsBetweenSessions ? Structure.MaxBondLength : null,
      };

      private void Apply(CrystallographyState state)
      {
         bool wasApplying = applyingCustomizations;
         // While applying, SaveNow and the throttled saves are held back, so a half-applied state
         // is never written; the old value is put back to allow nesting.
         applyingCustomizations = true;

         try
         {
         RememberCustomizationsBetweenSessions = state.RememberCustomizationsBetweenSessions;
         // LoadCustomizationState reads the flag set on the line before, so these two must stay in
         // this order.
         LoadCustomizationState(state.Customizations);

         // Enum.IsDefined rejects a number parsed from text that names no style.
         if (RememberCustomizationsBetweenSessions && state.Style is not null && Enum.TryParse(state.Style, out Viewer3D.Crystal.CrystalStyle style) && Enum.IsDefined(style))
            Structure.Style = style;

         if (RememberCustomizationsBetweenSessions)
         {
            // Each stored value is checked on its own, so one stale value does not drop the rest.
            Structure.RestoreExtent(state.RepeatA ?? Structure.RepeatA, state.RepeatB ?? Structure.RepeatB, state.RepeatC ?? Structure.RepeatC, state.SphereRadius);

            if (state.ShowBoundaryAtoms is not null)
               Structure.ShowBoundaryAtoms = state.ShowBoundaryAtoms.Value;
            if (state.CompleteCoordination is not null)
               Structure.CompleteCoordination = state.CompleteCoordination.Value;
            if (state.ShowLabels is not null)
               Structure.ShowLabels = state.ShowLabels.Value;

            if (state.BallScale is not null)
               Structure.BallScale = state.BallScale.Value;
            if (state.IsPerspective is not null)
               Structure.IsPerspective = state.IsPerspective.Value;
            if (state.IsSphere is not null)
               Structure.IsSphere = state.IsSphere.Value;
            Structure.SphereCenterX = SphereCenter(state.SphereCenterX, Structure.SphereCenterX);
            Structure.SphereCenterY = SphereCenter(state.SphereCenterY, Structure.SphereCenterY);
            Structure.SphereCenterZ = SphereCenter(state.SphereCenterZ, Structure.SphereCenterZ);
            // A bond length outside 0.5 to 3.5 becomes null, not the current value.
            Structure.MaxBondLength = state.MaxBondLength is not null && state.MaxBondLength.Value is >= 0.5 and <= 3.5 ? state.MaxBondLength.Value : null;
         }

         // A packing fraction that is not in (0, 1] is ignored, and the current one stays.
         if (state.PowderPackingFraction is double fraction && fraction is > 0 and <= 1)
            PowderPackingFraction = fraction;

         // An unknown name keeps the default line, so an edited or older state file cannot fault the reading.
         if (Radiations.FirstOrDefault(r => string.Equals(r.Anode.ToString(), state.Radiation, StringComparison.Ordinal)) is RadiationOption radiation)
            SelectedRadiation = radiation;

         if (state.TwoTheta is double angle && IsValidTwoTheta(angle))
            TwoTheta = angle;

         // Without stored text the editor keeps what it has; the settings above are still applied.
         if (string.IsNullOrWhiteSpace(state.CellText))
            return;

         SettlePreset(Presets.FirstOrDefault(p => p.Key == state.PresetKey));
         // Only an unedited preset takes its preset's view; with remembering on, the view is only
         // recorded, so the stored view is not overridden.
         if (SelectedPreset is { } preset && state.IsEdited != true)
         {
            if (!RememberCustomizationsBetweenSessions)
               ApplyPresetView(preset.View);
            else
            {
               appliedView = preset.View;
               pendingView = preset.View;
            }
         }

         // An edited text is set as not loaded, so it stays marked edited after the restart.
         SetText(state.CellText, state.Source ?? default, state.SourceLabel ?? string.Empty, state.DeclaredDensity, asLoaded: state.IsEdited != true);
         }
         finally
         {
            applyingCustomizations = wasApplying;
         }
      }

      private void ApplyPreset(CrystalPreset? preset)
      {
         if (preset is null)
            return;

         string text;

         try
         {
            // A preset that fails to read is reported, and the editor and the selection stay as
            // they were.
            text = catalog.ReadCell(preset);
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);

            return;
         }

         SettlePreset(preset);
         Notice = null;
         ApplyPresetView(preset.View);
         SetText(text, CrystalSourceKind.Preset, "Preset: " + preset.Name, preset.DeclaredDensity, asLoaded: true);
      }

      /// <summary>
      /// Sets the style a preset's view asks for, and undoes what the previous view set when the new one asks for
      /// something else.
      /// </summary>
      private void ApplyPresetView(CrystalPresetView view)
      {
         // Leaving a stacking-axis view resets the color scheme that view had set.
         if (appliedView == CrystalPresetView.StackingAxis && view != CrystalPresetView.StackingAxis)
            Structure.ColorSchemeIndex = 0;
         // Leaving an ellipsoids view drops the ellipsoid style it set, but only while that style is still
         // chosen.
         if (appliedView == CrystalPresetView.Ellipsoids && view != CrystalPresetView.Ellipsoids && Structure.Style == CrystalStyle.ThermalEllipsoids)
            Structure.Style = CrystalStyle.BallAndStick;

         if (view == CrystalPresetView.Ellipsoids)
         {
            Structure.Style = CrystalStyle.ThermalEllipsoids;
         }

         appliedView = view;
         pendingView = view;
      }

      /// <summary>
      /// Puts a new Cell in the editor and starts reading it.
      /// </summary>
      private void SetText(string text, CrystalSourceKind source, string label, double? declaredDensity, bool asLoaded = false)
      {
         // Rows hidden in the drawing belong to the structure being replaced.
         if (asLoaded && Drawing.RemovedBondRows.Count > 0)
            Drawing.RestoreBondRows([.. Drawing.RemovedBondRows]);

         if (asLoaded)
         {
            CancelModelRead();
            Structure.CloseMesh();
         }

         // A loaded text becomes the baseline; text that was not loaded has none.
         loadedText = asLoaded ? text : null;
         Source = source;
         SourceLabel = label;
         DeclaredDensity = declaredDensity;
         CellText = text;
         UpdateEdited();

         // fromTyping is false, so even a text identical to the last read is read again.
         StartRead(text, PowderPackingFraction, SelectedRadiation, TwoTheta, fromTyping: false);
      }

      private void UpdateEdited()
      {
         // Typed text is never marked edited; any other source is edited once the text differs
         // from the text loaded.
         IsEdited = Source is not CrystalSourceKind.Editor && !string.Equals(CellText, loadedText, StringComparison.Ordinal);
         SourceCaption = Source is CrystalSourceKind.Editor ? "Source: typed in the editor" : IsEdited ? "Source: " + SourceLabel + " (edited)" : "Source: " + SourceLabel;
      }

      /// <summary>
      /// 2θ must be finite and strictly between 0 and 180 degrees.
      /// </summary>
      private static bool IsValidTwoTheta(double twoTheta) => double.IsFinite(twoTheta) && twoTheta is > 0 and < 180;

      /// <summary>
      /// The depth angles with the chosen angle among them, in order; an invalid angle leaves the list as it is.
      /// </summary>
      internal static IReadOnlyList<double> TwoThetasWith(double chosen)
      {
         if (!IsValidTwoTheta(chosen))
            return DepthTwoThetas;

         // For example 30 gives 20, 30, 40, 60, 80, 100, 120, 140; 40 is already there and adds
         // nothing.
         List<double> angles = [.. DepthTwoThetas.Append(chosen).Distinct().Order()];
         return angles;
      }

      /// <summary>
      /// Starts a read of the Cell, unless typing repeats the request last started.
      /// </summary>
      private void StartRead(string text, double fraction, RadiationOption radiation, double twoTheta, bool fromTyping)
      {
         if (isClosed)
            return;

         ReadRequest request = new(text, fraction, radiation, twoTheta);
         // Only typing is deduplicated; a load always reads again.
         if (fromTyping && request.Equals(System.Threading.Volatile.Read(ref lastStarted)))
            return;

         System.Threading.Volatile.Write(ref lastStarted, request);

         int ticket = System.Threading.Interlocked.Increment(ref generation);
         global::Pelrenia.CIF.CellInscriptionOptions options = new()
         {
            Lambda = (radiation ?? RadiationOption.Default).Lambda,
            PowderPackingFraction = fraction > 0 && fraction <= 1 ? fraction : 1,
            DeclaredDensity = DeclaredDensity,
            TwoThetas = TwoThetasWith(twoTheta)
         };

         // Null text is read as empty.
         ReadTask = ReadAsync(ticket, text ?? string.Empty, options);
      }

      /// <summary>
      /// Reads the Cell off the UI thread through the engine gate, then shows the result unless a newer read started.
      /// </summary>
      private async System.Threading.Tasks.Task ReadAsync(int ticket, string text, global::Pelrenia.CIF.CellInscriptionOptions options)
      {
         // A space group symbol is shown as a query instead of a Cell.
         if (SpaceGroupQueryResolver.TryParse(text, out string symbol))
         {
            // The query is shown only if no newer read started and the tool is still open.
            await ui.RunOnUIThreadAsync(() =>
            {
               if (ticket != System.Threading.Volatile.Read(ref generation) || isClosed)
                  return;

               ShowSpaceGroupQuery(symbol, text);
            }).ConfigureAwait(false);

            return;
         }

         global::Pelrenia.CIF.CellInscriptionResult? result = null;
         string? failure = null;

         if (reader is null)
         {
            failure = "The engine reader is not available.";
         }
         else try
         {
            // The engine gate runs one job at a time; a read no longer current is skipped.
            (bool ran, global::Pelrenia.CIF.CellInscriptionResult read) = await engineGate.RunAsync(() => ticket == System.Threading.Volatile.Read(ref generation), () => reader.Read(text, options)).ConfigureAwait(false);

            if (!ran)
               return;

            result = read;
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
            // The failure is shown in the diagnostics as well as reported.
            failure = "The cell could not be read: " + exception.Message;
         }

         await ui.RunOnUIThreadAsync(() =>
         {
            if (ticket != System.Threading.Volatile.Read(ref generation) || isClosed)
               return;

            ShowResult(result, failure, text);
         }).ConfigureAwait(false);
      }

      private void ShowResult(global::Pelrenia.CIF.CellInscriptionResult? result, string? failure, string readText)
      {
         Diagnostics.Clear();

         // The view is taken and reset to Powder before any result is read, so a failed read also
         // uses up the pending view.
         CrystalPresetView view = pendingView;
         pendingView = CrystalPresetView.Default;

         // A Cell leaves the symmetry query, and a failed read leaves it too.
         LeaveSpaceGroupQuery();

         if (result is { Success: true })
         {
            CrystallographyToolViewModel.CustomizationRestore restore = PrepareCustomizationChange(readText);
            CrystalStructure? structure = InscriptionStructureAdapter.Show(Structure, result.Cell);
            // Prepare and complete bracket the structure's replacement: the old view is saved
            // before it, and the new one is restored after it.
            CompleteCustomizationChange(restore);
            if (structure is not null && view == CrystalPresetView.StackingAxis)
            {
               // A stacking-axis preset sets its color scheme and camera, unless the structure keeps its own.
               if (restore.Specific is null)
                  Structure.ColorSchemeIndex = 1;

               if (restore.Specific?.Camera is null)
                  Structure.LookAlong(structure.Cell.AVector, structure.Cell.CVector);
            }

            PackingMeasure? measure = structure is null ? null : CrystalPacking.Measure(structure);

            hasValidStructure = structure is not null;
            Result = result;
            // A packing fraction that is NaN or infinite is shown as none.
            SpherePackingFraction = measure is { Fraction: var drawn } && double.IsFinite(drawn) ? drawn : null;
            Info = CrystallographyInfoBuilder.Build(result, measure);
            BondRows = [.. Info.Bonds.Select((bond, k) => new BondDrawingRow(k, bond))];
            selectedBondRows = [];
            RefreshDrawn();
            Banner = null;
            symmetry.Update(result, readText);
            // Saving here writes the newly loaded text and view.
            SaveNow();

            return;
         }

         // A failed read clears the reset flag, so the next successful read does not take the
         // stock view.
         resetting = false;
         if (failure is not null)
            Diagnostics.Add(new CellDiagnostic(0, 0, failure));

         foreach (CellDiagnostic diagnostic in result?.Diagnostics ?? [])
            Diagnostics.Add(diagnostic);

         // The previous structure stays in view; the banner says so only when one was ever shown.
         Banner = hasValidStructure ? "Showing the last valid structure." : null;
      }

      private async System.Threading.Tasks.Task LoadSelectedPresetAsync()
      {
         if (SelectedPreset is not { } preset || !await ConfirmReplaceAsync().ConfigureAwait(false))
            return;

         await ui.RunOnUIThreadAsync(() => ApplyPreset(preset)).ConfigureAwait(false);
      }

      private async System.Threading.Tasks.Task LoadSelectedEntryAsync()
      {
         if (SelectedEntry is not { } entry || !await ConfirmReplaceAsync().ConfigureAwait(false))
            return;

         await LoadEntryAsync(entry).ConfigureAwait(false);
      }

      private async System.Threading.Tasks.Task ResetAsync()
      {
         // Without a dialog service, Reset runs without asking.
         if (dialog is not null && await dialog.ConfirmDialog(ResetQuestion, "Reset", "Keep").ConfigureAwait(false) is not true)
            return;

         await ui.RunOnUIThreadAsync(() =>
         {
            // The reset forgets the kept structures along with the rest of the view.
            customizations.Clear();
            shownIdentity = null;
            startupCustomizations = null;

            // Reset restores the structure's own stock view: back to the state where nothing was changed.
            ApplyDefaultGeneralView(null);
            Structure.IsSphere = false;
            Structure.SphereRadius = 6;
            Structure.SphereCenterX = Structure.SphereCenterY = Structure.SphereCenterZ = 0.5;
            PowderPackingFraction = 1;
            SelectedRadiation = RadiationOption.Default;
            TwoTheta = DefaultTwoTheta;
            StopSearch();
            ResetSearchState();
            SearchCod = SearchMyCrystals = true;
            Structure.FrameViewCamera();

            // Set before the preset is applied, so the read the preset starts takes the stock view
            // and not the stored one.
            resetting = true;
            int startedAt = System.Threading.Volatile.Read(ref generation);

            // The default preset, or the first one when the catalog has no such entry.
            ApplyPreset(Presets.FirstOrDefault(p => p.Key == DefaultPresetKey) ?? Presets.FirstOrDefault());

            // A preset that started no read clears the flag here.
            if (System.Threading.Volatile.Read(ref generation) == startedAt)
               resetting = false;
         }).ConfigureAwait(false);
      }

      /// <summary>
      /// Puts a transformed Cell in the editor as loaded, its label naming the setting it was transformed to.
      /// </summary>
      private async System.Threading.Tasks.Task UseInEditorAsync(string text, string symbol)
      {
         if (!await ConfirmReplaceAsync().ConfigureAwait(false))
            return;

         await ui.RunOnUIThreadAsync(() =>
         {
            // Any earlier ", transformed to …" is cut off first, so the label names only the
            // newest setting.
            string label = SourceLabel.IndexOf(TransformedSuffix, StringComparison.Ordinal) is var cut && cut >= 0 ? SourceLabel[..cut] : SourceLabel;
            string shown = string.IsNullOrWhiteSpace(symbol) ? label : label + TransformedSuffix + symbol;

            SetText(text, Source, shown, DeclaredDensity, asLoaded: true);
         }).ConfigureAwait(false);
      }

      /// <summary>
      /// True when the editor's text may be replaced: nothing was typed by hand, or the user agrees.
      /// </summary>
      private async System.Threading.Tasks.Task<bool> ConfirmReplaceAsync()
      {
         // No prompt when the text is unedited and not typed, when typed text is blank, or when
         // there is no dialog service.
         if ((!IsEdited && !(Source == CrystalSourceKind.Editor && !string.IsNullOrWhiteSpace(CellText))) || dialog is null)
            return true;

         return await dialog.ConfirmDialog("The text in the editor was changed by hand. Replace it?", "Replace", "Cancel").ConfigureAwait(false) is true;
      }

      private async System.Threading.Tasks.Task OpenModelAsync()
      {
         if (dialog is null)
            return;

         string[]? selected = await dialog.OpenFile([Tuple.Create(new List<string> { "*.obj" }, "Wavefront OBJ")], false).ConfigureAwait(false);

         // A cancelled dialog or a blank path reads nothing.
         if (selected is not { Length: > 0 } || string.IsNullOrWhiteSpace(selected[0]))
            return;

         ModelTask = ReadModelAsync(selected[0]);
         await ModelTask.ConfigureAwait(false);
      }

      private void CloseModel()
      {
         Structure.CloseMesh();
         if (modelNotice != null && Notice == modelNotice)
            Notice = null;
         modelNotice = null;
      }

      /// <summary>
      /// The slot is emptied and the read cancelled in one step, so a read is never cancelled
      /// twice.
      /// </summary>
      private void CancelModelRead() => System.Threading.Interlocked.Exchange(ref modelCancel, null)?.Cancel();

      /// <summary>
      /// Reads an OBJ file off the main thread and shows it in place of the structure, with the colors its .mtl gives;
      /// a refused file is explained in the notice.
      /// </summary>
      private async System.Threading.Tasks.Task ReadModelAsync(string path)
      {
         // The newest read owns the slot, so Cancel stops it.
         System.Threading.CancellationTokenSource cancel = new ();
         // A newer read takes the slot and cancels the read it replaces.
         System.Threading.Interlocked.Exchange(ref modelCancel, cancel)?.Cancel();

         string name = System.IO.Path.GetFileName(path);

         await ui.RunOnUIThreadAsync(() =>
         {
            ReadingModelText = ReadingModelLabel;
            IsReadingModel = true;
            Notice = null;
         }).ConfigureAwait(false);

         Viewer3D.ObjModel? model = null;
         string? failure = null;

         try
         {
            // The token stops the read before it starts and is also passed to the reader to stop
            // it while it runs.
            model = await System.Threading.Tasks.Task.Run(() => Viewer3D.ObjReader.Read(path, objOptions, cancel.Token), cancel.Token).ConfigureAwait(false);
         }
         catch (OperationCanceledException)
         {
            // Cancelled: nothing is shown.
         }
         catch (Viewer3D.ObjReadException refused)
         {
            failure = ModelRefusalText(name, refused);
         }
         catch (Exception exception) when (exception is System.IO.IOException or UnauthorizedAccessException)
         {
            failure = "The 3D model '" + name + "' was not opened: the file could not be read. Check that it exists and that no other program holds it, then open it again.";
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
            failure = "The 3D model '" + name + "' was not opened: reading it failed. Open it again; if it fails again, export the model again from the program that made it.";
         }

         await ui.RunOnUIThreadAsync(() =>
         {
            if (System.Threading.Volatile.Read(ref modelCancel) is not { } current || current == cancel)
               IsReadingModel = false;
            // A cancelled read or a closed tool drops the result; the reading indicator is turned
            // off unless a newer read holds the slot.
            if (isClosed || cancel.IsCancellationRequested)
               return;

            if (model is not null)
            {
               Structure.ShowMesh(model.ToScene(), name);
               // The notice is remembered as the model's own, so CloseModel clears only the notice
               // the model set.
               Notice = modelNotice = model.Warnings.Count > 0 ? string.Join("\n", model.Warnings) : null;

               return;
            }

            if (failure is not null)
               Notice = failure;
         }).ConfigureAwait(false);

         // Only a read that is still current clears the slot.

         if (System.Threading.Interlocked.CompareExchange(ref modelCancel, null, cancel) == cancel)
            cancel.Dispose();
      }

      /// <summary>
      /// Opens a trajectory or a set of frames chosen in the dialog, under the structure's current scene settings.
      /// </summary>
      private async System.Threading.Tasks.Task OpenAnimationAsync()
      {
         if (dialog is null)
            return;

         string[]? chosen = await dialog.OpenFile(
            [Tuple.Create(new List<string> { "*.xyz", "*.extxyz", "*.axsf", "*.obj", "*.cif" }, "Animations"),
             Tuple.Create(new List<string> { "*.xyz", "*.extxyz" }, "XYZ trajectory"),
             Tuple.Create(new List<string> { "*.axsf" }, "XCrySDen animation"),
             Tuple.Create(new List<string> { "*.obj" }, "Wavefront OBJ"),
             Tuple.Create(new List<string> { "*.cif" }, "CIF")], true).ConfigureAwait(false);

         // All-blank selections count as none.
         if (chosen is not { Length: > 0 } || chosen.All(string.IsNullOrWhiteSpace))
            return;

         // The scene inputs are taken on the UI thread.

         (Viewer3D.Crystal.CrystalSceneOptions options, Viewer3D.Crystal.CrystalAppearance appearance) =
            await ui.RunOnUIThreadAsync(Structure.AnimationSceneInput).ConfigureAwait(false);
         // The scene settings are taken before the read, so later changes to the view do not
         // affect the frames.
         AnimationTask = ReadAnimationAsync(ct => animation.ReadAsync(chosen, options, appearance, ct));
         await AnimationTask.ConfigureAwait(false);
      }

      /// <summary>
      /// A folder's OBJ files as the frames of an animation.
      /// </summary>
      private async System.Threading.Tasks.Task OpenAnimationFolderAsync()
      {
         if (dialog is null)
            return;

         string? folder = await dialog.SelectFolder().ConfigureAwait(false);

         if (string.IsNullOrWhiteSpace(folder))
            return;

         AnimationTask = ReadAnimationAsync(ct => animation.ReadFolderAsync(folder, ct));
         await AnimationTask.ConfigureAwait(false);
      }

      private async System.Threading.Tasks.Task ReadAnimationAsync(System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<AnimationRead>> read)
      {
         System.Threading.CancellationTokenSource cancel = new ();
         // Animations share the model's slot, so Cancel stops whichever read started last.
         System.Threading.Interlocked.Exchange(ref modelCancel, cancel)?.Cancel();

         await ui.RunOnUIThreadAsync(() =>
         {
            ReadingModelText = ReadingAnimationLabel;
            IsReadingModel = true;
            Notice = null;
         }).ConfigureAwait(false);

         AnimationRead? result = null;
         string? failure = null;

         try
         {
            result = await System.Threading.Tasks.Task.Run(() => read(cancel.Token), cancel.Token).ConfigureAwait(false);
            // A read that returns with a Failure and no sequence shows that failure.
            failure = result.Failure;
         }
         catch (OperationCanceledException)
         {
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
            failure = "The animation was not opened: reading it failed. Open it again; if it fails again, write the files again from the program that made them.";
         }

         await ui.RunOnUIThreadAsync(() =>
         {
            if (System.Threading.Volatile.Read(ref modelCancel) is not { } current || current == cancel)
               IsReadingModel = false;
            if (isClosed || cancel.IsCancellationRequested)
               return;

            if (result?.Sequence is { } sequence)
            {
               Structure.ShowAnimation(sequence, result.Caption);
               // A warning repeated across frames is shown once.
               Notice = modelNotice = result.Warnings.Count > 0 ? string.Join("\n", result.Warnings.Distinct()) : null;

               return;
            }

            if (failure is not null)
               Notice = failure;
         }).ConfigureAwait(false);

         if (System.Threading.Interlocked.CompareExchange(ref modelCancel, null, cancel) == cancel)
            cancel.Dispose();
      }

      /// <summary>
      /// The notice for a refused OBJ file: what was wrong and what to do. Too many triangles says how many there are
      /// and what the limit is.
      /// </summary>
      internal static string ModelRefusalText(string name, Viewer3D.ObjReadException refused)
      {
         string prefix = "The 3D model '" + name + "' was not opened: ";

         return refused.Reason switch
         {
            Viewer3D.ObjReadError.TooManyTriangles => prefix + System.FormattableString.Invariant($"it has {refused.Count:N0} triangles, and the viewer draws at most {refused.Limit:N0}. Simplify the mesh in the program that made it and open it again."),
            Viewer3D.ObjReadError.TooManyVertices => prefix + System.FormattableString.Invariant($"it has {refused.Count:N0} vertices, and the viewer reads at most {refused.Limit:N0}. Simplify the mesh in the program that made it and open it again."),
            Viewer3D.ObjReadError.FileTooLarge => prefix + System.FormattableString.Invariant($"the file is larger than {refused.Limit / 1.048576e6:0.#} MB, the most the viewer reads. Simplify the mesh and open it again."),
            Viewer3D.ObjReadError.Empty => prefix + "the file has no faces to draw. Open a file with at least one face line (f).",
            Viewer3D.ObjReadError.IndexOutOfRange => prefix + System.FormattableString.Invariant($"line {refused.Line} refers to a vertex that is not defined before it. Fix that line, or export the model again."),
            _ => prefix + System.FormattableString.Invariant($"line {refused.Line} is not valid OBJ. Fix that line, or export the model again.")
         };
      }

      /// <summary>
      /// Copies the Cell text to the clipboard.
      /// </summary>
      private void CopyInscription()
      {
         if (!string.IsNullOrWhiteSpace(CellText))
            clipboard?.CopyToClipBoard(CellText);
      }

      private void SaveNow()
      {
         // Nothing is saved without a folder, while a state is being applied, or after closing.
         if (settingsFolder is null || applyingCustomizations || isClosed)
            return;

         try
         {
            persistence.Save(settingsFolder, ToState());
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
         }
      }

      [Reactive] public partial bool RememberCustomizationsBetweenSessions { get; set; }
      private void CreateCustomizationPersistence(IScheduler scheduler)
      {
         // The flag's own change is saved at once: it is the switch, not one of the edits a quiet interval waits out.
         disposables.Add(this.WhenAnyValue(x => x.RememberCustomizationsBetweenSessions).Skip(1).Subscribe(_ => SaveNow()));

         // Any change of the structure, its camera or its window saves after a quiet interval.
         IObservable<System.Reactive.Unit> editor = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
            h => Structure.PropertyChanged += h, h => Structure.PropertyChanged -= h).Select(_ => System.Reactive.Unit.Default);
         IObservable<System.Reactive.Unit> camera = System.Reactive.Linq.Observable.FromEventPattern(h => Structure.Camera.Changed += h, h => Structure.Camera.Changed -= h).Select(_ => System.Reactive.Unit.Default);
         IObservable<System.Reactive.Unit> window = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
            h => StructureWindow.PropertyChanged += h, h => StructureWindow.PropertyChanged -= h).Select(_ => System.Reactive.Unit.Default);
         // Throttle saves once every change has been quiet for ReadDelay, so dragging the camera
         // writes only once; the save itself runs on the UI thread.
         disposables.Add(editor.Merge(camera).Merge(window).Throttle(ReadDelay, scheduler).Subscribe(_ =>
         {
            // Not while the switch is off, and not while a state is being applied.
            // Posted, not waited for: the throttle calls this under its lock, which the UI thread takes when it moves the camera.
            if (RememberCustomizationsBetweenSessions && !applyingCustomizations && !isClosed)
               ui.RunOnUIThreadAsync(SaveNow);
         }));
      }

      private void LoadCustomizationState(CrystallographyCustomizations? state)
      {
         shownIdentity = null;
         customizations.Clear();
         // The startup view is kept only while remembering is on; with it off, the stored
         // structures are dropped.
         startupCustomizations = RememberCustomizationsBetweenSessions ? state : null;

         if (startupCustomizations?.Structures is { } all)
            foreach (KeyValuePair<string, CrystallographyStructureCustomization> entry in all)
               customizations[entry.Key] = entry.Value;
      }

      private CrystallographyCustomizations? CaptureCustomizationState()
      {
         // Until a structure is shown, the startup state is handed back as it was read, so a
         // restart without a load does not lose it.
         if (startupCustomizations is not null && shownIdentity is null)
            return startupCustomizations;

         CaptureCurrentCustomization();

         // The structures are handed out in a fresh copy, so a later clear here does not reach the saved state.
         CrystallographyViewChoices view = CaptureViewChoices();
         return new()
         {
            View = view with { Appearance = GeneralAppearance(view.Appearance) },
            Structures = new Dictionary<string, CrystallographyStructureCustomization>(customizations, StringComparer.Ordinal),
            Window = StructureWindow.Placement,
            StructureFocused = StructureFocused,
            StructureDetached = StructureWindow.IsDetached
         };
      }

      /// <summary>
      /// Keeps the shown structure's own view under the identity it is filed under.
      /// </summary>
      private void CaptureCurrentCustomization()
      {
         if (shownIdentity is not { } key || !Structure.HasStructure)
            return;

         // While a mesh is shown, the camera last kept for the structure stands.
         CrystallographyCameraState? camera = customizations.GetValueOrDefault(key)?.Camera;
         // The camera of a mesh is not the structure's, so it is not recorded as the structure's
         // camera.
         if (Structure.Scene is not null && !Structure.IsMeshShown)
         {
            Viewer3D.CameraState state = Structure.Camera.State;
            camera = new(state.Orientation.X, state.Orientation.Y, state.Orientation.Z, state.Orientation.W,
               state.Target.X, state.Target.Y, state.Target.Z, state.ViewRadius);
         }

         customizations[key] = new()
         {
            Appearance = Structure.CaptureAppearanceSnapshot(key),
            Camera = camera,
            RepeatA = Structure.RepeatA,
            RepeatB = Structure.RepeatB,
            RepeatC = Structure.RepeatC
         };
      }
      private CrystallographyToolViewModel.CustomizationRestore PrepareCustomizationChange(string readText)
      {
         CaptureCurrentCustomization();

         // The structure's identity: a hash of the Cell, normalized so a line ending or a final blank line is not a
         // new structure.
         string identity = System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(readText.Replace("\r\n", "\n").Trim())));
         // A reset takes the stock view, the first load after startup takes the stored view, and
         // later loads keep the current view.
         CrystallographyViewChoices view = resetting ? new() : startupCustomizations?.View ?? CaptureViewChoices();
         resetting = false;

         return new(identity, view, customizations.GetValueOrDefault(identity), startupCustomizations);
      }
      private void CompleteCustomizationChange(CrystallographyToolViewModel.CustomizationRestore restore)
      {
         if (!Structure.HasStructure)
            return;

         bool wasApplying = applyingCustomizations;
         applyingCustomizations = true;

         try
         {
            bool changed = shownIdentity != restore.Identity;
            // A new structure without a camera of its own is framed; the same structure read again
            // keeps the camera as it was.
            if (changed && restore.Specific?.Camera is null)
               Structure.FrameViewCamera();

            shownIdentity = restore.Identity;
            ApplyViewChoices(restore.View);

            if (restore.View.Appearance is not null || restore.Specific?.Appearance is not null)
               Structure.RestoreAppearanceSnapshot(MergeAppearance(restore.View.Appearance, restore.Specific?.Appearance, restore.Identity)!);

            if (restore.Specific is { } s)
            {
               Structure.RestoreExtent(s.RepeatA > 0 ? s.RepeatA : Structure.RepeatA, s.RepeatB > 0 ? s.RepeatB : Structure.RepeatB, s.RepeatC > 0 ? s.RepeatC : Structure.RepeatC, s.Appearance?.SphereRadius);
               RestoreCamera(s.Camera);
            }

            // A polyhedra style the new structure cannot draw falls back to ball and stick with
            // atoms shown.
            if (Structure.IsPolyhedraStyle && !Structure.IsPolyhedraEnabled)
            {
               Structure.Style = CrystalStyle.BallAndStick;
               Structure.ShowAtoms = true;
            }

            // A new structure with no view of its own leaves a sphere that holds none of its atoms.
            if (changed && restore.Specific is null)
               FallBackFromAnEmptySphere();

            // The startup window placement and focus apply once, with the first structure, and are
            // then let go.
            if (restore.Startup is { } startup)
            {
               StructureWindow.Placement = startup.Window;
               StructureFocused = startup.StructureFocused;
               if (startup.StructureDetached)
                  StructureWindow.Detach();
            }

            startupCustomizations = null;
         }
         finally
         {
            applyingCustomizations = wasApplying;
         }
      }

      /// <summary>
      /// The stock view the 3D model has when there is nothing of the user's to carry: what Reset restores. A
      /// per-structure appearance stays in place of the stock one when one is given.
      /// </summary>
      private void ApplyDefaultGeneralView(Brivirel.Models.Results.StructureAppearanceEntry? specific)
      {
         // Appearance is set only when a structure is shown; the toggles below apply in any case.
         if (Structure.HasStructure)
            Structure.RestoreAppearanceSnapshot(specific is null
                  ? new Brivirel.Models.Results.StructureAppearanceEntry()
                  : MergeAppearance(new Brivirel.Models.Results.StructureAppearanceEntry(), specific, shownIdentity ?? string.Empty)!);

         Structure.ShowAtoms = true;
         Structure.ShowBonds = true;
         Structure.ShowCell = true;
         Structure.Style = CrystalStyle.BallAndStick;
         Structure.RestoreExtent(1, 1, 1, null);
         Structure.ShowBoundaryAtoms = true;
         Structure.CompleteCoordination = true;
         Structure.ShowLabels = true;
         Structure.BallScale = 0.4;
         Structure.IsPerspective = false;
      }

      private void RestoreDefaultView()
      {
         // The stock view onto the current structure, keeping the structure's own appearance.
         Brivirel.Models.Results.StructureAppearanceEntry? specific = Structure.HasStructure
               ? Structure.CaptureAppearanceSnapshot(shownIdentity ?? string.Empty) ?? new Brivirel.Models.Results.StructureAppearanceEntry()
               : null;

         ApplyDefaultGeneralView(specific);
      }

      private void FallBackFromAnEmptySphere()
      {
         // A sphere that holds no atom shows no atom, so the whole cell is shown.
         if (Structure.IsSphere && Structure.ShowAtoms && !Structure.IsBuildingScene
            && Structure.CrystalScene is { AtomCount: 0 } && Structure.HiddenAtomCount == 0)
         {
            Structure.IsSphere = false;
            Notice = EmptySphereNotice;
         }
      }
      private void RestoreCamera(CrystallographyCameraState? c)
      {
         if (c is null)
            return;

         // The camera is restored only when every value is finite, the radius is positive and the
         // orientation is not a zero quaternion.
         float[] values = [c.X, c.Y, c.Z, c.W, c.TargetX, c.TargetY, c.TargetZ, c.Radius];
         System.Numerics.Quaternion orientation = new(c.X, c.Y, c.Z, c.W);

         if (values.All(float.IsFinite) && c.Radius > 0 && orientation.LengthSquared() > 1e-12f)
            Structure.RestoreViewCamera(new Viewer3D.CameraState(orientation, new System.Numerics.Vector3(c.TargetX, c.TargetY, c.TargetZ), c.Radius));
      }

      /// <summary>
      /// The general view as one record.
      /// </summary>
      private CrystallographyViewChoices CaptureViewChoices() => new()
      {
         Style = Structure.Style.ToString(),
         RepeatA = Structure.RepeatA,
         RepeatB = Structure.RepeatB,
         RepeatC = Structure.RepeatC,
         ShowBoundaryAtoms = Structure.ShowBoundaryAtoms,
         CompleteCoordination = Structure.CompleteCoordination,
         ShowLabels = Structure.ShowLabels,
         IsPerspective = Structure.IsPerspective,
         IsSphere = Structure.IsSphere,
         IsAutomaticBondLength = Structure.IsAutomaticBondLength,
         ShowOptions = Structure.ShowOptions,
         ShowPolyhedronVertices = Structure.ShowPolyhedronVertices,
         ShowBondsInsidePolyhedra = Structure.ShowBondsInsidePolyhedra,
         ShowVoidSpheres = Structure.ShowVoidSpheres,
         AnimateThermalMotion = Structure.AnimateThermalMotion,
         BallScale = Structure.BallScale,
         SphereRadius = Structure.SphereRadius,
         SphereCenterX = Structure.SphereCenterX,
         SphereCenterY = Structure.SphereCenterY,
         SphereCenterZ = Structure.SphereCenterZ,
         BondLengthLimit = Structure.BondLengthLimit,
         OptionsTabIndex = Structure.OptionsTabIndex,
         UVersion = Structure.UVersion.ToString(),
         ProbabilityLevel = Structure.ProbabilityLevel,
         DisplacementMagnification = Structure.DisplacementMagnification,
         PolyhedronOpacity = Structure.PolyhedronOpacity,
         ThermalAmplitude = Structure.ThermalAmplitude,
         PlaybackRate = Structure.PlaybackRate,
         RepeatIndex = Structure.RepeatIndex,
         Appearance = Structure.CaptureAppearanceSnapshot(shownIdentity ?? string.Empty)
      };

      /// <summary>
      /// Writes the general view onto the structure, each value checked against the range its user interface offers; values outside it are left alone,
      /// so one stale number does not drop the rest.
      /// </summary>
      private void ApplyViewChoices(CrystallographyViewChoices c)
      {
         if (Enum.TryParse(c.Style, out Viewer3D.Crystal.CrystalStyle style) && Enum.IsDefined(style))
            Structure.Style = style;

         Structure.RestoreExtent(c.RepeatA ?? Structure.RepeatA, c.RepeatB ?? Structure.RepeatB, c.RepeatC ?? Structure.RepeatC, c.SphereRadius);

         if (c.ShowBoundaryAtoms is not null)
            Structure.ShowBoundaryAtoms = c.ShowBoundaryAtoms.Value;
         if (c.CompleteCoordination is not null)
            Structure.CompleteCoordination = c.CompleteCoordination.Value;
         if (c.ShowLabels is not null)
            Structure.ShowLabels = c.ShowLabels.Value;
         if (c.IsPerspective is not null)
            Structure.IsPerspective = c.IsPerspective.Value;
         if (c.IsSphere is not null)
            Structure.IsSphere = c.IsSphere.Value;
         if (c.IsAutomaticBondLength is not null)
            Structure.IsAutomaticBondLength = c.IsAutomaticBondLength.Value;
         if (c.ShowOptions is not null)
            Structure.ShowOptions = c.ShowOptions.Value;
         if (c.ShowPolyhedronVertices is not null)
            Structure.ShowPolyhedronVertices = c.ShowPolyhedronVertices.Value;
         if (c.ShowBondsInsidePolyhedra is not null)
            Structure.ShowBondsInsidePolyhedra = c.ShowBondsInsidePolyhedra.Value;
         if (c.ShowVoidSpheres is not null)
            Structure.ShowVoidSpheres = c.ShowVoidSpheres.Value;

         static void SetFinite(double? value, double min, double max, Action<double> apply)
         {
            if (value is double v && double.IsFinite(v) && v >= min && v <= max)
               apply(v);
         }

         SetFinite(c.BallScale, 0.01, 1.0, v => Structure.BallScale = v);
         SetFinite(c.SphereRadius, 1, 20, v => Structure.SphereRadius = v);
         Structure.SphereCenterX = SphereCenter(c.SphereCenterX, Structure.SphereCenterX);
         Structure.SphereCenterY = SphereCenter(c.SphereCenterY, Structure.SphereCenterY);
         Structure.SphereCenterZ = SphereCenter(c.SphereCenterZ, Structure.SphereCenterZ);
         SetFinite(c.BondLengthLimit, 0.5, 3.5, v => Structure.BondLengthLimit = v);

         // The options page index must be one of the 4 tabs.
         if (c.OptionsTabIndex is int opt && opt is >= 0 and < 4)
            Structure.OptionsTabIndex = opt;
         if (Enum.TryParse(c.UVersion, out Brivirel.ViewModels.Results.Structure.DisplacementVersion version) && Enum.IsDefined(version))
            Structure.UVersion = version;
         if (c.ProbabilityLevel is int level && CrystalStructureViewModel.ProbabilityLevels.Contains(level))
            Structure.ProbabilityLevel = level;
         SetFinite(c.DisplacementMagnification, 0.1, 5, v => Structure.DisplacementMagnification = v);
         SetFinite(c.PolyhedronOpacity, 0, 1, v => Structure.PolyhedronOpacity = v);
         SetFinite(c.ThermalAmplitude, 0.25, 3, v => Structure.ThermalAmplitude = v);
         if (c.PlaybackRate is double rate && CrystalStructureViewModel.PlaybackRates.Contains(rate))
            Structure.PlaybackRate = rate;
         if (c.RepeatIndex is int ri && ri >= 0 && ri < CrystalStructureViewModel.RepeatOptions.Count)
            Structure.RepeatIndex = ri;
         if (c.AnimateThermalMotion is not null)
            Structure.AnimateThermalMotion = c.AnimateThermalMotion.Value;
      }

      /// <summary>
      /// Sphere centers are fractions of the cell, from 0 to 1; anything else keeps the current
      /// value.
      /// </summary>
      private static double SphereCenter(double? stored, double current)
         => stored is double value && value is >= 0 and <= 1 ? value : current;

      /// <summary>
      /// True for the levels of the general view; every other level is one atom's or bond's own setting.
      /// </summary>
      private static bool IsGeneralRule(Brivirel.Models.Results.StructureAppearanceRule r)
         => r.Level is "Default" or "Element" or "PolyhedronDefault" or "PolyhedronElement";

      /// <summary>
      /// The general view's appearance, with its general rules only.
      /// </summary>
      private static Brivirel.Models.Results.StructureAppearanceEntry? GeneralAppearance(Brivirel.Models.Results.StructureAppearanceEntry? entry)
         => entry is null ? null : MergeAppearance(entry, null, entry.PhaseLabel);

      /// <summary>
      /// The general and per-structure records as one: the general settings and rules from the first, the structure's
      /// own rules, removed bonds, polyhedron sites and clip from the second.
      /// </summary>
      private static Brivirel.Models.Results.StructureAppearanceEntry? MergeAppearance(
         Brivirel.Models.Results.StructureAppearanceEntry? general, Brivirel.Models.Results.StructureAppearanceEntry? specific, string key)
      {
         // With no general record, the specific one also serves as general; with neither, an empty
         // record is used.
         general ??= specific ?? new Brivirel.Models.Results.StructureAppearanceEntry();
         Brivirel.Models.Results.StructureAppearanceEntry per = specific ?? general;

         Brivirel.Models.Results.StructureAppearanceEntry result = new()
         {
            PhaseLabel = key,
            ShowAtoms = general.ShowAtoms,
            ShowBonds = general.ShowBonds,
            ShowCell = general.ShowCell,
            ShowPolyhedronCenters = general.ShowPolyhedronCenters,
            ColorScheme = general.ColorScheme,
            LabelSize = general.LabelSize,
            Background = general.Background,
            Outline = general.Outline
         };

         // The general rules with this structure's visibility come first, then the structure's own
         // atom and bond rules.
         result.Rules = [.. MergeGeneralRules(general.Rules, specific?.Rules), .. (specific?.Rules ?? []).Where(r => !IsGeneralRule(r))];
         result.RemovedBonds = specific?.RemovedBonds;
         result.PolyhedronSites = specific?.PolyhedronSites;

         result.Clip = per.Clip;
         result.SphereRadius = per.SphereRadius;
         result.SphereCenterX = per.SphereCenterX;
         result.SphereCenterY = per.SphereCenterY;
         result.SphereCenterZ = per.SphereCenterZ;
         result.MaxBondLength = general.MaxBondLength;

         return result;
      }

      /// <summary>
      /// The general rules, each taking the structure's own visibility mark for its key, followed by the structure's
      /// marks that have no general rule.
      /// </summary>
      private static System.Collections.Generic.List<Brivirel.Models.Results.StructureAppearanceRule> MergeGeneralRules(
         System.Collections.Generic.IEnumerable<Brivirel.Models.Results.StructureAppearanceRule>? general,
         System.Collections.Generic.IEnumerable<Brivirel.Models.Results.StructureAppearanceRule>? specific)
      {
         // The structure's general visibility marks, by key.
         Dictionary<(string, string), bool?> visibility = [];
         foreach (Brivirel.Models.Results.StructureAppearanceRule r in (specific ?? []).Where(IsGeneralRule))
            visibility[(r.Level, r.Element)] = r.Visible;

         List<Brivirel.Models.Results.StructureAppearanceRule> result = [];
         HashSet<(string, string)> seen = [];
         foreach (Brivirel.Models.Results.StructureAppearanceRule g in (general ?? []).Where(IsGeneralRule))
         {
            (string level, string element) key = (g.Level, g.Element);
            Brivirel.Models.Results.StructureAppearanceRule copy = CopyRule(g);
            // The general rule's visibility is always replaced by the structure's mark, or null
            // when there is none.
            copy.Visible = visibility.GetValueOrDefault(key);
            seen.Add(key);

            // An empty rule is left out.
            if (!IsEmptyRule(copy))
            {
               int existing = result.FindIndex(r => r.Level == key.level && r.Element == key.element);
               // A key that appears twice in the general rules keeps the last one, in the place of
               // the first.
               if (existing >= 0)
                  result[existing] = copy;
               else
                  result.Add(copy);
            }
         }

         // A structure's own mark with no general rule is carried over as a rule of its own.
         foreach ((var key, bool? mark) in visibility)
            if (mark is not null && !seen.Contains(key))
               result.Add(new Brivirel.Models.Results.StructureAppearanceRule { Level = key.Item1, Element = key.Item2, Visible = mark });

         return result;
      }

      private static bool IsEmptyRule(Brivirel.Models.Results.StructureAppearanceRule r) =>
         r.Visible is null && r.Color is null && r.Opacity is null && r.RadiusScale is null && r.MaxBondLength is null
         && r.ShowLabel is null && r.LabelText is null && r.FaceColor is null && r.FaceOpacity is null
         && r.ShowFaces is null && r.EdgeColor is null && r.EdgeWidth is null && r.ShowEdges is null;

      private static Brivirel.Models.Results.StructureAppearanceRule CopyRule(Brivirel.Models.Results.StructureAppearanceRule r) => new()
      {
         Level = r.Level, Label = r.Label, Ordinal = r.Ordinal, A = r.A, B = r.B, C = r.C, Element = r.Element,
         Visible = r.Visible, Color = r.Color, Opacity = r.Opacity, RadiusScale = r.RadiusScale, MaxBondLength = r.MaxBondLength,
         ShowLabel = r.ShowLabel, LabelText = r.LabelText, FaceColor = r.FaceColor, FaceOpacity = r.FaceOpacity,
         ShowFaces = r.ShowFaces, EdgeColor = r.EdgeColor, EdgeWidth = r.EdgeWidth, ShowEdges = r.ShowEdges
      };

      public IReadOnlyList<CrystalPresetChoice> PresetChoices { get; private set; }

      /// <summary>
      /// The preset chosen in the list; choosing one selects its preset.
      /// </summary>
      [Reactive] public partial CrystalPresetChoice? SelectedPresetChoice { get; set; }

      /// <summary>
      /// The count of the displacements behind the choices, awaited by the tests.
      /// </summary>
      internal System.Threading.Tasks.Task DisplacementTask { get; private set; } = System.Threading.Tasks.Task.CompletedTask;
      private void CreatePresetChoices(Brivirel.Business.Crystals.Presets.ICrystalPresetDisplacementInspector? inspector)
      {
         displacementInspector = inspector;
         PresetChoices = [.. Presets.Select(p => new CrystalPresetChoice(p))];

         disposables.Add(this.WhenAnyValue(x => x.SelectedPreset).Subscribe(ShowPresetChoice));
         // Skip(1) keeps the choice present at subscription from being loaded.
         disposables.Add(Observable.Skip(this.WhenAnyValue(x => x.SelectedPresetChoice), 1).Subscribe(ChoosePreset));
      }

      /// <summary>
      /// Marks the choice of the preset in the editor, without choosing it again.
      /// </summary>
      private void ShowPresetChoice(CrystalPreset? preset)
      {
         CrystalPresetChoice? choice = preset is null ? null : PresetChoices.FirstOrDefault(c => c.Key == preset.Key);

         // A counter, not a flag, so nested updates still keep ChoosePreset from firing.
         syncingPresetChoice++;
         try
         {
            SelectedPresetChoice = choice;
         }
         finally
         {
            syncingPresetChoice--;
         }
      }

      /// <summary>
      /// A choice selects its preset.
      /// </summary>
      private void ChoosePreset(CrystalPresetChoice? choice)
      {
         // A choice of the preset already selected does nothing.
         if (syncingPresetChoice > 0 || choice is null || string.Equals(choice.Key, SelectedPreset?.Key, StringComparison.Ordinal))
            return;

         SelectedPreset = choice.Preset;
      }

      /// <summary>
      /// Starts counting the displacements behind the choices, after the first read.
      /// </summary>
      private void StartDisplacementTags()
      {
         Brivirel.Business.Crystals.Presets.ICrystalPresetDisplacementInspector? inspector = displacementInspector;

         if (inspector is not null && PresetChoices.Count > 0)
            DisplacementTask = ComputeDisplacementTagsAsync(inspector, ReadTask);
      }

      /// <summary>
      /// The counts, one choice at a time through the engine gate, each marked on the UI thread as it lands.
      /// </summary>
      private async System.Threading.Tasks.Task ComputeDisplacementTagsAsync(Brivirel.Business.Crystals.Presets.ICrystalPresetDisplacementInspector inspector, System.Threading.Tasks.Task firstRead)
      {
         try
         {
            // The counts wait for the first read, so that read goes through the engine gate first.
            await firstRead.ConfigureAwait(false);
         }
         catch { /* a failed first read does not hold up the counts */ }

         foreach (CrystalPresetChoice choice in PresetChoices)
         {
            try
            {
               (bool ran, Brivirel.Business.Crystals.Presets.CrystalPresetDisplacement flags) = await engineGate.RunAsync(() => !System.Threading.Volatile.Read(ref isClosed), () => inspector.Inspect(choice.Preset)).ConfigureAwait(false);

               // Stops once the tool closes; the gate skips the job when that check fails.
               if (!ran)
                  return;

               // Choices without displacements keep their default look, with no trip to the UI
               // thread.
               if (flags == Brivirel.Business.Crystals.Presets.CrystalPresetDisplacement.None)
                  continue;

               await ui.RunOnUIThreadAsync(() =>
               {
                  if (!isClosed)
                     choice.SetDisplacement(flags);
               }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
               // A failure in one preset is reported, and the rest are still counted.
               faults.OnNext(exception);
            }
         }
      }
   }
}
