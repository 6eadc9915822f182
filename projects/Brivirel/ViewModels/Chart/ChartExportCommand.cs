/*
 * Wraps an action and an optional predicate as a bindable command; For builds one that forwards to
 * whatever command its owner returns at each use, and Refresh tells bound controls to ask again.
 */
using System.Windows.Input;

namespace Brivirel.ViewModels.Chart;

public sealed class ChartExportCommand : ICommand
{
    private readonly Action execute;

    private readonly Func<bool> canExecute;

    public ChartExportCommand(Action execute, Func<bool>? canExecute = null)
    {
        this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        // Without a predicate, the command is always enabled.
        this.canExecute = canExecute ?? (static () => true);
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        return canExecute();
    }

    public void Execute(object? parameter)
    {
        // Checked again so that a direct call while disabled does nothing.
        if(!canExecute())
        {
            return;
        }

        execute();
    }

    /// <summary>
    /// Forwards to whichever command the owner returns at the moment it is used.
    /// Cannot execute while the owner returns none.
    /// </summary>
    public static ChartExportCommand For(Func<ICommand?> owner, object? parameter = null)
    {
        ArgumentNullException.ThrowIfNull(owner);

        return new ChartExportCommand(
            execute: () => owner()?.Execute(parameter),
            canExecute: () => owner()?.CanExecute(parameter) ?? false
        );
    }

    public void Refresh()
    {
        // Nothing else raises this event, so call Refresh whenever the predicate's answer may have
        // changed.
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
