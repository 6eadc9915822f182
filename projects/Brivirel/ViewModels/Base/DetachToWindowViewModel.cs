using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// The placement a detached window is restored to: its size, its screen position
/// where there is a position to remember, and its chrome state. Recorded while a
/// pane is detached so the window can reappear where it was left.
/// </summary>
/// <param name="Width">The window width, in device-independent pixels.</param>
/// <param name="Height">The window height, in device-independent pixels.</param>
/// <param name="X">The window's left edge, or null where no position is to be remembered.</param>
/// <param name="Y">The window's top edge, or null where no position is to be remembered.</param>
/// <param name="State">The window's chrome state, as recorded by the window frame.</param>

public sealed record DetachedWindowPlacement(double Width,
                                             double Height,
                                             int? X,
                                             int? Y,
                                             string State);

/// <summary>
/// A view model that can be popped out into its own window on demand. The view
/// binds <see cref="IsDetached"/> to show it detached or to fall back into its
/// slot, and the detach and bring-back buttons bind to the two commands.
/// </summary>

public sealed partial class DetachToWindowViewModel : ViewModelBase {
    /// <summary>
    /// Whether the placement of the detached window is to be tracked.
    /// </summary>

    public bool TrackPlacement { get; init; }

    /// <summary>
    /// The window's placement while the pane is detached, or null when there is
    /// nothing to restore.
    /// </summary>

    [AllowNull]
    [Reactive]
    public partial DetachedWindowPlacement? Placement { get; set; }

    /// <summary>
    /// Initializes the detach and bring-back commands off the detached state, so
    /// each is enabled exactly while it would do something.
    /// </summary>

    public DetachToWindowViewModel() {
        // Enabled only while attached; WhenAnyValue emits the current value on subscription, so
        // the button state is right from the start.
        this.DetachCommand = ReactiveCommand.Create(Detach, this.WhenAnyValue(x => x.IsDetached, detached => !detached));
        // The mirror condition: enabled only while detached. Together with the detach command,
        // exactly one of the two is enabled at any moment, so neither command can run twice in a
        // row and the view never has to guard against a second detach of an already detached pane
        // or a bring-back of a pane already in its slot.
        this.BringBackCommand = ReactiveCommand.Create(BringBack, this.WhenAnyValue(x => x.IsDetached));    }
    /// <summary>Whether the pane is popped out into a window; the view binds this to show the pane detached or in place.</summary>
    [Reactive]
    public partial bool IsDetached { get; private set; }

    /// <summary>Pops the pane out into its own window.</summary>

    public ReactiveCommand<Unit, Unit> DetachCommand { get; }

    /// <summary>Brings the pane back from its own window.</summary>

    public ReactiveCommand<Unit, Unit> BringBackCommand { get; }

    /// <summary>
    /// Records that the pane is detached into a window. Moving the pane's content
    /// into its window is done by the view code behind, which has the pane's
    /// controls in hand; this records what the view code reacts to.
    /// </summary>

    public void Detach() => IsDetached = true;

    /// <summary>
    /// Records that the pane has been brought back from its window. The pane's
    /// content is moved back into its slot by the view code behind.
    /// </summary>

    public void BringBack() => IsDetached = false;
}
