/*
 * Sets up the Avalonia application. The constructor pins every thread's culture to the invariant
 * culture. Initialize registers services through AppBootstrappers before loading the XAML and
 * applying motion, tooltip and theme resources, and CreateWindow then builds the main view for
 * either a desktop or a single-view lifetime. The MainViewModel is created lazily and kept across
 * window rebuilds unless RestartWindow asks for a new one; the error, argument and OS helpers
 * forward to it and do nothing, or return a fallback, while it is null.
 */
using System;
using System.Globalization;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

using BaseLibrary;
using BaseLibrary.DependencyInjection;

using EvroMex;

using SolteLin;
using ElmeVex;

using Brivirel.Models.Basic;
using Brivirel.ViewModels.Main;
using Brivirel.Views.Main;
using Brivirel.Models.Job;
using Brivirel.Business.Crystals;
using Brivirel.Services;
using Brivirel.Styles;
using Brivirel.Business.Main;
using Brivirel.Business.Reporting;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Results;
using Brivirel.Business.Results;
using Pelrenia.Reporting;
using Pelrenia.Workspace;

using Pelrenia.Agent.Knowledge;

namespace Brivirel {
    public class App : Avalonia.Application {

        /// <summary>
        /// Guards CreateWindow so the AppDomain handler is added only on the first call; without it
        /// each RestartWindow would add one more handler and report every exception again.
        /// </summary>
        private bool unhandledExceptionHooked = false;
        /// <summary>
        /// Shared by every rebuild of the window; it stays null until CreateWindow runs and is
        /// dropped only when RestartWindow is called with newVM true.
        /// </summary>
        protected MainViewModel? mainVM { get; private set; } = null;
        protected MainWindow? mainWindow { get; private set; } = null;
        protected MainWindowViewModel? mainWindowVM { get; private set; } = null;
        protected ViewLocator? viewLocator { get; private set; } = null;

        public App() {
            TimeSpan p = BrivirelStatic.SW.Elapsed;

            // Both the current thread and the defaults for threads created later get the invariant
            // culture, so number and date formatting does not follow the machine's regional
            // settings.
            CultureInfo c = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = c;
            Thread.CurrentThread.CurrentUICulture = c;
            CultureInfo.DefaultThreadCurrentCulture = c;
            CultureInfo.DefaultThreadCurrentUICulture = c;
        }
        public override void Initialize() {
            // The constructor fills the constant container, so it has to run before XAML loading
            // and before the Resolve calls below.
            new AppBootstrappers();

            AvaloniaXamlLoader.Load(this);
            // When no motion preference service is registered, the null instance is used and its
            // SystemReducesMotion value decides the motion resources.
            IMotionPreferenceService motion = Locator.ConstantContainer.Resolve<IMotionPreferenceService>()
                ?? NullMotionPreferenceService.Instance;
            MotionResources.Apply(Resources, MotionResources.IsEnabled(motion.SystemReducesMotion, false));

            TooltipChromePolicy.Apply(Styles, TooltipChromePolicy.NeedsOpaqueChrome());

            CustomControls.Motion.InstallToast();

            // Pré-carrega o theme antes de qualquer página montar.
            this.FindResource("Theme");

            // Keeps the ViewLocator found among the data templates so CreateWindow can reset it;
            // if several are present the last one wins.
            foreach (object? dataTemplate in DataTemplates)
                if (dataTemplate is ViewLocator vl)
                    viewLocator = vl;
        }

        public override void OnFrameworkInitializationCompleted() {
            CreateWindow();
        }

        /// <summary>
        /// With newVM false the existing MainViewModel is put into the rebuilt view and keeps its
        /// state; with true both view models are dropped and CreateWindow creates fresh ones.
        /// </summary>
        public void RestartWindow(bool newVM = false) {
            if (newVM) {
                mainWindowVM = null;
                mainVM = null;
            }

            CreateWindow();
        }

