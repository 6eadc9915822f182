using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Brivirel.Views.Main;
using Xunit.Sdk;
using Xunit.v3;

[assembly: TestCollectionOrderer(typeof(Brivirel.Tests.Start.StartFirst))]

namespace Brivirel.Tests.Start;

public class StartTests
{
    [Fact]
    public void ProgramOpensTheMainWindowOnHome()
    {
        // The program sets ReactiveUI's main-thread scheduler for the whole process (it builds ReactiveUI once, before any
        // fixture can): the other tests get the one MainFixture builds, their own thread standing as the UI thread.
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
            ReactiveUI.RxSchedulers.MainThreadScheduler = ReactiveUI.Primitives.Concurrency.ImmediateSequencer.Instance;
        }
    }
}

/// <summary>
/// Avalonia's UI dispatcher belongs to the thread that first touches it: the start test runs before any other test can,
/// so the program's window is built on its own thread.
/// </summary>
public sealed class StartFirst : ITestCollectionOrderer
{
    public IReadOnlyCollection<TTestCollection> OrderTestCollections<TTestCollection>(IReadOnlyCollection<TTestCollection> testCollections)
        where TTestCollection : ITestCollection =>
        testCollections.OrderBy(c => c.TestCollectionDisplayName.Contains(nameof(StartTests)) ? 0 : 1).ToArray();
}
