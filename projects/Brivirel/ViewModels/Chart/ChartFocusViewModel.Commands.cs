using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Lets a chart take the whole workspace when the user asks; a second command puts the rest back.
/// Focusing is not possible while the chart is detached to its own window, and detaching ends it.
/// </summary>
public sealed partial class ChartFocusViewModel : ViewModelBase
{
    [Reactive]
    public partial bool Focused
    {
        get;
        set;
    }

    public ChartFocusViewModel()
    {
        Window = new DetachToWindowViewModel();

        // Focus needs both not already focused and not detached; the body checks detachment again
        // in case it changed since the button was enabled.
        _ = FocusCommand = ReactiveCommand.Create(
            () =>
            {
                if(!Window.IsDetached)
                {
                    Focused = true;
                }
            },
            this.WhenAnyValue(x => x.Focused, x => x.Window.IsDetached,
                (focused, detached) => !focused && !detached));

        // Exit is enabled exactly while Focused is true.
        _ = ExitFocusCommand = ReactiveCommand.Create(() => { Focused = false; }, this.WhenAnyValue(x => x.Focused));

        // Detaching while focused clears the focus, so a detached chart can never keep the
        // workspace; detaching when unfocused changes nothing.
        _ = Window.WhenAnyValue(x => x.IsDetached).Where(detached => detached && Focused).Subscribe(_ => Focused = false);
    }

    /// <summary>
    /// The workspace's pull-out window.
    /// </summary>
    public DetachToWindowViewModel Window
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> FocusCommand
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> ExitFocusCommand
    {
        get;
    }
}
