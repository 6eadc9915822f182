using System;
using System.Collections.Generic;
using System.Windows.Input;
using Avalonia.Input;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

/// <summary>
/// Keyboard accelerators of the Run bar. Each is a Ctrl+<key> chord on an
/// arrow or page key. A combined Run ⇄ Abort command acts as Walk-or-Stop:
/// Stop while a run is active, Walk otherwise.
/// </summary>
public static class RunKeyBindings
{
    /// <summary>
    /// Creates the Run bar's key bindings from live commands (read when the key
    /// is pressed, so availability always tracks the current run state).
    /// </summary>
    /// <param name="bar">The Run bar whose run commands the bindings invoke.</param>
    /// <param name="reloadObjects">
    /// Resolves the host's reload-objects command at press time — it lives
    /// outside the Run bar's interface.
    /// </param>
    public static IReadOnlyList<KeyBinding> Create(RunBarViewModel bar, Func<ICommand> reloadObjects)
    {
        // Both are checked up front because a null would otherwise fail only later, when a key is
        // pressed.
        ArgumentNullException.ThrowIfNull(bar);
        ArgumentNullException.ThrowIfNull(reloadObjects);

        return
        [
            Bind(Key.Down, bar.InterpretCommand),                                 // Ctrl+Down — Interpret
            Bind(Key.Left, bar.StepCommand),                                      // Ctrl+Left — Step
            Bind(Key.Right, new WalkOrStopCommand(bar.WalkCommand, bar.StopCommand)), // Ctrl+Right — Walk/Stop
            Bind(Key.Up, bar.MarathonCommand),                                    // Ctrl+Up — Marathon
            Bind(Key.PageUp, bar.TelcharCommand),                                 // Ctrl+PageUp — Telchar
            Bind(Key.PageDown, new DeferredCommand(reloadObjects))                // Ctrl+PageDown — Reload latest Objects
        ];
    }

    private static KeyBinding Bind(Key key, ICommand command) =>
        new()
        {
            Gesture = new KeyGesture(key, KeyModifiers.Control),
            Command = command
        };

    /// <summary>
    /// Combined Run ⇄ Abort command: whichever of the two commands currently
    /// applies (Stop while a run is active, Walk otherwise).
    /// </summary>
    private sealed class WalkOrStopCommand : ICommand
    {
        private readonly ICommand walk;
        private readonly ICommand stop;

        public WalkOrStopCommand(ICommand walk, ICommand stop)
        {
            this.walk = walk;
            this.stop = stop;
        }

        public event EventHandler? CanExecuteChanged
        {
            // A handler is attached to both inner commands, so a state change in either one
            // prompts the binding to re-query CanExecute.
            add
            {
                walk.CanExecuteChanged += value;
                stop.CanExecuteChanged += value;
            }
            remove
            {
                walk.CanExecuteChanged -= value;
                stop.CanExecuteChanged -= value;
            }
        }

        /// <summary>
        /// Enabled when either half can act, and disabled only when neither Walk nor Stop is
        /// available.
        /// </summary>
        public bool CanExecute(object? parameter) => stop.CanExecute(parameter) || walk.CanExecute(parameter);

        public void Execute(object? parameter)
        {
            // Stop is checked before Walk, so while a run is active the chord aborts rather than
            // starting another walk. If both report executable, only Stop runs.
            if (stop.CanExecute(parameter))
            {
                stop.Execute(parameter);
            }
            else if (walk.CanExecute(parameter))
            {
                walk.Execute(parameter);
            }
        }
    }

    /// <summary>
    /// Resolves the command at the time of the press (the host's reload-objects
    /// command isn't part of the Run bar's interface).
    /// </summary>
    private sealed class DeferredCommand : ICommand
    {
        private readonly Func<ICommand> resolve;

        public DeferredCommand(Func<ICommand> resolve) => this.resolve = resolve;

        /// <summary>
        /// The resolved command can differ from press to press, so there is no fixed source to
        /// forward to and handlers are dropped. Availability is re-checked only when Avalonia
        /// queries CanExecute on its own.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// A null from the resolver counts as unavailable instead of throwing.
        /// </summary>
        public bool CanExecute(object? parameter) => resolve()?.CanExecute(parameter) ?? false;

        /// <summary>
        /// The command is resolved again here rather than reused from CanExecute, so it may be a
        /// different instance. A null result makes the press do nothing.
        /// </summary>
        public void Execute(object? parameter) => resolve()?.Execute(parameter);
    }
}
