using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Fonts.Inter;
using Avalonia.Media;
using Avalonia.Threading;
using BaseLibrary.DependencyInjection;
using Brivirel;
using Brivirel.Desktop.Services;
using Brivirel.Models.Basic;
using Brivirel.Services;
using Brivirel.ViewModels.Base;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Concurrency;
using System.Threading;
using Velopack;

namespace Brivirel.Desktop;

/// <summary>
/// Orquestra a inicialização do app: captura de exceções, instância única, reabertura da janela,
/// construção do Avalonia e bootstrap dos serviços.
/// </summary>
internal class Program
{
    private static AppBuilder? appBuilder;
    private static global::Avalonia.Application? app;

    private const string SingleInstanceMutexName = "Brivirel_SingleInstance_3F2A9C71-4D5E-4B8A-9C0D-6E1F2A3B4C5D";

    private const string SingleInstanceSignalName = "Brivirel_SingleInstance_Signal_3F2A9C71";

    private static ISingleInstanceGuard? singleInstanceGuard;

    [STAThread]
    public static void Main(string[] args)
    {
        var exceptionLog = StartupExceptionLog.Install();

        // No modo sem atualizações, o Velopack não aplica pacotes pendentes ao iniciar.
        var autoApplyOnStartup = AppUpdateModeReader.Read(new UserPathsService(new AppEnvironmentService())) != AppUpdateMode.NoUpdates;

        // Velopack must run first in Main, since install and uninstall hooks and applying updates
        // may exit or restart the process before any UI is built.
        VelopackApp.Build()
            .SetAutoApplyOnStartup(autoApplyOnStartup)
            .SetArgs(args)
            .Run();

        // The guard is held in a static field so the mutex stays owned for the whole process
        // lifetime and a later launch still fails to acquire it.
        singleInstanceGuard = new SingleInstanceGuard(SingleInstanceMutexName);
        if (!singleInstanceGuard.TryAcquire())
        {
            // A second launch only signals the owner and returns, so it never registers services
            // or builds the UI.
            SignalExistingInstance();
            return;
        }

        // The listener is started before the UI exists; signals that arrive before AfterSetup sets
        // uiReady are dropped by the relay.
        StartSecondInstanceListener();

        // Register UI dependencies
        Locator.ConstantContainer.RegisterConstant<IMotionPreferenceService>(new WindowsMotionPreferenceService());
        Locator.ConstantContainer.RegisterSingleton<IUpdateService>(new UpdateService(BaseLibrary.HostAddress.Resolve(UpdateConfig.PublicUrl)));

        try
        {
            appBuilder = BuildAvaloniaApp();
        }
        catch (Exception ex)
        {
            var exceptionFile = exceptionLog.Write(ex, "Program.Main: BuildAvaloniaApp");
            // This message is built from plain concatenation of the message, command line, inner
            // exception and stack trace, without separators.
            var exceptionMsg = ex.Message + Environment.CommandLine + ex.InnerException + Environment.NewLine + ex.StackTrace;

            Console.WriteLine("[EXCEPTION]");
            Console.WriteLine("[BuildAvaloniaApp]");
            Console.WriteLine(exceptionMsg);
            Console.WriteLine($"[Brivirel] exception log: {exceptionFile ?? "(not written)"}");

            // The console stays open so the error can be read before the process exits.
            Console.ReadLine();
            return;
        }


        bool loopstart = true;
        DateTime LastTimeLoop = DateTime.Now;
        int connects = 0;
        // At most five lifetime starts are made: the first start plus up to four restarts, since
        // connects only grows when a restart is scheduled.
        while (loopstart && connects < 5)
        {
            loopstart = false;
            try
            {
                if (appBuilder.Instance == null)
                {
                    appBuilder.StartWithClassicDesktopLifetime(args);
                }
                else
                {
                    if (appBuilder.Instance.ApplicationLifetime is ClassicDesktopStyleApplicationLifetime lifetime)
                    {
                        lifetime.Start(args);
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionFile = exceptionLog.Write(ex, $"Program.Main: lifetime loop, attempt {connects}");
                try
                {
                    var exceptionMsg = new BaseLibrary.ExceptionDetailsServices();
                    Console.WriteLine($"[Brivirel] EXCEPTION caught in Program.Main:");
                    Console.WriteLine(exceptionMsg.ToDetailedString(ex));
                    Console.WriteLine($"[Brivirel] exception log: {exceptionFile ?? "(not written)"}");
                }
                catch (Exception)
                {
                }

                // On the fifth failure (connects == 4), or on a second failure within two seconds,
                // the loop saves the exception and stops.
                if (connects < 4)
                {
                    // The Millisecond check is on the millisecond component only, so it is rarely
                    // zero; in practice a restart needs more than two seconds since the last one.
                    // This stops a crash loop.
                    if (LastTimeLoop.Millisecond == 0 || (DateTime.Now - LastTimeLoop).TotalSeconds > 2)
                    {
                        LastTimeLoop = DateTime.Now;
                        loopstart = true;
                        // app is resolved lazily from the builder instance and then cached. From
                        // the third restart on (connects >= 3), RestartWindow receives true.
                        if ((app ??= appBuilder.Instance) is App appref)
                            appref.RestartWindow(connects >= 3);

                        if ((app ??= appBuilder.Instance) == null)
                            Console.WriteLine("app is null");
                        connects++;
                        (app as App)?.SendException(ex, "[GOS] EXCEPTION NOT HANDLED PROPERLY, CAUGHT IN PROGRAM");
                        continue;
                    }
                }
                (app as App)?.SaveException(ex, "[GOS] EXCEPTION NOT HANDLED PROPERLY, CAUGHT IN PROGRAM");
                break;
            }
        }
    }

    /// <summary>
    /// Se já existe uma instância do Brivirel rodando, sinaliza o evento nomeado para ela trazer a
    /// janela à frente. Falha comportamentalmente inócua (ex.: permissão ou evento ausente).
    /// </summary>
    private static void SignalExistingInstance()
    {
        // Named EventWaitHandle signalling is only used on Windows, so other platforms get only
        // the mutex check.
        if (!OperatingSystem.IsWindows()) return;

        try
        {
            if (EventWaitHandle.TryOpenExisting(SingleInstanceSignalName, out var signal))
            {
                using (signal)
                    signal.Set();
            }
        }
        catch (Exception)
        {
            // Falha ao contactar a outra instância é inócua — ela só não será trazida à frente.
        }
    }

    /// <summary>
    /// Cria o evento nomeado e uma thread daemon que, a cada sinalização, delega a reabertura da
    /// janela à UI thread via <c>Dispatcher.UIThread.Post</c>.
    /// Ignora se a UI ainda não subiu.
    /// </summary>
    private static void StartSecondInstanceListener()
    {
        if (!OperatingSystem.IsWindows()) return;

        EventWaitHandle signal;
        try
        {
            // The event is AutoReset, so each Set wakes the listener once, and several quick
            // launches can merge into one bring-to-front.
            signal = new EventWaitHandle(initialState: false, EventResetMode.AutoReset, SingleInstanceSignalName);
        }
        catch (Exception)
        {
            // Se não conseguir criar o evento, segue só com a prevenção de instância dupla.
            return;
        }

        var relay = new SecondInstanceSignalRelay(
            isUiReady: () => uiReady,
            postToUi: action => global::Avalonia.Threading.Dispatcher.UIThread.Post(action),
            bringToFront: () => (((app ??= appBuilder?.Instance) as App))?.BringToFront());

        // This thread blocks forever on the event. Because IsBackground is true, it does not keep
        // the process alive when the UI exits.
        var listener = new Thread(() =>
        {
            while (true)
            {
                signal.WaitOne();
                relay.OnSignal();
            }
        })
        {
            IsBackground = true,
            Name = "Brivirel.SingleInstanceListener",
        };
        listener.Start();
    }

    /// <summary>
    /// Monta o Avalonia com a fonte Inter, as opções de renderização de fonte e o ReactiveUI,
    /// substituindo o scheduler de continuação das observables pela variante
    /// inline-if-UI-thread (<see cref="UIThreadInlineScheduler"/>).
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            // Modo de renderização de fonte conforme a política de chrome do tooltip.
            .With(TooltipChromePolicy.FontOptions(TooltipChromePolicy.NeedsOpaqueChrome()))
            // ReactiveUI sobre Avalonia: continuações de observables rodam inline quando já
            // estão na UI thread, em vez de serem postadas via Dispatcher.UIThread.Post.
            .UseReactiveUI(builder => builder.WithMainThreadScheduler(UIThreadInlineScheduler.Instance))
            .AfterSetup(_ => uiReady = true);
    }

    // Flag re-checada em cada sinalização de 2ª instância. Flipada via AfterSetup.
    private static volatile bool uiReady = false;
}
