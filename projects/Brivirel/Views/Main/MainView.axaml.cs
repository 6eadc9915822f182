using System;
using System.Linq;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Main;
using ReactiveUI;

namespace Brivirel.Views.Main;

/// <summary>
/// The main view: page rail, page in front, side pane and status bar. While it is in a window it puts the
/// main shortcuts (NavigationKeyBindings.ForTopLevel) on that window, with the developer-mode sequence
/// (Ctrl+G, Ctrl+O, Ctrl+S in that order) calling MainViewModel.ChangeModeDev.
/// </summary>
public partial class MainView : UserControlViewModelInterface<MainViewModel>
{
    /// <summary>A page tab whose page is not available yet is drawn faded.</summary>
    public static IValueConverter EnabledOpacity { get; } =
        new FuncValueConverter<bool, double>(enabled => enabled ? 1.0 : 0.45);

    /// <summary>The name of the page in front (its rail label), shown over it when Settings' "Title in page" is on.</summary>
    public static IValueConverter PageTitle { get; } =
        new FuncValueConverter<object?, string?>(content => content is HelpPageViewModel ? "Help"
            : content is not null && Enumerable.Range(0, MainNavigationPages.PageTypes.Count)
                .FirstOrDefault(i => MainNavigationPages.PageTypes[i] == content.GetType(), -1) is var page and >= 0
                ? ((MainPage)page).ToString() : null);

    /// <summary>Below this width the Auto layout puts the rail on top.</summary>
    private const double AutoTopBelowWidth = 1100;

    private readonly SidePaneColumn sidePaneColumn;
    private System.Collections.Generic.IReadOnlyList<KeyBinding> keyBindings = [];
    private IDisposable? sidePaneSubscription;
    private IDisposable? paneLayoutSubscription;
    private int developerStep;

    public MainView()
    {
        InitializeComponent();
        sidePaneColumn = new SidePaneColumn(shell.ColumnDefinitions[2]);
    }

    protected override void AssociatedVM()
    {
        vm.MainViewInitialized();
        DetachKeyBindings();
        sidePaneSubscription?.Dispose();
        sidePaneSubscription = vm.WhenAnyValue(x => x.IsSidePaneOpen).Subscribe(sidePaneColumn.Apply);
        paneLayoutSubscription?.Dispose();
        if (vm.SettingsVM is { } settings)
            paneLayoutSubscription = settings.WhenAnyValue(x => x.PaneMenuModelEnum)
            .CombineLatest(this.GetObservable(BoundsProperty), (layout, bounds) => (layout, bounds.Width))
            .Subscribe(x => ApplyPaneLayout((AppPaneMenuModel)x.layout, x.Width));
        keyBindings = NavigationKeyBindings.ForTopLevel(
            ReactiveCommand.Create<int>(page => vm.Navigation.Navigate((MainPage)page)),
            vm.RunBar,
            () => vm.ReloadObjectsCommand!,
            vm.NewWorkCommand,
            SidePaneColumn.CreateKeyBinding(vm.ToggleSidePaneCommand),
            ReactiveCommand.Create<string>(DeveloperStep),
            vm.SaveWorkCommand,
            vm.HelpCommand);
        AttachKeyBindings();
    }

    protected override void ViewAppeared()
    {
        AttachKeyBindings();
        base.ViewAppeared();
    }

    protected override void ViewDisappeared()
    {
        DetachKeyBindings();
        base.ViewDisappeared();
    }

    private void AttachKeyBindings()
    {
        if (TopLevel.GetTopLevel(this) is { } top)
            foreach (var binding in keyBindings)
                if (!top.KeyBindings.Contains(binding))
                    top.KeyBindings.Add(binding);
    }

    private void DetachKeyBindings()
    {
        if (TopLevel.GetTopLevel(this) is { } top)
            foreach (var binding in keyBindings)
                top.KeyBindings.Remove(binding);
    }

    /// <summary>
    /// Places the rail as Settings' side panel layout asks: on the left (Left: labels beside the icons, Left Compact:
    /// under them, Left Minimal: icons only) or in the row under the banner (Top); Auto takes Left in a wide window
    /// and Top in a narrow one.
    /// </summary>
    private void ApplyPaneLayout(AppPaneMenuModel layout, double width)
    {
        if (layout == AppPaneMenuModel.Auto)
            layout = width > 0 && width < AutoTopBelowWidth ? AppPaneMenuModel.Top : AppPaneMenuModel.Left;
        bool top = layout == AppPaneMenuModel.Top;
        rail.Classes.Set("left", layout == AppPaneMenuModel.Left);
        rail.Classes.Set("minimal", layout == AppPaneMenuModel.LeftMinimal);
        rail.Classes.Set("top", top);
        Grid.SetRow(rail, top ? 1 : 2);
        Grid.SetColumnSpan(rail, top ? 2 : 1);
        rail.Margin = top ? new Thickness(8, 0, 8, 6) : new Thickness(4, 0);
        railTabs.Orientation = top ? Avalonia.Layout.Orientation.Horizontal : Avalonia.Layout.Orientation.Vertical;
        DockPanel.SetDock(settingsTab, top ? Dock.Right : Dock.Bottom);
    }

    /// <summary>Each step that comes in the order of NavigationKeyBindings.DeveloperSteps advances; any other starts again.</summary>
    private void DeveloperStep(string step)
    {
        var steps = NavigationKeyBindings.DeveloperSteps;
        developerStep = steps[developerStep].Step == step ? developerStep + 1 : steps[0].Step == step ? 1 : 0;
        if (developerStep < steps.Count)
            return;
        developerStep = 0;
        vm.ChangeModeDev();
    }
}
