/*
 * Opens a help section, which is named by a string.
 */
namespace Brivirel.ViewModels.Tools;

public interface IHelpNavigator
{
    void OpenSection(string section);
}
