/*
 * Coordinates a page built from three child view models (editor, error terminal and charts), held
 * in slots 0, 1 and 2 of the base viewmodels collection, and keeps the pixel sizes of the page's
 * grid rows and columns in step with the layout values stored in ToXML. Pixel lengths are derived
 * from MainGridHeigh or MainGridWidth through AvaloniaCalcules.CalculeGridLength, and throttled
 * user resizes are written back through CalculeGridAsterisk. The editor and terminal visibility
 * flags are mirrored both ways, and focus changes may hide the terminal according to
 * RecordAutoHidePolicy. ReactiveCreate dereferences the editor, the terminal and ToXML, so it
 * relies on SetInitialValues having created them.
 */
using Avalonia;
using Avalonia.Controls;
using DynamicData;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Agent.Knowledge;
using Pelrenia.Basic;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.Workspace;
using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
/// ViewModel principal da área do Pelrenia, compondo editor, terminal de erros e gráficos.
/// </summary>
public partial class PelreniaViewModel : ViewModelPageBase, IPelreniaEditorToPelrenia
{
    #region Properties
    /// <inheritdoc />
    protected override byte TotalViewModels => 3;

    /// <summary>
    /// Objeto responsável pelo armazenamento das informações da aparência e layout.
    /// </summary>
    protected PelreniaToXML? ToXML
    {
        // Typed view over the base layout object; the as-cast yields null when the base holds any
        // other type.
        get => base.ToXMLBase as PelreniaToXML;
        set => base.ToXMLBase = value;
    }

    /// <summary>
    /// ViewModel de edição de texto a imagem na aba do Pelrenia.
    /// </summary>
    public PelreniaEditorViewModel? PelreniaEditorVM
    {
        get => viewmodels[0] as PelreniaEditorViewModel;
        set => viewmodels[0] = value;
    }

    /// <summary>
    /// ViewModel do terminal de erros na aba do Pelrenia.
    /// </summary>
    public PelreniaTerminalErrorViewModel? PelreniaTerminalErrorVM
    {
        get => viewmodels[1] as PelreniaTerminalErrorViewModel;
        set => viewmodels[1] = value;
    }

    /// <summary>
    /// Retorna o ViewModel dos gráficos na aba do Pelrenia.
    /// </summary>
    public PelreniaChartsViewModel? PelreniaChartsVM
    {
        get => viewmodels[2] as PelreniaChartsViewModel;
        set => viewmodels[2] = value;
    }

    /// <summary>
    /// Both hold the terminal view model once it has been placed in the pinned or unpinned host;
    /// LogErrorShow fills each lazily and never clears it.
    /// </summary>
    [Reactive] public partial object? ContentLogErrorPined { get; set; }
    [Reactive] public partial object? ContentLogErrorNoPined { get; set; }
    [Reactive] public partial bool IsShowGridSplit { get; set; }
    /// <summary>
    /// Pixel heights of the pinned and unpinned terminal rows; LogErrorShow sets the hidden host's
    /// height to 0.
    /// </summary>
    [Reactive] public partial double LogErrorPinGridLength { get; set; }
    [Reactive] public partial double LogErrorUnpinGridLength { get; set; }

    [Reactive] public partial bool IsShowUnpinGridSplit { get; set; }


    /// <summary>
    /// ChartsGridLength is converted against the main width, LogoGridLength against the main
    /// height.
    /// </summary>
    [Reactive] public partial double ChartsGridLength { get; set; }
    [Reactive] public partial double LogoGridLength { get; set; }
    /// <summary>
    /// Actual size of the main grid, the base for every pixel and stored-length conversion in this
    /// class.
    /// </summary>
    [Reactive] public partial double MainGridWidth { get; set; }
    [Reactive] public partial double MainGridHeigh { get; set; }
    #endregion
    #region Constructors
    /// <inheritdoc />
    public PelreniaViewModel() : base() { }

