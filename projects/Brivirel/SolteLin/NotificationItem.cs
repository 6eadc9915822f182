/*
 * Holds one notification's severity, message and balloon flag, plus up to two labeled actions.
 * Each supplied Action is wrapped in a private ICommand so bindings can invoke it, and the Has
 * flags report whether a command exists. The constructors chain, so a second action always comes
 * with a validated first one.
 */
using System;
using System.Windows.Input;

namespace SolteLin;

public class NotificationItem(byte severity, string message, bool showBallon)
{
    public NotificationItem(byte severity, string message, bool showBallon, string actionText, Action action) : this(severity, message, showBallon)
    {
        // A null, empty or whitespace label, or a null action, throws before either property is
        // set.
        ArgumentException.ThrowIfNullOrWhiteSpace(actionText);
        ArgumentNullException.ThrowIfNull(action);

        this.ActionText = actionText;
        this.ActionCommand = new NotificationActionCommand(action);
    }
    public NotificationItem(byte severity, string message, bool showBallon, string actionText, Action action, string secondActionText, Action secondAction) : this(severity, message, showBallon, actionText, action)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(secondActionText);
        ArgumentNullException.ThrowIfNull(secondAction);

        this.SecondActionText = secondActionText;
        this.SecondActionCommand = new NotificationActionCommand(secondAction);
    }

    private sealed class NotificationActionCommand(Action action) : ICommand
    {
        /// <summary>
        /// CanExecute is constantly true, so no handlers are stored.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter)
            => true;

        public void Execute(object? parameter)
        {
            action();
        }
    }

    public byte Severity { get; set; } = severity;
    public string Message { get; set; } = message;
    public bool ShowBallon { get; set; } = showBallon;
    public string? ActionText { get; }
    public ICommand? ActionCommand { get; }
    /// <summary>
    /// False only when the three-argument constructor alone built the item.
    /// </summary>
    public bool HasAction => ActionCommand != null;
    public string? SecondActionText { get; }
    public ICommand? SecondActionCommand { get; }
    public bool HasSecondAction => SecondActionCommand != null;
}
