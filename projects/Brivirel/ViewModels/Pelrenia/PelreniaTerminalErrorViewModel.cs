/*
 * View model for a two-tab panel: tab 0 is a terminal record kept in a bounded buffer, and tab 1
 * lists editor diagnostics. Text from TerminalAppendLine goes into the buffer, and each resulting
 * write is pushed to subscribers of TerminalWrites. Errors go into a SourceList that is sorted by
 * line and bound to Errors on the main thread; SetErrors also publishes the diagnostics that have
 * lines to LineDiagnostics for the editor. The pin, word-wrap and auto-show flags are loaded from
 * an XML settings object and written back to it. Auto-show decides whether new output or errors
 * open the panel, and errors also set a hold flag that is cleared when the panel hides.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   ViewModel do painel unificado Record | Errors do terminal Pelrenia.
/// </summary>
public partial class PelreniaTerminalErrorViewModel
   : ViewModelPageBase
   , IRunTerminal
{
   private readonly ReadOnlyObservableCollection<EditorDiagnostic> _errors;

   // Record (terminal)
   readonly PelreniaTerminalBuffer terminalBuffer = new(500);
   /// <summary>
   /// Carries only incremental writes; a subscriber that joins late gets the earlier text from the
   /// snapshot in TerminalWrites.
   /// </summary>
   readonly Subject<TerminalWrite> terminalWrites = new();
   ObservableAsPropertyHelper<bool> isRecordTabSelected
      = ObservableAsPropertyHelper<bool>.Default();

   [Reactive]
   bool isLogErrorWordWrap;
   [Reactive]
   bool isLogErrorPin;
   [Reactive]
   bool isAutoShow;
   SourceList<EditorDiagnostic> SourceErrors = new();
   readonly Subject<IReadOnlyList<EditorDiagnostic>> lineDiagnostics = new();
   readonly Subject<int> goToRequested = new();

   protected PelreniaLogErrorToXML ToXML
   {
      get => (ToXMLBase as PelreniaLogErrorToXML)!;
      set => ToXMLBase = value;
   }

   /// <summary>
   /// Defer reads the buffer text when each subscriber connects, so a late view first gets a Reset
   /// with everything buffered so far, then the live writes, all on the main thread.
   /// </summary>
   public IObservable<TerminalWrite> TerminalWrites
      => Observable.Defer(() => Observable.Return(TerminalWrite.Reset(terminalBuffer.Text)).Concat(terminalWrites))
                   .ObserveOn(RxSchedulers.MainThreadScheduler);
   [Reactive(SetModifier = AccessModifier.Private)]
   bool hasTerminalContent;
   [Reactive]
   int selectedTabIndex;
   public bool IsRecordTabSelected => isRecordTabSelected.Value;
   [Reactive]
   bool isShow;
   [Reactive]
   bool gotFocus;

   /// <summary>
   ///   true when the panel was opened automatically to show errors (IsAutoShow policy). Cleared
   ///   when the panel is hidden or the hold is released.
   /// </summary>
   public bool IsHeldOpenByError { get; private set; }

   [Reactive]
   bool verticalScroll;

   // ── Errors ─────────────────────────────────────────────────────────
   public ReadOnlyObservableCollection<EditorDiagnostic> Errors => _errors;

   [Reactive]
   public partial EditorDiagnostic SelectedError { get; [MemberNotNull("field")] set; }

   public IObservable<IReadOnlyList<EditorDiagnostic>> LineDiagnostics => lineDiagnostics;
   public IObservable<int> GoToRequested => goToRequested;

   public ReactiveCommand<Unit, Unit> GoToErrorCommand { get; }
   public ReactiveCommand<Unit, Unit> CopyDetailsCommand { get; }

   public PelreniaTerminalErrorViewModel() : this(null) { }

   public PelreniaTerminalErrorViewModel(
      IDialogService? dialog = null,
      IGOSNotification? notification = null,
      BaseLibrary.IExceptionServices? exceptionServices = null,
      ICopyTextClipboard? textClipboard = null
   ) : base(dialog, notification, exceptionServices, textClipboard)
   {
      SourceErrors.Connect()
                  .Sort(SortExpressionComparer<EditorDiagnostic>.Ascending(t => t.Line ?? int.MaxValue))
                  .ObserveOn(RxSchedulers.MainThreadScheduler)
                  .Bind(out _errors)
                  .DisposeMany()
                  .Subscribe();

      // Both commands are enabled only while SelectedError is non-null.
      GoToErrorCommand = TrackCommand(ReactiveCommand.Create(GoToSelectedError,
                                                             this.WhenAnyValue(x => x.SelectedError).Select(d => d is { })));
      CopyDetailsCommand = TrackCommand(ReactiveCommand.CreateFromTask(CopySelectedDetailsAsync,
                                                                       this.WhenAnyValue(x => x.SelectedError).Select(d => d is { })));
   }

   ///<summary>Solicita ao editor que ele seja posicionado na linha do erro selecionado.</summary>
   private void GoToSelectedError()
   {
      // A selected diagnostic without a line sends no request.
      if (SelectedError?.Line is { } line)
      {
         goToRequested.OnNext(line);
      }
   }

   private Task CopySelectedDetailsAsync()
   {
      EditorDiagnostic? d = SelectedError;
      if (d is null)
      {
         return Task.CompletedTask;
      }

      string text = (d.Line is { } l ? "Line " + l + ": " : "")
                    + d.Message + (d.HasDetails ? Environment.NewLine + Environment.NewLine + d.Details : "");
      return CopyToClipBoard(text);
   }

   protected override void SetInitialValues()
   {
      // Creates a default settings object and copies its values into the reactive properties.
      ToXML = new PelreniaLogErrorToXML();
      UpdatePropertiesAfterLoadXML();
   }

   protected override void UpdatePropertiesAfterLoadXML()
   {
      IsLogErrorPin = ToXML.IsLogErrorPin;
      IsLogErrorWordWrap = ToXML.IsLogErrorWordWrap;
      IsAutoShow = ToXML.IsAutoShow;
   }

   protected override void ReactiveCreate()
   {
      // Skip(1) drops the value WhenAnyValue emits on subscription, so only later changes are
      // written back to the settings.
      this.WhenAnyValue(x => x.IsLogErrorPin)
          .Skip(1)
          .Subscribe(x => ToXML.IsLogErrorPin = x);

      this.WhenAnyValue(x => x.IsLogErrorWordWrap)
          .Skip(1)
          .Subscribe(x => ToXML.IsLogErrorWordWrap = x);

      this.WhenAnyValue(x => x.IsAutoShow)
          .Skip(1)
          .Subscribe(x => ToXML.IsAutoShow = x);

      // Hiding the panel, by any path, ends the error hold.
      this.WhenAnyValue(x => x.IsShow)
          .Where(x => !x)
          .Subscribe(_ => IsHeldOpenByError = false);

      // Only index 0 counts as the Record tab; any other index gives false.
      this.WhenAnyValue(x => x.SelectedTabIndex)
          .Select(i => i == 0)
          .ObserveOn(RxSchedulers.MainThreadScheduler)
          .ToProperty(this, nameof(IsRecordTabSelected), out isRecordTabSelected);
   }

   protected override Task WorkActiveChanged(string folderWorkActive)
   {
      // Replaces the buffer content with a marker line and sends the resulting write, so views
      // showing the old text are reset as well.
      terminalWrites.OnNext(terminalBuffer.Reset("... Work changed ..." + Environment.NewLine));
      HasTerminalContent = terminalBuffer.HasContent;
      return Task.CompletedTask;
   }

   // ── IRunTerminal (Record) ─────────────────────────────────────────
   public void TerminalAppendLine(string text)
   {
      // Null or empty text is ignored and neither opens the panel nor switches tabs.
      if (string.IsNullOrEmpty(text))
      {
         return;
      }

      // New output opens the panel only when auto-show is on and the panel is not pinned.
      if (!IsLogErrorPin && IsAutoShow)
      {
         IsShow = true;
      }

      // Every non-empty line brings the Record tab forward.
      if (SelectedTabIndex != 0)
      {
         SelectedTabIndex = 0;
      }

      terminalWrites.OnNext(terminalBuffer.Append(text));
      HasTerminalContent = terminalBuffer.HasContent;
   }

   /// <summary>
   ///   Substitui a listagem de erros pelo resultado da checagem, publica os erros com linha para
   ///   o editor e, quando houver erros, ativa a aba Errors.
   /// </summary>
   public void SetErrors(IReadOnlyList<Error>? errorstemp)
   {
      // Old entries are removed first, so a new check result replaces the list instead of adding
      // to it.
      if (Errors.Count > 0)
      {
         SourceErrors.Clear();
      }

      if (errorstemp is { Count: > 0 })
      {
         EditorDiagnostic[] diag = errorstemp.Select(EditorDiagnostic.FromEngineError).ToArray();
         SourceErrors.AddRange(diag);
         // Only diagnostics with a line go to the editor; entries without a line appear only in
         // the Errors list.
         lineDiagnostics.OnNext(diag.Where(d => d.HasLine).ToArray());
         ShowErrorsTab();
      }
      else
      {
         // An empty list tells the editor to drop markers from the previous check.
         lineDiagnostics.OnNext(Array.Empty<EditorDiagnostic>());
      }
   }

   /// <summary>
   ///   Adds an execution failure to the Errors tab and shows that tab.
   /// </summary>
   public void AddRunFailure(EditorDiagnostic failure)
   {
      ArgumentNullException.ThrowIfNull(failure);
      // Appends without clearing earlier entries and without publishing to LineDiagnostics.
      SourceErrors.Add(failure);
      ShowErrorsTab();
   }

   private void ShowErrorsTab()
   {
      // Only auto-show opens the panel and sets the hold; the tab switch below happens either way.
      if (IsAutoShow)
      {
         IsShow = true;
         IsHeldOpenByError = true;
      }

      if (SelectedTabIndex != 1)
      {
         SelectedTabIndex = 1;
      }
   }

   public void ClearErrors()
   {
      SourceErrors.Clear();
      // Clearing the selection also disables GoToErrorCommand and CopyDetailsCommand.
      SelectedError = null;
      lineDiagnostics.OnNext(Array.Empty<EditorDiagnostic>());
   }

   /// <summary>
   ///   Releases the error-hold without hiding the panel.
   /// </summary>
   public void ReleaseErrorHold()
   {
      IsHeldOpenByError = false;
   }

   /// <summary>
   ///   For editor typing: releases the error-hold and collapses the panel when the auto-hide
   ///   policy says so.
   /// </summary>
   public void CloseOnEditorTyping()
   {
      ReleaseErrorHold();
      // Whether to hide is decided by the policy from the current auto-show, pin and visibility
      // values.
      if (RecordAutoHidePolicy.HideOnEditorTyping(IsAutoShow, IsLogErrorPin, IsShow))
      {
         IsShow = false;
      }
   }

   /// <summary>
   ///   Releases the error-hold when the view disappears.
   /// </summary>
   public override void ViewDisappeared()
   {
      ReleaseErrorHold();
      base.ViewDisappeared();
   }

   internal void ResetLayout()
   {
      // Defaults are restored in the settings object, then pushed back into the properties; the
      // write-back subscriptions then store the same values again.
      ToXML.RestoreDefaults();
      UpdatePropertiesAfterLoadXML();
   }
}
