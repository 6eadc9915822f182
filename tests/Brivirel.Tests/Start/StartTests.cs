using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BaseLibrary;
using Brivirel.Business.Files;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Main;
using Brivirel.Views.DiffractogramProcessing;
using Brivirel.Views.Library;
using Brivirel.Views.Main;
using Brivirel.Views.Tools;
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
        string? userHome = Environment.GetEnvironmentVariable("HOME");
        try
        {
            // The program's own builder (Program.BuildAvaloniaApp) on the headless platform, with the desktop
            // lifetime the program starts: App builds the main window as it does for the user, this thread being its UI thread.
            // A user folder of its own, as at a first start (the program opens on the page it was left on).
            string home = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("HOME", home);
            // A binding whose path names no member of its view model fails only at run time, in the binding log.
            var bindingErrors = new BindingErrors();
            Logger.Sink = bindingErrors;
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

            // The pages open without a work: each builds from its view model with every binding path found.
            var main = Assert.IsType<MainViewModel>(((MainWindowViewModel)window.DataContext!).Content);
            Show(window, main, MainPage.Library, typeof(LibraryWorksView));
            Show(window, main, MainPage.Settings, typeof(SettingsView));
            Show(window, main, MainPage.Tools, typeof(DiffractometerToolView));
            ProcessingToolsFollowTheirViewModels();
            Assert.Empty(bindingErrors.Missing);
            window.Close();
        }
        finally
        {
            Logger.Sink = null;
            Environment.SetEnvironmentVariable("HOME", userHome);
            ReactiveUI.RxSchedulers.MainThreadScheduler = ReactiveUI.Primitives.Concurrency.ImmediateSequencer.Instance;
        }
    }

    private static void Show(MainWindow window, MainViewModel main, MainPage page, Type view)
    {
        main.Navigation.Navigate(page);
        for (int i = 0; i < 200 && !window.GetVisualDescendants().Any(v => v.GetType() == view); i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(25);
        }
        Assert.Contains(window.GetVisualDescendants(), v => v.GetType() == view);
    }

    // The processing page's tool views (jobs 16-20) show the selected method's settings only, and their sliders set the
    // view model's values that the runs read: the arPLS λ exponent, the wavelet noise threshold.
    private static void ProcessingToolsFollowTheirViewModels()
    {
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices())) { BackgroundExpanded = true };
        var window = new Window { Content = new DiffractogramProcessingView { DataContext = page } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Slider[] VisibleSliders<T>() where T : Visual =>
            [.. window.GetVisualDescendants().OfType<T>().Single().GetVisualDescendants().OfType<Slider>().Where(s => s.IsEffectivelyVisible)];

        Slider lambda = Assert.Single(VisibleSliders<BackgroundToolView>());
        lambda.Value = 7;
        Assert.Equal(7, page.Background.ArplsLambdaExponent);

        page.PeakDetectionExpanded = true;
        Dispatcher.UIThread.RunJobs();
        Slider[] wavelet = VisibleSliders<PeakDetectionToolView>();
        Assert.Equal(4, wavelet.Length);
        wavelet[1].Value = 5;
        Assert.Equal(5, page.PeakDetection.NoiseThresholdFactor);
        window.Close();
    }

    private sealed class BindingErrors : ILogSink
    {
        public readonly List<string> Missing = [];
        public bool IsEnabled(LogEventLevel level, string area) => area == LogArea.Binding && level >= LogEventLevel.Warning;
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) { }
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
        {
            string text = string.Join(" ", propertyValues);
            if (text.Contains("Could not find a matching property accessor")) Missing.Add(text);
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
