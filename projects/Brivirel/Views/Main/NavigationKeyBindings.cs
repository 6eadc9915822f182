using Avalonia.Input;
using Avalonia.VisualTree;

using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

/// <summary>
/// Main window keyboard shortcuts mapped from the centralized manifest
/// (<see cref="AppShortcuts"/>): navigation swaps the expanded panel.
/// </summary>
public static class NavigationKeyBindings
{
    /// <summary>
    /// The navigation bindings (<see cref="AppShortcuts.Navigation"/>), each
    /// passing its page number to the panel command.
    /// </summary>
    public static IReadOnlyList<KeyBinding> Create(System.Windows.Input.ICommand panelCommand)
    {
        // ForTopLevel relies on this check for panelCommand.
        ArgumentNullException.ThrowIfNull(panelCommand, nameof(panelCommand));

        // One binding per manifest entry. The page value is passed as an int parameter to the
        // shared panel command.
        return [.. AppShortcuts.Navigation
            .Select(shortcut => new KeyBinding
            {
                Gesture = KeyGesture.Parse(shortcut.Gesture),
                Command = panelCommand,
                CommandParameter = (int)shortcut.Page.Value
            })];
    }

    /// <summary>
    /// Every main window shortcut: navigation plus the run bar step
    /// accelerators (<see cref="RunKeyBindings.Create"/>), the shared input
    /// commands, and the developer-mode steps whose gesture is not the save gesture.
    /// </summary>
    public static IReadOnlyList<KeyBinding> ForTopLevel(
        System.Windows.Input.ICommand panelCommand,
        RunBarViewModel bar,
        Func<System.Windows.Input.ICommand> reloadObjects,
        System.Windows.Input.ICommand newWork,
        KeyBinding sidePane,
        System.Windows.Input.ICommand developerSequence,
        System.Windows.Input.ICommand saveWork,
        System.Windows.Input.ICommand help)
    {
        ArgumentNullException.ThrowIfNull(help, nameof(help));
        ArgumentNullException.ThrowIfNull(newWork, nameof(newWork));
        ArgumentNullException.ThrowIfNull(sidePane, nameof(sidePane));
        ArgumentNullException.ThrowIfNull(developerSequence, nameof(developerSequence));
        ArgumentNullException.ThrowIfNull(saveWork, nameof(saveWork));

        // Parsed once so it can be compared for equality with each developer step's gesture.
        KeyGesture save = KeyGesture.Parse(AppShortcuts.SaveWork.Gesture);
        // The save gesture gets one combined command that sends the developer step and then saves.
        // Developer steps that share this gesture are filtered out below, so no gesture is bound
        // twice.
        List<KeyBinding> bindings = [.. Create(panelCommand),
            .. RunKeyBindings.Create(bar, reloadObjects),
            new KeyBinding { Gesture = save, Command = new SaveAndDeveloperStep(saveWork, developerSequence) },
            new KeyBinding { Gesture = KeyGesture.Parse(AppShortcuts.NewWork.Gesture), Command = newWork },
            sidePane,
            new KeyBinding { Gesture = KeyGesture.Parse(AppShortcuts.Help.Gesture), Command = help},
            .. DeveloperSteps
                .Where(step => step.Gesture != save)
                .Select(step => new KeyBinding
                {
                    Gesture = step.Gesture,
                    Command = developerSequence,
                    CommandParameter = step.Step
                })
        ];

        // Returns a read-only view over the list.
        return bindings.AsReadOnly();
    }

    /// <summary>
    /// Developer-mode steps and their gestures.
    /// </summary>
    public static IReadOnlyList<(KeyGesture Gesture, string Step)> DeveloperSteps { get; } =
    [
        (new KeyGesture(Key.G, KeyModifiers.Control), "G"),
        (new KeyGesture(Key.O, KeyModifiers.Control), "O"),
        (new KeyGesture(Key.S, KeyModifiers.Control), "S")
    ];

    /// <summary>
    /// <see cref="NavigationKeyBindings.ForTopLevel"/>'s save+developer-step command.
    /// </summary>
    internal sealed class SaveAndDeveloperStep : System.Windows.Input.ICommand
    {
        private readonly System.Windows.Input.ICommand _save;
        private readonly System.Windows.Input.ICommand _developerSequence;

        /// <summary>Developer-mode step sent before saving.</summary>
        public const string Step = "S";

        /// <summary>Creates the save + developer step command.</summary>
        public SaveAndDeveloperStep(System.Windows.Input.ICommand saveWork, System.Windows.Input.ICommand developerSequence)
        {
            _save = saveWork;
            _developerSequence = developerSequence;
        }

        /// <inheritdoc />
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        /// <inheritdoc />
        public bool CanExecute(object? parameter) => true;

        /// <inheritdoc />
        public void Execute(object? parameter)
        {
            // The developer step runs before the save. Each of the two commands is skipped on its
            // own if it cannot execute, so one refusing does not block the other.
            if (_developerSequence.CanExecute(Step))
                _developerSequence.Execute(Step);

            // Save always gets a null parameter, whatever parameter the binding passes.
            if (_save.CanExecute(null))
                _save.Execute(null);
        }
    }

    /// <summary>
    /// Executes the inner command unless a text editing surface holds
    /// keyboard focus, where its letter and arrows mean text editing.
    /// </summary>
    public sealed class OutsideEditor(System.Windows.Input.ICommand inner, Func<object?> focused) : System.Windows.Input.ICommand
    {
        private readonly System.Windows.Input.ICommand _inner = inner;
        private readonly Func<object?> _focused = focused;

        /// <summary>
        /// The result of CanExecute never changes, so there is nothing to raise and subscriptions
        /// are ignored.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Always true, so the binding never shows as disabled. Whether it runs is decided inside
        /// Execute.
        /// </summary>
        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            // The focus check runs when the shortcut fires, not when the binding is built, so the
            // same binding behaves differently as focus moves. The parameter is dropped and the
            // inner command always gets null.
            if (!IsInsideTextEditor(_focused()) && _inner.CanExecute(null))
                _inner.Execute(null);
        }
    }

    /// <summary>
    /// True when the focused element is, or is inside, a code text editor.
    /// </summary>
    public static bool IsInsideTextEditor(object? focused)
    {
        // Covers the case where the text area itself has focus, before the ancestor walk.
        if (focused is AvaloniaEdit.Editing.TextArea)
            return true;

        // A null or non-visual focus object gives false, so shortcuts run.
        return focused is Avalonia.Visual visual &&
            visual.FindAncestorOfType<AvaloniaEdit.Editing.TextArea>() is not null;
    }
}
