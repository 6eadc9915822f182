using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   /// <summary>
   /// The Space group tab: a box of space group types and their settings, and space group symbols typed in the
   /// editor shown as queries without a structure.
   /// </summary>
   public sealed partial class CrystallographyToolViewModel
   {
      /// <summary>
      /// Tab indices in the result layout: the Space group page and the Setting transformations
      /// page.
      /// </summary>
      internal const int SpaceGroupTabIndex = 5;
      internal const int SettingsTabIndex = 9;

      private int lastStructureTab;
      private CrystallographySymmetrySnapshot? shownSymmetry;

      /// <summary>
      /// True while a space group symbol is shown instead of a structure.
      /// </summary>
      [Reactive] public partial bool IsSpaceGroupQuery { get; private set; }

      /// <summary>
      /// The shown page in the result layout; a query leads to the Space group page, and a Cell back to the page shown before it.
      /// </summary>
      [Reactive] public partial int SelectedInfoPage { get; set; }

      /// <summary>
      /// Every space group type, in the order of its number.
      /// </summary>
      public IReadOnlyList<SpaceGroupTypeOption> SpaceGroupTypes => AllSpaceGroupTypes.Value;

      /// <summary>
      /// The type the page shows: follows a structure read, and a choice in this box once nothing is being read.
      /// </summary>
      [Reactive] public partial SpaceGroupTypeOption? SelectedSpaceGroupType { get; set; }

      /// <summary>
      /// The settings of the shown type.
      /// </summary>
      [Reactive] public partial IReadOnlyList<SettingChoice> SettingChoices { get; private set; }

      [Reactive] public partial SettingChoice? SelectedSetting { get; set; }

      /// <summary>
      /// True when there is more than one setting to choose from.
      /// </summary>
      [Reactive] public partial bool HasSettingChoice { get; private set; }

      /// <summary>
      /// The tip of the setting box: what it offers.
      /// </summary>
      [Reactive] public partial string? SettingChoiceTip { get; private set; }

      public const string SpaceGroupChoiceTip = "Choose a space group type to see its symmetry without a structure. " +
         "The editor text becomes Cell \"symbol\".";

      public const string SettingChoiceOpenTip = "Choose another setting of the same space group type. With a structure, " +
         "the cell is transformed as in Setting transformations.";

      public const string SettingChoiceSingleTip = "This space group type has only one setting in the engine table.";

      public const string SettingChoiceEmptyTip = "Load a structure or choose a space group first.";

      internal static readonly System.TimeSpan SelectionDelay = Brivirel.ViewModels.Tools.Selection.SelectionLoad.DefaultDelay;

      /// <summary>
      /// The box's items, every space group type the engine resolves, built once.
      /// </summary>
      private static readonly Lazy<IReadOnlyList<SpaceGroupTypeOption>> AllSpaceGroupTypes = new(() =>
      {
         List<SpaceGroupTypeOption> all = [];
         all.AddRange(SpaceGroupQueryResolver.Types().Select(g =>
            new SpaceGroupTypeOption(g.Index, g.ITCNumber, SpaceGroupQueryResolver.TypeSymbol(g))));

         return all;
      });

      private void CreateSpaceGroupChoice(IScheduler scheduler)
      {
         // Quiet changes are filtered out, Throttle waits until the box settles, and Switch drops
         // the task of an earlier choice.
         disposables.Add(Observable.Switch(Observable.Skip(this.WhenAnyValue(x => x.SelectedSpaceGroupType), 1).Where(t => t is not null && !selection.IsQuiet).Throttle(SelectionDelay, scheduler)
            .Select(t => Observable.FromAsync(() => SpaceGroupChoiceTask = ChooseSpaceGroupTypeAsync(t!)))).Subscribe());

         disposables.Add(Observable.Switch(Observable.Skip(this.WhenAnyValue(x => x.SelectedSetting), 1).Where(s => s is not null && !selection.IsQuiet).Throttle(SelectionDelay, scheduler)
            .Select(s => Observable.FromAsync(() => SpaceGroupChoiceTask = ChooseSettingAsync(s!)))).Subscribe());
      }

      /// <summary>
      /// The last symmetry choice, awaited by the tests.
      /// </summary>
      internal System.Threading.Tasks.Task SpaceGroupChoiceTask { get; private set; } = System.Threading.Tasks.Task.CompletedTask;

      /// <summary>
      /// Shows the space group the symbol names: the symmetry pages show its group and the Space group page comes
      /// forward; an unknown symbol is reported in the diagnostics.
      /// </summary>
      private void ShowSpaceGroupQuery(string symbol, string readText)
      {
         Diagnostics.Clear();
         pendingView = CrystalPresetView.Default;

         int group = SpaceGroupQueryResolver.Resolve(symbol);
         // A negative index means the symbol is not known.
         if (group < 0)
         {
            LeaveSpaceGroupQuery();

            // Where the symbol went wrong; the previous structure stays.
            int offset;
            _ = SpaceGroupQueryResolver.TryParse(readText, out _, out offset);
            // The error is placed at the symbol's offset, at least 1.
            Diagnostics.Add(new CellDiagnostic(System.Math.Max(offset, 1), 0, SpaceGroupQueryResolver.UnknownSymbolMessage(symbol)));
            Banner = hasValidStructure ? "Showing the last valid structure." : null;

            return;
         }

         // The current structure's view is kept under its own identity before the query shows.
         CaptureCurrentCustomization();

         // The page is remembered only on entering a query, so going from one query to another
         // keeps the page shown before the first.
         if (!IsSpaceGroupQuery)
            lastStructureTab = SelectedInfoPage;
         SelectedInfoPage = SpaceGroupTabIndex;
         StructureFocused = false;
         IsSpaceGroupQuery = true;
         Banner = null;

         symmetry.UpdateQuery(group, readText);
         SaveNow();
      }

      /// <summary>
      /// Leaves the query and returns to the page shown before it.
      /// </summary>
      private void LeaveSpaceGroupQuery()
      {
         if (!IsSpaceGroupQuery)
            return;

         IsSpaceGroupQuery = false;
         SelectedInfoPage = lastStructureTab;
      }

      private void OnSymmetryShown(CrystallographySymmetrySnapshot snapshot)
      {
         shownSymmetry = snapshot;
         ShowSpaceGroupChoice(snapshot);
      }

      /// <summary>
      /// Fills the box with the shown snapshot's type and settings, quietly, so nothing is loaded by it.
      /// </summary>
      private void ShowSpaceGroupChoice(CrystallographySymmetrySnapshot snapshot)
      {
         // An index outside the engine table gives number 0, which matches no type, so the box
         // shows none.
         int number = snapshot.SpaceGroupIndex >= 0 && snapshot.SpaceGroupIndex < global::Pelrenia.Crystallography.Symbols.SpaceGroups.Length ? global::Pelrenia.Crystallography.Symbols.SpaceGroups[snapshot.SpaceGroupIndex].ITCNumber : 0;

         // A query offers no primitive cell.
         List<SettingChoice> items = [];
         items.AddRange(snapshot.Settings.Where(o => !snapshot.IsQuery || o.Kind != SettingOptionKind.PrimitiveCell).Select(o => new SettingChoice(o, SettingDisplay(o))));

         System.Collections.Generic.IReadOnlyList<SettingChoice> choices = items;
         // The box is filled quietly, so showing a snapshot loads nothing.
         selection.Quietly(() =>
         {
            SelectedSpaceGroupType = SpaceGroupTypes.FirstOrDefault(t => t.Number == number);
            SettingChoices = choices;
            SelectedSetting = choices.FirstOrDefault(c => c.Option.IsCurrent);
         });

         HasSettingChoice = choices.Count > 1;
         SettingChoiceTip = choices.Count switch
         {
            0 => SettingChoiceEmptyTip,
            1 => SettingChoiceSingleTip,
            _ => SettingChoiceOpenTip
         };
      }

      /// <summary>
      /// The text of a setting in the box.
      /// </summary>
      internal static string SettingDisplay(SettingOption option)
      {
         if (option.Kind == SettingOptionKind.PrimitiveCell)
            return "Primitive cell";

         return string.IsNullOrWhiteSpace(option.Description)
            ? option.Symbol
            : option.Symbol + " (" + option.Description + ")";
      }

      /// <summary>
      /// Puts the box back to the shown snapshot after a refused replacement, or clears it while none was shown.
      /// </summary>
      private void RestoreSpaceGroupChoice()
      {
         if (shownSymmetry is { } snapshot)
            ShowSpaceGroupChoice(snapshot);
         else
            selection.Quietly(() => { SelectedSpaceGroupType = null; SelectedSetting = null; });
      }

      /// <summary>
      /// A type chosen: the editor gets Cell "its symbol"; the type already shown changes nothing.
      /// </summary>
      private async System.Threading.Tasks.Task ChooseSpaceGroupTypeAsync(SpaceGroupTypeOption type)
      {
         try
         {
            // Choosing the type already shown writes nothing.
            if (shownSymmetry is { } shown && shown.SpaceGroupIndex >= 0 && shown.SpaceGroupIndex < global::Pelrenia.Crystallography.Symbols.SpaceGroups.Length
               && global::Pelrenia.Crystallography.Symbols.SpaceGroups[shown.SpaceGroupIndex].ITCNumber == type.Number)
               return;

            await WriteQueryAsync(SpaceGroupQueryResolver.QuerySymbol(type.Index), "Space group " + type.Display).ConfigureAwait(false);
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
         }
      }

      /// <summary>
      /// A setting chosen: a query writes Cell "its symbol", a structure is transformed into the setting and put in the
      /// editor; the shown setting changes nothing.
      /// </summary>
      private async System.Threading.Tasks.Task ChooseSettingAsync(SettingChoice choice)
      {
         try
         {
            // Only a setting other than the current one, with a snapshot shown, does anything.
            if (!choice.Option.IsCurrent && shownSymmetry is { } snapshot)
            {
               if (snapshot.IsQuery)
               {
                  // Only a setting of a query has a symbol to write; any other kind gives null and
                  // puts the box back.
                  string? symbol = choice.Option.Kind == SettingOptionKind.TableSetting ? SpaceGroupQueryResolver.QuerySymbol(choice.Option.Index) : null;

                  await WriteQueryAsync(symbol, "Space group " + choice.Option.NumberSymbol + " " + choice.Option.Symbol).ConfigureAwait(false);
               }
               else
                  await TransformBySettingAsync(choice).ConfigureAwait(false);
            }
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
         }
      }

      /// <summary>
      /// Writes Cell "symbol" into the editor, or puts the box back when there is no symbol or the replacement is
      /// refused. The write is settled the way
      /// <see cref="SetText(string,CrystalSourceKind,string,double?,bool)"/> settles a preset's own write.
      /// </summary>
      private async System.Threading.Tasks.Task WriteQueryAsync(string? symbol, string label)
      {
         if (symbol is null)
         {
            await ui.RunOnUIThreadAsync(RestoreSpaceGroupChoice).ConfigureAwait(false);
            return;
         }

         bool accepted = await ConfirmReplaceAsync().ConfigureAwait(false);

         await ui.RunOnUIThreadAsync(() =>
         {
            if (!accepted)
            {
               RestoreSpaceGroupChoice();
               return;
            }

            // The same settling as ApplyWorkCell: loads still running are dropped and the
            // selections are cleared quietly.
            System.Threading.Interlocked.Increment(ref entryTicket);
            IsLoadingEntry = false;
            settledPreset = null;
            settledEntry = null;
            SetSelectionQuietly(null, null);
            ClearWorkChoice();
            ApplyPresetView(CrystalPresetView.Default);
            Notice = null;
            SetText("Cell \"" + symbol + "\"", CrystalSourceKind.SpaceGroup, label, null, asLoaded: true);
         }).ConfigureAwait(false);
      }

      /// <summary>
      /// Selects the chosen setting on the Settings page and uses its preview in the editor; without a preview the
      /// Settings page is shown.
      /// </summary>
      private async System.Threading.Tasks.Task TransformBySettingAsync(SettingChoice choice)
      {
         System.Threading.Tasks.Task preview = System.Threading.Tasks.Task.CompletedTask;
         bool found = false;

         await ui.RunOnUIThreadAsync(() =>
         {
            SettingRow? row = SettingsPage.Options.FirstOrDefault(r => r.Option.Kind == choice.Option.Kind && r.Option.Index == choice.Option.Index);

            if (row is null)
               return;

            found = true;
            SettingsPage.SelectedOption = row;
            preview = SettingsPage.PreviewTask;
         }).ConfigureAwait(false);

         // The preview is awaited off the UI thread, so the page can build it meanwhile.
         await preview.ConfigureAwait(false);

         string before = string.Empty;
         bool ready = false;

         await ui.RunOnUIThreadAsync(() =>
         {
            ready = found && SettingsPage.CanUseInEditor;
            // The text before is kept to tell whether UseInEditor changed anything; it may be
            // refused or do nothing.
            before = CellText;

            // Without a preview, the Settings page shows why.
            if (!ready)
            {
               RestoreSpaceGroupChoice();
               SelectedInfoPage = SettingsTabIndex;
            }
         }).ConfigureAwait(false);

         if (!ready)
            return;

         await SettingsPage.UseInEditorAsync().ConfigureAwait(false);

         // An unchanged editor puts the box back.
         await ui.RunOnUIThreadAsync(() =>
         {
            if (string.Equals(CellText, before, StringComparison.Ordinal))
               RestoreSpaceGroupChoice();
         }).ConfigureAwait(false);
      }
   }
}