    /// <summary>
    /// Only this constructor creates the charts view model; the parameterless one leaves slot 2
    /// untouched.
    /// </summary>
    public PelreniaViewModel(IChartToMain mainToChart, IDialogService? dialog = null, IGOSNotification? notification = null,
        IExceptionServices? exceptionServices = default, ICopyTextClipboard? textClipboard = null)
        : base(dialog, notification, exceptionServices, textClipboard)
    {
        PelreniaChartsVM = new(mainToChart);
    }
    #endregion
    #region Semi Constructors
    /// <inheritdoc />
    protected override void SetInitialValues()
    {
        // The editor receives this instance as IPelreniaEditorToPelrenia, so it can call back into
        // GetEditFocus and EditorTyped.
        PelreniaEditorVM = new(this);
        PelreniaTerminalErrorVM = new();
        ToXML = new();
    }

    /// <inheritdoc />
    protected override void ReactiveCreate()
    {
        // Choosing an error line in the terminal moves the editor to that location, and the
        // terminal's line diagnostics are pushed into the editor.
        PelreniaTerminalErrorVM.GoToRequested.Subscribe(line =>
        {
            PelreniaEditorVM.GoToLocation(line);
        });
        PelreniaTerminalErrorVM.LineDiagnostics
            .Subscribe(diagnostics => PelreniaEditorVM.EngineDiagnostics = diagnostics);
        // Captured by the closures below; it is true while sizes are being recomputed from the
        // main grid, so the throttled write-backs skip those programmatic changes and only user
        // resizes are saved.
        bool MainChanging = false;
        // Zero heights, seen before layout, are ignored; only the row of the current pin state is
        // recomputed, and the logo row always is.
        this.WhenAnyValue(x => x.MainGridHeigh).Where(x => x > 0).Subscribe(x =>
        {
            MainChanging = true;
            if (PelreniaEditorVM!.IsShowTerminal && PelreniaTerminalErrorVM.IsLogErrorPin)
            {
                LogErrorPinGridLength = AvaloniaCalcules.CalculeGridLength(x, ToXML!.LogPinLength);
            }
            else if (PelreniaEditorVM!.IsShowTerminal)
            {
                LogErrorUnpinGridLength = AvaloniaCalcules.CalculeGridLength(x, ToXML!.LogUnpinLength);
            }
            LogoGridLength = AvaloniaCalcules.CalculeGridLength(x, ToXML!.LogoLength);

            MainChanging = false;
        });
        // The filter reads MainChanging when the value is emitted, before the 520 ms throttle, so
        // only the last user drag within that window is saved as a stored length.
        this.WhenAnyValue(x => x.LogErrorPinGridLength).Where(x => !MainChanging && PelreniaTerminalErrorVM.IsLogErrorPin).Throttle(TimeSpan.FromMilliseconds(520))
            .Subscribe(x =>
            {
                if (x != 0 && PelreniaEditorVM!.IsShowTerminal)
                {
                    ToXML!.LogPinLength = AvaloniaCalcules.CalculeGridAsterisk(MainGridHeigh, x);
                }
            });
        this.WhenAnyValue(x => x.LogErrorUnpinGridLength).Where(x => !MainChanging && !PelreniaTerminalErrorVM.IsLogErrorPin)
            .Throttle(TimeSpan.FromMilliseconds(520))
           .Subscribe(x =>
           {
               // A zero height means the host is hidden, so it is not persisted.
               if (x != 0)
               {
                   ToXML!.LogUnpinLength = AvaloniaCalcules.CalculeGridAsterisk(MainGridHeigh, x);
               }
           });
        // Any change to pin state or terminal visibility re-lays out both hosts on the UI thread.
        this.WhenAnyValue(x => x.PelreniaTerminalErrorVM.IsLogErrorPin, x => x.PelreniaEditorVM.IsShowTerminal)
            .ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x =>
            {
                LogErrorShow(x.Property1, x.Property2);
            });


