/*
 * Runs an ICommand with a null parameter only when CanExecute(null) returns true.
 */
using System.Windows.Input;

namespace Brivirel.ViewModels.Library;

internal static class CommandExtensions
{
  public static void ExecuteIfPossible(this ICommand command)
  {
    if (command.CanExecute(null))
      command.Execute(null);
  }
}
