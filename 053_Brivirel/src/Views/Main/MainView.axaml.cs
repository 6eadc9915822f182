using System;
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

    private readonly SidePaneColumn sidePaneColumn;
    private System.Collections.Generic.IReadOnlyList<KeyBinding> keyBindings = [];
    private IDisposable? sidePaneSubscription;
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