        // Both this and the following subscription mirror one flag into the other; the inequality
        // filters stop the two from triggering each other endlessly.
        this.WhenAnyValue(x => x.PelreniaEditorVM.IsShowTerminal).Where(x => x != PelreniaTerminalErrorVM.IsShow)
            .ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x =>
            {
                PelreniaTerminalErrorVM.IsShow = x;
            });

        this.WhenAnyValue(x => x.PelreniaTerminalErrorVM.IsShow).Where(x => x != PelreniaEditorVM.IsShowTerminal)
            .ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x =>
            {
                PelreniaEditorVM.IsShowTerminal = x;
            });

        // Skip(1) drops the value WhenAnyValue emits on subscription, so only real focus changes
        // can hide the terminal.
        this.WhenAnyValue(x => x.PelreniaTerminalErrorVM.GotFocus)
            .Skip(1)
            .Where(focused => RecordAutoHidePolicy.HideOnRecordFocusLost(
                focused,
                PelreniaTerminalErrorVM.IsAutoShow,
                PelreniaTerminalErrorVM.IsLogErrorPin,
                PelreniaTerminalErrorVM.IsShow,
                PelreniaTerminalErrorVM.IsHeldOpenByError))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => PelreniaTerminalErrorVM.IsShow = false);

        this.WhenAnyValue(x => x.PelreniaEditorVM.GotFocus)
            .Skip(1)
            .Where(focused => RecordAutoHidePolicy.HideOnEditorFocus(
                focused,
                PelreniaTerminalErrorVM.IsAutoShow,
                PelreniaTerminalErrorVM.IsLogErrorPin,
                PelreniaTerminalErrorVM.IsShow,
                PelreniaTerminalErrorVM.IsHeldOpenByError))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => PelreniaTerminalErrorVM.IsShow = false);
        // Stored lengths are kept negative by AfterSetPool and the charts toggle, so the column is
        // recomputed from a known width only in that state.
        this.WhenAnyValue(x => x.MainGridWidth).Where(x => PelreniaEditorVM.IsShowCharts
        && ToXML!.ChartsLength < 0 && x > 0)
         .Subscribe(x =>
         {
             if (x == 0)
             {
                 return;
             }
             MainChanging = true;
             ChartsGridLength = AvaloniaCalcules.CalculeGridLength(x, ToXML!.ChartsLength);
             MainChanging = false;
         });
        // Charts column resizes made by the user are saved after one quiet second, relative to the
        // main width.
        this.WhenAnyValue(x => x.ChartsGridLength).Where(x => !MainChanging && PelreniaEditorVM.IsShowCharts && MainGridWidth != 0)
            .Throttle(TimeSpan.FromSeconds(1))
            .Subscribe(x =>
            {
                if (x == 0)
                {
                    return;
                }
                ToXML!.ChartsLength = AvaloniaCalcules.CalculeGridAsterisk(MainGridWidth, x);
            });

        // The logo row is gated by the charts flag and main width but stored relative to the main
        // height.
        this.WhenAnyValue(x => x.LogoGridLength).Where(x => !MainChanging && PelreniaEditorVM.IsShowCharts && MainGridWidth != 0)
           .Throttle(TimeSpan.FromSeconds(1))
           .Subscribe(x =>
           {
               if (x == 0)
               {
                   return;
               }
               ToXML!.LogoLength = AvaloniaCalcules.CalculeGridAsterisk(MainGridHeigh, x);
           });

        // Showing the charts replaces a non-negative stored length with -1 before converting it;
        // hiding them sets the column to 0, which the write-back above ignores.
        this.WhenAnyValue(x => x.PelreniaEditorVM.IsShowCharts)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
           {
               if (x)
               {
                   if (ToXML!.ChartsLength >= 0)
                   {
                       ToXML!.ChartsLength = -1;
                   }
                   ChartsGridLength = AvaloniaCalcules.CalculeGridLength(MainGridWidth, ToXML!.ChartsLength);
               }
               else
               {
                   ChartsGridLength = 0;
               }
           });
    }

    /// <summary>
    /// At most one host gets a non-zero height and a visible splitter. For example, with the
    /// terminal shown and unpinned, the pinned height becomes 0 and the unpinned height is computed
    /// from MainGridHeigh and LogUnpinLength.
    /// </summary>
    void LogErrorShow(bool isLogErrorPin, bool isShowTerminal)
    {
        if (isShowTerminal)
        {
            if (isLogErrorPin)
            {
                if (ContentLogErrorPined == null)
                {
                    ContentLogErrorPined = PelreniaTerminalErrorVM;
                }

                LogErrorPinGridLength = AvaloniaCalcules.CalculeGridLength(MainGridHeigh, ToXML!.LogPinLength);
                IsShowGridSplit = true;
                LogErrorUnpinGridLength = 0;
                IsShowUnpinGridSplit = false;
            }
            else
            {
                if (ContentLogErrorNoPined == null)
                {
                    ContentLogErrorNoPined = PelreniaTerminalErrorVM;
                }
                LogErrorPinGridLength = 0;
                IsShowGridSplit = false;
                LogErrorUnpinGridLength = AvaloniaCalcules.CalculeGridLength(MainGridHeigh, ToXML!.LogUnpinLength);
                IsShowUnpinGridSplit = true;
            }
        }
        else
        {
            LogErrorPinGridLength = 0;
            IsShowGridSplit = false;
            LogErrorUnpinGridLength = 0;
            IsShowUnpinGridSplit = false;
        }
    }

    /// <inheritdoc />
    protected override async Task AfterSetPool()
    {
        // Every non-negative stored length is replaced by -0.5 before use, so each is converted
        // from the current main size.
        if (ToXML!.ChartsLength >= 0)
        {
            ToXML!.ChartsLength = -0.5;
        }
        ChartsGridLength = AvaloniaCalcules.CalculeGridLength(MainGridWidth, ToXML!.ChartsLength);

        if (ToXML!.LogPinLength >= 0)
        {
            ToXML!.LogPinLength = -0.5;
        }
        // The pinned row is sized only when the terminal is visible and pinned.
        if (PelreniaEditorVM!.IsShowTerminal && PelreniaTerminalErrorVM!.IsLogErrorPin && ToXML!.LogPinLength != 0)
        {
            LogErrorPinGridLength = AvaloniaCalcules.CalculeGridLength(MainGridHeigh, ToXML!.LogPinLength);
        }
        // Because of the else-if, an unpinned length that was just reset to -0.5 is not applied
        // here; only an already negative one is converted.
        if (ToXML!.LogUnpinLength >= 0)
        {
            ToXML!.LogUnpinLength = -0.5;
        }
        else if (PelreniaEditorVM!.IsShowTerminal && !PelreniaTerminalErrorVM!.IsLogErrorPin && ToXML!.LogUnpinLength != 0)
        {
            LogErrorUnpinGridLength = AvaloniaCalcules.CalculeGridLength(MainGridHeigh, ToXML!.LogUnpinLength);
        }
    }
    #endregion
    #region IPelreniaEditorToPelrenia Implementation
    /// <inheritdoc />
    public void GetEditFocus() => PelreniaEditorVM!.GotFocus = true;

    /// <inheritdoc />
    public void EditorTyped()
    {
        // The terminal applies its own close-on-typing rule, then focus returns to the editor.
        PelreniaTerminalErrorVM!.CloseOnEditorTyping();
        GetEditFocus();
    }
    #endregion
    #region Methods
    /// <inheritdoc />
    public override void SetViewInteractionInvoke(Func<char, object?, Task<object?>> func)
    {
        // Once the view interaction is set, an open terminal that is auto-shown and unpinned is
        // closed.
        base.SetViewInteractionInvoke(func);
        if (PelreniaEditorVM!.IsShowTerminal && PelreniaTerminalErrorVM!.IsAutoShow && !PelreniaTerminalErrorVM.IsLogErrorPin)
        {
            PelreniaEditorVM.IsShowTerminal = false;
        }
    }

    /// <summary>
    /// Restaura o layout compartilhado da aba aos valores padrão.
    /// </summary>
    public void ResetLayout()
    {
        // Defaults are restored before anything is recomputed, so the terminal reset and
        // LogErrorShow read the default lengths; the charts and logo sizes are refreshed only
        // while the charts are shown.
        ToXML!.RestoreDefaults();
        PelreniaTerminalErrorVM!.ResetLayout();
        LogErrorShow(PelreniaTerminalErrorVM.IsLogErrorPin, PelreniaEditorVM!.IsShowTerminal);
        if (PelreniaEditorVM.IsShowCharts)
        {
            ChartsGridLength = AvaloniaCalcules.CalculeGridLength(MainGridWidth, ToXML!.ChartsLength);
            LogoGridLength = AvaloniaCalcules.CalculeGridLength(MainGridHeigh, ToXML!.LogoLength);
        }
    }
    #endregion
}
