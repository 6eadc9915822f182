using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary;
using Brivirel.Business.Crystals;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using UiThread = BaseLibrary.IUIThreadServices;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   using Brivirel.ViewModels.Tools.Selection;

   public sealed partial class CrystallographyToolViewModel
   {
      private readonly Subject<System.Reactive.Unit> stopSearch;
      private int searchTicket;
      private readonly ISelectionLoad selection;
      private CrystalPreset? settledPreset;
      private CrystalEntry? settledEntry;
      private int entryTicket;

      /// <summary>
      /// The structure database searcher, with its filters.
      /// </summary>
      public CrystallographicSearcherViewModel Searcher { get; }

      /// <summary>
      /// True while the COD is searched.
      /// </summary>
      [Reactive] public partial bool SearchCod { get; set; }

      /// <summary>
      /// True while My Crystals is searched.
      /// </summary>
      [Reactive] public partial bool SearchMyCrystals { get; set; }

      /// <summary>
      /// True while a search runs.
      /// </summary>
      [Reactive] public partial bool IsSearching { get; private set; }

      /// <summary>
      /// Why the search button is off, or what it does when it is on; never empty.
      /// </summary>
      [Reactive] public partial string SearchHint { get; private set; }

      /// <summary>
      /// True when a search that ran to its end found nothing.
      /// </summary>
      [Reactive] public partial bool ShowNoMatch { get; private set; }

      /// <summary>
      /// Searches the checked databases in the background, with the filters and the free text of the search box.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, System.Reactive.Unit> SearchCommand { get; private set; }

      /// <summary>
      /// Stops the search in progress; the list keeps what it showed before.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> StopSearchCommand { get; private set; }

      /// <summary>
      /// Clears the filters and the search box, and the list with them.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> ClearSearchCommand { get; private set; }

      private void CreateSearch()
      {
         // Why the search button is off, from the four things that decide it; the box's hint shows the same reason.
         IObservable<string?> blocked = Observable.CombineLatest(
            this.WhenAnyValue(x => x.SearchCod, x => x.SearchMyCrystals, x => x.SearchText),
            Searcher.WhenAnyValue(x => x.HasAnyFilter),
            (values, hasFilter) => SearchBlockedReason(values.Property1, values.Property2, values.Property3, hasFilter));

         // The hint is never empty: without a reason it shows the ready tip.
         disposables.Add(blocked.Subscribe(reason => SearchHint = reason ?? SearchReadyTip));

         SearchCommand = ReactiveCommand.CreateFromObservable(
            () => Observable.StartAsync(RunSearchAsync).TakeUntil(stopSearch),
            blocked.Select(reason => reason is null));

         disposables.Add(SearchCommand.IsExecuting.Subscribe(busy => IsSearching = busy));
         StopSearchCommand = ReactiveCommand.Create(StopSearch, SearchCommand.IsExecuting);
         ClearSearchCommand = ReactiveCommand.Create(ClearSearch);

         // The searcher's own search requests run the command.
         Searcher.SearchRequested += () =>
         {
            System.Windows.Input.ICommand command = SearchCommand;
            // A request from the searcher obeys the same enabled state as the button.
            if (command.CanExecute(null))
               command.Execute(null);
         };
      }

      /// <summary>
      /// Reads the query, then searches each checked source.
      /// </summary>
      private System.Threading.Tasks.Task RunSearchAsync(System.Threading.CancellationToken ct)
      {
         string? text = SearchText;
         // The filter is built only when one is set; free text alone searches without it.
         Brivirel.Models.COD.CodQuery? filter = Searcher.HasAnyFilter ? Searcher.BuildQuery() : null;
         List<CrystalSourceKind> kinds = [];

         if (SearchMyCrystals)
            kinds.Add(CrystalSourceKind.MyCrystals);
         if (SearchCod)
            kinds.Add(CrystalSourceKind.Cod);

         return SearchCoreAsync(kinds, text, filter, ct);
      }

      /// <summary>
      /// Searches one source with the search box's text, without filters.
      /// </summary>
      private System.Threading.Tasks.Task SearchAsync(CrystalSourceKind kind)
         => SearchCoreAsync([kind], SearchText, null, System.Threading.CancellationToken.None);

      private async System.Threading.Tasks.Task SearchCoreAsync(IReadOnlyList<CrystalSourceKind> kinds, string? text, Brivirel.Models.COD.CodQuery? filter, System.Threading.CancellationToken ct)
      {
         // A newer search or a Stop raises the ticket, so an older search never replaces the list.
         int ticket = System.Threading.Interlocked.Increment(ref searchTicket);

         List<CrystalEntry> found = [];
         try
         {
            foreach (CrystalSourceKind kind in kinds)
            {
               ct.ThrowIfCancellationRequested();
               // Sources are searched in turn, My Crystals before the COD, and their results are
               // joined in that order.
               found.AddRange(await sources.SearchAsync(kind, text, filter, ct).ConfigureAwait(false));
            }
         }
         catch (OperationCanceledException) when (ct.IsCancellationRequested)
         {
            return; // a stopped search leaves the list as it was
         }

         await ui.RunOnUIThreadAsync(() =>
         {
            if (ct.IsCancellationRequested || ticket != System.Threading.Volatile.Read(ref searchTicket))
               return;

            Entries.Clear();
            foreach (CrystalEntry entry in found)
               Entries.Add(entry);

            // The first result is selected but not loaded: the picked entry is cleared quietly.
            SelectedEntry = Entries.FirstOrDefault();
            SetSelectionQuietly(SelectedPreset, null);
            // An empty result shows "no match" only for a search that ran to the end.
            ShowNoMatch = found.Count == 0;
            Notice = null;
         }).ConfigureAwait(false);
      }

      private void StopSearch()
      {
         // The ticket is raised before the stop signal, so results that land in between are also
         // dropped.
         System.Threading.Interlocked.Increment(ref searchTicket);
         stopSearch.OnNext(System.Reactive.Unit.Default);
      }

      private void ClearSearch()
      {
         StopSearch();
         ResetSearchState();
      }

      /// <summary>
      /// Clears the filters, the box and the list, without starting anything.
      /// </summary>
      private void ResetSearchState()
      {
         Searcher.Clear();
         SearchText = string.Empty;
         Entries.Clear();
         SelectedEntry = null;
         SetSelectionQuietly(SelectedPreset, null);
         ShowNoMatch = false;
      }

      [Reactive] public partial CrystalEntry? PickedEntry { get; set; }

      /// <summary>
      /// True while the chosen entry is loaded: the loading indicator.
      /// </summary>
      [Reactive] public partial bool IsLoadingEntry { get; private set; }

      private ISelectionLoad CreateSelection(IScheduler scheduler, ISelectionLoadFactory? selectionLoads)
         => (selectionLoads ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ISelectionLoadFactory>()
            ?? new SelectionLoadFactory()).Create(scheduler, ui, ConfirmReplaceAsync,
            () => SetSelectionQuietly(settledPreset, settledEntry), faults);

      private void CreateSelectionLoad()
      {
         // A chosen preset or entry loads once the selection settles.
         disposables.Add(selection.Watch(this.WhenAnyValue(x => x.SelectedPreset), () => IsPresetSettled(), ApplyChosenPresetAsync));
         disposables.Add(selection.Watch(this.WhenAnyValue(x => x.PickedEntry), () => IsEntrySettled(), ApplyChosenEntryAsync));
      }

      /// <summary>
      /// Loads the chosen preset, unless it is the one already loaded.
      /// </summary>
      private System.Threading.Tasks.Task ApplyChosenPresetAsync() => ui.RunOnUIThreadAsync(() =>
      {
         if (SelectedPreset is { } preset && !IsPresetSettled())
            ApplyPreset(preset);
      });

      private async System.Threading.Tasks.Task ApplyChosenEntryAsync()
      {
         CrystalEntry? entry = null;
         await ui.RunOnUIThreadAsync(() =>
         {
            if (PickedEntry is { } chosen && !IsEntrySettled())
            {
               SelectedEntry = chosen;
               entry = chosen;
            }
         }).ConfigureAwait(false);

         if (entry is not null)
            await LoadEntryAsync(entry).ConfigureAwait(false);
      }

      private bool IsPresetSettled()
         => SelectedPreset is { } preset && Equals(preset, settledPreset);

      private bool IsEntrySettled()
         => PickedEntry is { } entry && Equals(entry, settledEntry);

      private void SetSelectionQuietly(CrystalPreset? preset, CrystalEntry? entry)
         => selection.Quietly(() =>
         {
            SelectedPreset = preset;
            PickedEntry = entry;
         });

      private void SettlePreset(CrystalPreset? preset)
      {
         // A preset replaces any entry still loading and clears the work cell choice.
         System.Threading.Interlocked.Increment(ref entryTicket);
         IsLoadingEntry = false;
         settledPreset = preset;
         settledEntry = null;
         SetSelectionQuietly(preset, null);

         ClearWorkChoice();
      }

      /// <summary>
      /// Loads the chosen entry off the UI thread and puts its Cell in the editor; a newer choice drops this one.
      /// </summary>
      private async System.Threading.Tasks.Task LoadEntryAsync(CrystalEntry entry)
      {
         int ticket = System.Threading.Interlocked.Increment(ref entryTicket);
         await ui.RunOnUIThreadAsync(() => IsLoadingEntry = true).ConfigureAwait(false);

         LoadedCrystal? loaded;
         try
         {
            loaded = await sources.LoadAsync(entry).ConfigureAwait(false);
         }
         catch
         {
            await ui.RunOnUIThreadAsync(() =>
            {
               // The indicator is turned off only by the newest load, and the error goes on to the
               // command.
               if (ticket == System.Threading.Volatile.Read(ref entryTicket))
                  IsLoadingEntry = false;
            }).ConfigureAwait(false);

            throw;
         }

         await ui.RunOnUIThreadAsync(() =>
         {
            if (ticket != System.Threading.Volatile.Read(ref entryTicket))
               return; // a newer choice replaced this one

            IsLoadingEntry = false;
            if (loaded is null)
            {
               // A null load keeps the editor and selection as they were and says so in the
               // notice.
               Notice = "The entry '" + entry.Title + "' could not be loaded.";

               return;
            }

            // The entry becomes the settled one before SetText, so the selection watcher sees the
            // choice as already loaded.
            settledPreset = null;
            settledEntry = entry;
            SetSelectionQuietly(null, entry);

            ClearWorkChoice();

            ApplyPresetView(CrystalPresetView.Default);
            Notice = loaded.Notice;
            SetText(loaded.CellText, entry.Kind, loaded.SourceLabel, loaded.DeclaredDensity, asLoaded: true);
         }).ConfigureAwait(false);
      }
   }
}
