using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Brivirel.Views.Main;

namespace Brivirel.Tests.Start;

public class StartTests
{
    [Fact]
    public void ProgramOpensTheMainWindowOnHome()
    {
        // The program sets ReactiveUI's main-thread scheduler for the whole process: the other tests get theirs back.
        var mainThread = ReactiveUI.RxSchedulers.MainThreadScheduler;
        try
        {
            // The program's own builder (Program.BuildAvaloniaApp) on the headless platform, with the desktop
            // lifetime the program starts: App builds the main window as it does for the user, this thread being its UI thread.
            var lifetime = new ClassicDesktopStyleApplicationLifetime();
            Brivirel.Desktop.Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions()).SetupWithLifetime(lifetime);
            var window = Assert.IsType<MainWindow>(lifetime.MainWindow);
            window.Show();

            // The start-up page (Home) is restored asynchronously: let the dispatcher run until it is drawn.
            for (int i = 0; i < 200 && !window.GetVisualDescendants().OfType<HomeView>().Any(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(25);
            }
            Assert.Single(window.GetVisualDescendants().OfType<MainView>());
            Assert.Single(window.GetVisualDescendants().OfType<HomeView>());
            window.Close();
        }
        finally
        {
            ReactiveUI.RxSchedulers.MainThreadScheduler = mainThread;
        }
    }
}
