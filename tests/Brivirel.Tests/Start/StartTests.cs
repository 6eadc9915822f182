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
            // The grids' right-click menus need a ContextMenu theme, which FluentAvalonia's theme lacks (they opened blank).
            Assert.True(Avalonia.Application.Current!.TryGetResource(typeof(Avalonia.Controls.ContextMenu), null, out object? menuTheme) && menuTheme is Avalonia.Styling.ControlTheme);

            // The pages open without a work: each builds from its view model with every binding path found.
            var main = Assert.IsType<MainViewModel>(((MainWindowViewModel)window.DataContext!).Content);
            Show(window, main, MainPage.Library, typeof(LibraryWorksView));
            Show(window, main, MainPage.Settings, typeof(SettingsView));
            ShellFollowsSettingsAndAgent(window, main);
            Show(window, main, MainPage.Tools, typeof(DiffractometerToolView));
            ProcessingToolsFollowTheirViewModels();
            DefectChooserOffersTheMechanisms();
            StructureLabelsFollowTheBox();
            Assert.Empty(bindingErrors.Missing);
            EditorFollowsItsViewModel();
            ChartImageStaysOnTheClipboard();
            window.Close();
        }
        finally
        {
            Logger.Sink = null;
            Environment.SetEnvironmentVariable("HOME", userHome);
            ReactiveUI.RxSchedulers.MainThreadScheduler = ReactiveUI.Primitives.Concurrency.ImmediateSequencer.Instance;
        }
    }

    // The Model page's editor answers its view model's requests: Go to line (the last line too) puts the caret and the
    // selection on that line, as the errors panel asks.
    private static void EditorFollowsItsViewModel()
    {
        var vm = new Brivirel.ViewModels.Pelrenia.PelreniaEditorViewModel(
            System.Reflection.DispatchProxy.Create<Brivirel.ViewModels.Pelrenia.IPelreniaEditorToPelrenia, ViewModels.ViewModelServices.InertProxy>());
        var view = new Brivirel.Views.Pelrenia.PelreniaEditorView { DataContext = vm };
        var host = new Avalonia.Controls.Window { Content = view };
        host.Show();
        vm.DocumentEditor!.ReplaceText("Phase \"a\"\n\tScale @1\nBogus 1");
        Dispatcher.UIThread.RunJobs();
        vm.GoToLocation(3);
        Dispatcher.UIThread.RunJobs();
        var editor = view.GetVisualDescendants().OfType<AvaloniaEdit.TextEditor>().First();
        Assert.Equal(3, editor.TextArea.Caret.Line);
        Assert.Equal("Bogus 1", editor.SelectedText);

        // An atom line typed in a Cell paragraph keeps its element symbol (the space took the list's Site), a root
        // variable its name (the space took Calculation, which "a" does not begin), a wavelength its value (the point took
        // Kalpha1(Cr)).
        vm.IsShowCodeCompletion = true;
        // The editor, hidden while its size settles (AvaloniaHelps.ControlChangingSize), is shown.
        editor.IsVisible = true;
        editor.TextArea.Focus();
        foreach ((string model, string line) in new[] { ("Phase \"a\"\n\tCell \"F d -3 m\" 5.43\n\t\t", "Si 1/8"), ("", "a = 1"), ("Experimental\n\t", "Radiation 1.5 1") })
        {
            vm.DocumentEditor.ReplaceText(model);
            editor.CaretOffset = editor.Document.TextLength;
            foreach (char c in line)
            {
                editor.TextArea.RaiseEvent(new Avalonia.Input.TextInputEventArgs { RoutedEvent = Avalonia.Input.InputElement.TextInputEvent, Text = c.ToString() });
                Dispatcher.UIThread.RunJobs();
            }
            Assert.Equal(model + line, editor.Text);
        }
        host.Close();
    }

    // "Copy image" leaves a picture on the clipboard that can still be read when another program pastes it after the
    // copy has finished.
    private static void ChartImageStaysOnTheClipboard()
    {
        var chart = new LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart
        {
            Series = [new LiveChartsCore.SkiaSharpView.LineSeries<double> { Values = [1, 3, 2] }]
        };
        var host = new Window { Content = chart, Width = 200, Height = 120 };
        host.Show();
        Dispatcher.UIThread.RunJobs();
        var source = new Brivirel.CustomControls.CartesianChartImageSource(chart);
        byte[] png = source.RenderPng()!;
        Assert.True(source.CopyPngAsync(png).GetAwaiter().GetResult());

        // A paste reads the picture from the clipboard as the copy left it: saving it must not find it disposed (the
        // headless drawing writes no bytes, so only the read itself is checked).
        var pasted = Avalonia.Input.Platform.ClipboardExtensions.TryGetBitmapAsync(TopLevel.GetTopLevel(chart)!.Clipboard!).GetAwaiter().GetResult();
        Assert.NotNull(pasted);
        pasted.Save(new MemoryStream());
        host.Close();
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

    // The processing page's tool views show the selected method's settings only, and their sliders set the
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

    // The Crystal defects chooser offers the animated mechanisms too (it listed the static defects alone): one chosen there
    // is built as a mechanism, its Frames shown.
    private static void DefectChooserOffersTheMechanisms()
    {
        var tool = new Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel(reader: new global::Pelrenia.CIF.CellInscriptionReader());
        var window = new Window { Content = new CrystalDefectsToolView { DataContext = tool } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var chooser = window.GetVisualDescendants().OfType<ComboBox>().Single(c => c.Items.Contains(tool.SelectedDefect));

        chooser.SelectedItem = chooser.Items.OfType<Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectItem>().First(d => d.Mechanism is not null);
        Dispatcher.UIThread.RunJobs();

        Assert.True(tool.IsMechanism);
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t is { Text: "Frames", IsEffectivelyVisible: true });
        // Focus gives the block the page, the cell text beside it hidden (no view reached the Focus command).
        window.GetVisualDescendants().OfType<Button>().Single(b => b.Content is "Focus").Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(window.GetVisualDescendants().OfType<AvaloniaEdit.TextEditor>().Single().IsEffectivelyVisible);
        tool.Closing();
        window.Close();
    }

    // Unticking Labels takes the atom labels off the 3D structure view and its PNG export (every atom stayed labelled).
    private static void StructureLabelsFollowTheBox()
    {
        var structure = new Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel();
        structure.SetStructure(new global::Viewer3D.Crystal.CrystalStructure(new global::Viewer3D.Crystal.CrystalCell(4, 4, 4, 90, 90, 90),
            [new global::Viewer3D.Crystal.CrystalAtom("Cl1", "Cl", 0.5, 0.5, 0.5)], []), null);
        var window = new Window { Width = 800, Height = 600, Content = new Brivirel.Views.Results.CrystalStructureView { DataContext = structure } };
        window.Show();
        Until(() => structure.Scene is not null && structure.RenderPng is not null);
        byte[] labelled = structure.RenderPng!(1)!;
        window.GetVisualDescendants().OfType<CheckBox>().Single(c => c.Content is "Labels").IsChecked = false;
        Dispatcher.UIThread.RunJobs();

        Assert.False(structure.ShowLabels);
        Assert.NotEqual(labelled, structure.RenderPng!(1));

        // The Appearance page's rows stand in the view: the element's box takes its atoms off the picture.
        window.GetVisualDescendants().OfType<TabItem>().Single(t => t.Header is "Appearance").IsSelected = true;
        Dispatcher.UIThread.RunJobs();
        byte[] shown = structure.RenderPng!(1)!;
        window.GetVisualDescendants().OfType<CheckBox>().Single(c => c.Content is "Cl").IsChecked = false;
        Until(() => !shown.SequenceEqual(structure.RenderPng!(1)!));

        // "Copy image" leaves the structure's picture on the clipboard, still readable when another program pastes it.
        bool copied = false;
        structure.CopyPngCommand.Execute().Subscribe(_ => copied = true);
        Until(() => copied);
        var pasted = Avalonia.Input.Platform.ClipboardExtensions.TryGetBitmapAsync(window.Clipboard!).GetAwaiter().GetResult();
        Assert.NotNull(pasted);
        pasted.Save(new MemoryStream());
        window.Close();
    }

    /// <summary>
    /// The shell follows Settings as the user changes them (the rail's layout, the page title, the dark translucent and
    /// solid themes) and shows the AI agent's activity over the page.
    /// </summary>
    private static void ShellFollowsSettingsAndAgent(MainWindow window, MainViewModel main)
    {
        var settings = main.SettingsVM!;
        var shell = window.GetVisualDescendants().OfType<MainView>().Single();
        var rail = shell.FindControl<DockPanel>("rail")!;
        // Translucent window (on at a first start, in the light theme) reaches the window it opens with: the backdrop under
        // the shell draws at the view model's opacity and tint, and the window shows what lies behind it.
        var backdrop = shell.FindControl<ExperimentalAcrylicBorder>("backdrop")!;
        Assert.Contains(WindowTransparencyLevel.Transparent, window.TransparencyLevelHint);
        var tint = backdrop.Material!.TintColor;
        Assert.Equal(1 - settings.TransparencyLevel / 100, backdrop.Opacity);
        Assert.Equal(main.AcrylicTintColor, new[] { tint.A, tint.R, tint.G, tint.B });
        settings.PaneMenuModel = "Top";
        settings.IsTitlePage = true;
        Until(() => Grid.GetRow(rail) == 1);
        Assert.True(shell.FindControl<TextBlock>("pageTitle") is { IsEffectivelyVisible: true, Text: "Settings" });
        settings.PaneMenuModel = "Left Compact";
        Until(() => Grid.GetRow(rail) == 2);

        var styles = Application.Current!.Styles;
        settings.ThemeIndex = 2;
        settings.IsAllTransparent = true;
        settings.IsTransparent = true;
        Until(() => styles.OfType<Brivirel.Styles.DarkThemeTransparency>().Any());
        settings.IsTransparent = false;
        Until(() => styles.OfType<Brivirel.Styles.DarkThemeSolid>().Any());
        // The solid window draws the theme's own background again.
        Assert.NotNull(window.Background);
        // It is tinted with the dark shade of the accent chosen in Settings (it kept the one it started with).
        settings.IsCustomAccent = true;
        settings.CustomAccentColor = [0xFF, 0x20, 0xB2, 0xAA];
        Until(() => Shade("SystemAccentColor") is { R: 0x20, G: 0xB2, B: 0xAA } && Shade("SystemAccentColorDark2") is { } dark
            && main.AcrylicTintColor is [var a, var r, var g, var b] && (a, r, g, b) == (dark.A, dark.R, dark.G, dark.B));

        main.AgentActivity.OnAgentEventsAsync([new global::Pelrenia.Workspace.LibraryEvent(1, DateTime.UtcNow, "project_created", "mcp", "s",
            null, "Agent project", null, null, null, null, null)]).GetAwaiter().GetResult();
        Until(() => window.GetVisualDescendants().OfType<AgentActivityView>().Any(v => v.IsEffectivelyVisible
            && v.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "The AI agent created the project Agent project.")));
    }

    private static Avalonia.Media.Color? Shade(string key) =>
        Application.Current!.TryGetResource(key, Application.Current.ActualThemeVariant, out object? value) ? value as Avalonia.Media.Color? : null;

    private static void Until(Func<bool> drawn)
    {
        for (int i = 0; i < 200 && !drawn(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(25);
        }
        Assert.True(drawn());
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
