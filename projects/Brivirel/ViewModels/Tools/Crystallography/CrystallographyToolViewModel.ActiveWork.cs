using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brivirel.Business.Crystals.Presets;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Brivirel.ViewModels.Tools.DiffractionSimulator;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   public sealed partial class CrystallographyToolViewModel
   {
      public const string ActiveWorkTipText = "Load a Cell of the model of the active work, as the Pelrenia editor has it now.";
      public const string NoActiveWorkTipText = "Open a work first: there is no active work.";
      public const string NoWorkCellNotice = "The active work has no structure to load: its model has no Cell block. Add a phase with a Cell to the model, or start from a preset or a search.";

      private readonly IActiveWorkInscriptionHost? activeWork;
      private SimulatorWorkCell? settledWorkCell;

      // The work cells the loader offers, one per Cell block of the model; replaced as a whole, so the combo box sees
      // the change.
      [Reactive] public partial IReadOnlyList<SimulatorWorkCell> WorkCells { get; private set; }

      // The cell the combo box shows; null when the model has no Cell blocks.
      [Reactive] public partial SimulatorWorkCell? SelectedWorkCell { get; set; }

      // True when the model has two or more cells, so the combo box has something to offer.
      [Reactive] public partial bool HasWorkChoice { get; private set; }

      // True when an active work exists.
      public bool HasActiveWork => activeWork != null;

      [Reactive] public partial string? ActiveWorkTip { get; private set; }

      /// <summary>
      /// Loads the Cell of the model of the active work.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> LoadFromActiveWorkCommand { get; private set; } = null!;

      private void CreateActiveWork()
      {
         // Without an active work the command is built on a constant false, so it stays disabled
         // and the tip says there is no work.
         System.IObservable<bool> hasWork = activeWork?.HasWorkChanges ?? System.Reactive.Linq.Observable.Return(false);
         LoadFromActiveWorkCommand = ReactiveCommand.CreateFromTask(LoadFromActiveWorkAsync, hasWork);

         disposables.Add(hasWork.Subscribe(open => ActiveWorkTip = open ? ActiveWorkTipText : NoActiveWorkTipText));

         // Choosing another work cell loads it.
         disposables.Add(Observable.Skip(this.WhenAnyValue(x => x.SelectedWorkCell), 1).Where(c => c != null && !selection.IsQuiet).Select(c => Observable.FromAsync(() => LoadWorkCellBySelectionAsync(c!))).Concat().Subscribe());
      }

      /// <summary>
      /// Loads the Cell of the model of the active work as the Pelrenia editor has it now, not as it was saved last.
      /// Every Cell of the model becomes a choice and the first one loads; two or more give a combo box to choose
      /// another, with none the notice says so. The text goes through
      /// <see cref="SetText(string, CrystalSourceKind, string, double?, bool)"/> like a preset, with the active work as source.
      /// </summary>
      private async System.Threading.Tasks.Task LoadFromActiveWorkAsync()
      {
         // The editor's current text is read, not the saved file; no work or no Cell block gives
         // an empty list and only the notice.
         IReadOnlyList<CellBlock> blocks = SimulatorSources.CellBlocks(activeWork?.ReadActiveInscription());
         if (blocks.Count == 0)
         {
            await ui.RunOnUIThreadAsync(() => Notice = NoWorkCellNotice).ConfigureAwait(false);

            return;
         }

         // A single cell is labelled "Cell (line 12)"; with three, the second reads "Cell 2 of 3
         // (line 40)".
         SimulatorWorkCell[] cells = [.. blocks.Select((b, i) => new SimulatorWorkCell(blocks.Count == 1 ? $"Cell (line {b.Line})" : $"Cell {i + 1} of {blocks.Count} (line {b.Line})", b.Text))];

         // The check for hand edits comes after the cells are found, so a model without cells
         // never asks the user.
         if (!await ConfirmReplaceAsync().ConfigureAwait(false))
            return;

         await ui.RunOnUIThreadAsync(() => ApplyWorkCell(cells, cells[0])).ConfigureAwait(false);
      }

      /// <summary>
      /// Loads the cell chosen in the combo box, asking for confirmation when the editor was changed by hand; a refused
      /// replacement puts the settled cell back.
      /// </summary>
      private async System.Threading.Tasks.Task LoadWorkCellBySelectionAsync(SimulatorWorkCell cell)
      {
         try
         {
            // Choosing the cell that is already loaded does nothing, and asks nothing.
            if (Equals(cell, settledWorkCell))
               return;

            bool accepted = await ConfirmReplaceAsync().ConfigureAwait(false);

            await ui.RunOnUIThreadAsync(() =>
            {
               if (!accepted)
               {
                  // A refused replacement puts the combo box back on the loaded cell, quietly, so
                  // putting it back does not start another load.
                  SetWorkChoiceQuietly(WorkCells, settledWorkCell);
                  return;
               }

               // The selection may have moved on while the dialog was open; only a choice still
               // current is applied.
               if (Equals(SelectedWorkCell, cell))
                  ApplyWorkCell(WorkCells, cell);
            }).ConfigureAwait(false);
         }
         catch (System.Exception exception)
         {
            faults.OnNext(exception);
         }
      }

      /// <summary>
      /// Puts a work cell in the editor as loaded, with the cells to choose from.
      /// </summary>
      private void ApplyWorkCell(IReadOnlyList<SimulatorWorkCell> cells, SimulatorWorkCell cell)
      {
         // Raising the entry ticket drops any database entry still loading, so it cannot overwrite
         // this cell when it arrives.
         System.Threading.Interlocked.Increment(ref entryTicket);
         IsLoadingEntry = false;
         settledPreset = null;
         settledEntry = null;
         // Preset and entry selections are cleared quietly, so clearing them starts no load of
         // their own.
         SetSelectionQuietly(null, null);
         settledWorkCell = cell;
         SetWorkChoiceQuietly(cells, cell);
         ApplyPresetView(CrystalPresetView.Default);
         Notice = null;
         // asLoaded makes this text the baseline IsEdited compares against, restores hidden bonds
         // and closes any mesh.
         SetText(cell.CellText, CrystalSourceKind.ActiveWork, "Active work, " + cell.Label, null, asLoaded: true);
      }

      private void ClearWorkChoice()
      {
         settledWorkCell = null;
         SetWorkChoiceQuietly([], null);
      }

      private void SetWorkChoiceQuietly(IReadOnlyList<SimulatorWorkCell> cells, SimulatorWorkCell? cell)
         => selection.Quietly(() =>
         {
            WorkCells = cells;
            SelectedWorkCell = cell;
            // The combo box is offered only when there is more than one cell to choose from.
            HasWorkChoice = cells.Count > 1;
         });
   }
}