        private void CreateWindow() {
            // Resets the views held by the locator before new view models are attached.
            viewLocator?.ResetAllViews();

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime) {
                // A new window view model is made on every call, wrapping the kept MainViewModel
                // or, when there is none yet, a new one that is then stored.
                mainWindowVM = new MainWindowViewModel() {
                    Content = mainVM ?? (mainVM = new MainViewModel())
                };
                // Only the first call creates the window and subscribes to Exit; later calls swap
                // the DataContext of the existing window, so the Exit handler is attached once.
                if (lifetime.MainWindow == null) {
                    mainWindow = new MainWindow() {
                        DataContext = mainWindowVM
                    };
                    lifetime.MainWindow = mainWindow;
                    lifetime.Exit += DesktopLifetime_Exit;
                }
                else {
                    lifetime.MainWindow.DataContext = mainWindowVM;
                }
            }
            else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewLifetime) {
                // On a single-view lifetime the MainView is replaced on every call, with the
                // MainViewModel set directly as its DataContext and no window view model.
                singleViewLifetime.MainView = new MainView {
                    DataContext = mainVM ?? (mainVM = new MainViewModel())
                };
            }

            // The clipboard service is given a top-level control: the desktop window when there is
            // one, otherwise the single-view MainView; if the service is not registered or neither
            // control exists, this step is skipped.
            ICopyTextClipboard? copyTextClipboard = Locator.ConstantContainer.Resolve<ICopyTextClipboard>();
            if (copyTextClipboard != null) {
                if (mainWindow != null || ((ApplicationLifetime is ISingleViewApplicationLifetime) && ((ISingleViewApplicationLifetime)ApplicationLifetime!).MainView != null))
                    copyTextClipboard.SetTopLevel(mainWindow == null ? ((ISingleViewApplicationLifetime)ApplicationLifetime!)!.MainView! : mainWindow);
            }

            if (!unhandledExceptionHooked) {
                unhandledExceptionHooked = true;
                AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                    if (e.ExceptionObject is Exception ex)
                        ReactiveUIGetException(ex);
                };
            }

            // Runs on every CreateWindow, so a RestartWindow also repeats the base completion
            // step.
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// On desktop exit, the main view model is told it is closing through its page interface.
        /// </summary>
        private void DesktopLifetime_Exit(object? sender, ControlledApplicationLifetimeExitEventArgs e) {
            ((ViewModelPageViewInterface?)mainVM)?.IsClosing();
        }

        private void ReactiveUIGetException(Exception ex) {
            SendException(ex, null);
        }

        /// <summary>
        /// Writes the exception to the current startup log, if any, with the extra message appended
        /// when it is not blank, then passes it to the main view model; while that is null only the
        /// log entry is made. For example, extraMessage "load" gives the tag "App.SendException:
        /// load".
        /// </summary>
        public void SendException(Exception ex, string? extraMessage) {
            StartupExceptionLog.Current?.Write(ex, "App.SendException" + (string.IsNullOrWhiteSpace(extraMessage) ? string.Empty : ": " + extraMessage));
            mainVM?.SendException(ex, extraMessage, false);
        }

        /// <summary>
        /// Same steps as SendException, differing only in the log tag.
        /// </summary>
        public void SaveException(Exception ex, string? extraMessage) {
            StartupExceptionLog.Current?.Write(ex, "App.SaveException" + (string.IsNullOrWhiteSpace(extraMessage) ? string.Empty : ": " + extraMessage));
            mainVM?.SendException(ex, extraMessage, false);
        }

        public void ShowArgs(string[] args) {
            mainVM?.ShowArgs(args);
        }

        /// <summary>
        /// Does nothing without a desktop window; a minimized window is first set back to Normal,
        /// then shown and activated.
        /// </summary>
        public void BringToFront() {
            if (mainWindow == null)
                return;

            if (mainWindow.WindowState == Avalonia.Controls.WindowState.Minimized)
                mainWindow.WindowState = Avalonia.Controls.WindowState.Normal;

            mainWindow.Show();
            mainWindow.Activate();

            // Força focus de janela quando o processo não está com foco.
            mainWindow.Topmost = true;
            mainWindow.Topmost = false;
        }

        /// <summary>
        /// Returns 127 while the main view model or its settings are not yet created, otherwise the
        /// OS value held by the settings.
        /// </summary>
        public sbyte GetOS() {
            if (mainVM == null)
                return 127;
            if (mainVM.SettingsVM == null)
                return 127;
            return mainVM.SettingsVM.OS;
        }
    }

}
