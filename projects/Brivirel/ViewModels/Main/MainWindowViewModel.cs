/*
 * Keeps the main window's state in sync with its saved settings and with the hosted MainViewModel.
 * The reactive WindowState (0–4, as listed below) is written into a MainWindowToXML object and
 * passed to MainViewModel through a stored callback. When Content becomes a MainViewModel, the OS
 * code, Windows version, callback and pool are copied from it and the saved state is reloaded. Two
 * subjects then push the window-button visibility and full-screen-only flags into
 * ToProperty-backed properties. The ToProperty calls come before the Content subscription because
 * a Subject does not replay values pushed before anyone subscribes.
 */
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using BaseLibrary;
using Brivirel.Models.ToXML;
using SolteLin;
using ElmeVex;
using System.Reactive;
using static BaseLibrary.SystemUtility;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main;

public partial class MainWindowViewModel : ViewModelPageBase
{
    private readonly Subject<bool> ChangeIsWindowButtonsVisible = new Subject<bool>();

    /// <summary>
    /// Holds the default (false) until ReactiveCreate replaces it through ToProperty's out
    /// parameter.
    /// </summary>
    private ObservableAsPropertyHelper<bool> isWindowButtonsVisible = ObservableAsPropertyHelper<bool>.Default();
    public bool IsWindowButtonsVisible => isWindowButtonsVisible.Value;

    public sbyte OS { get; private set; }
    public WindowsVersion WindowsVersion { get; private set; }

    /// <summary>
    /// Typed view over ToXMLBase; it reads as null when the base object is not a MainWindowToXML.
    /// </summary>
    protected MainWindowToXML? ToXML
    {
        get => ToXMLBase as MainWindowToXML;

        set => ToXMLBase = value;
    }

    /// <summary>
    /// Comes from MainViewModel.ChangeWindowState once Content is a MainViewModel; it stays null
    /// before then, so earlier state changes are not forwarded.
    /// </summary>
    private Action<int> ChangeWindowStateToMainVMAction;

    /// <summary>
    /// 0 => Normal
    /// 1 => Minimized
    /// 2 => Maximized
    /// 3 => FullScreen
    /// 4 => Floating
    /// </summary>
    [Reactive] private int windowState;

    [Reactive] private object? content;

    public bool IsFullScreenOnly => isFullScreenOnly.Value;
    private readonly Subject<bool> ChangeIsFullScreenOnly = new Subject<bool>();
    private ObservableAsPropertyHelper<bool> isFullScreenOnly = ObservableAsPropertyHelper<bool>.Default();


    public MainWindowViewModel(IDialogService dialog = null!,
        IGOSNotification? notification = null,
        IExceptionServices exceptionServices = null!,
        EvroMex.ICopyTextClipboard textClipboard = null)
        : base(dialog, notification, exceptionServices, textClipboard)
    { }

    protected override async void SetInitialValues()
    {
        ToXML = new MainWindowToXML();
    }

    protected override void UpdatePropertiesAfterLoadXML()
    {
        // Assigning WindowState raises a change, which the ReactiveCreate subscriptions write back
        // to ToXML and forward to the MainViewModel callback.
        WindowState = ToXML.WindowState;
    }

    protected override async Task AfterSetPool()
    {
        await base.AfterSetPool();
    }

    protected override void ReactiveCreate()
    {
        // Skip(1) drops the value WhenAnyValue emits on subscription, so only later changes are
        // written into ToXML.
        this.WhenAnyValue(x => x.WindowState).Skip(1).Subscribe(x =>
        {
            ToXML.WindowState = x;
        });

        // The property name is passed as a string; it must match the IsWindowButtonsVisible
        // property or bindings will not update.
        ChangeIsWindowButtonsVisible.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, "IsWindowButtonsVisible", out isWindowButtonsVisible);

        ChangeIsFullScreenOnly.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(IsFullScreenOnly), out isFullScreenOnly);


        // Values pass only when OS is 0 and the version's enum value is above 9. On Windows11,
        // state 3 sets IsFullScreenOnly and any other state clears it if it was set; for example,
        // 3 then 2 pushes true then false.
        this.WhenAnyValue(x => x.WindowState)
            .Do(observer =>
            {
                if (OS == 0) WindowsVersion.ToString();
            })
            .Where(x => (OS == 0 && (int)WindowsVersion > 9))
            .Subscribe(x =>
            {
                if (WindowsVersion == WindowsVersion.Windows11)
                {
                    if (x == 3)
                        ChangeIsFullScreenOnly.OnNext(true);
                    else if (IsFullScreenOnly)
                        ChangeIsFullScreenOnly.OnNext(false);
                }

                ChangeWindowStateToMainVMAction?.Invoke(x);
            });

        SubscribeAsyncConcat(
            this.WhenAnyValue(x => x.Content)
                .WhereNotNull()
                .Where(x => x is MainViewModel), async x =>
                {
                    var temp = x as MainViewModel;

                    // OS, version and callback are set before UpdatePropertiesAfterLoadXML, so the
                    // WindowState change it causes is filtered with current values and reaches the
                    // new callback.
                    OS = temp.SettingsVM.OS;
                    WindowsVersion = temp.SettingsVM.OSVersion;
                    ChangeWindowStateToMainVMAction = temp.ChangeWindowState;

                    Pool = temp.GetPool();

                    if (Pool is not null)
                    {
                        ToXML.SetFolder(AppState.FolderSettings);
                    }

                    UpdatePropertiesAfterLoadXML();

                    // Buttons are visible when OS is nonzero or the version value is 10 or more;
                    // full-screen-only holds when OS is nonzero or the version is Windows11.
                    ChangeIsWindowButtonsVisible.OnNext(OS != 0 || (int)WindowsVersion >= 10);
                    ChangeIsFullScreenOnly.OnNext(OS != 0 || WindowsVersion == WindowsVersion.Windows11);

                    await AfterSetPool();
                });
    }
}
