using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Brivirel.ViewModels.Main
{
    /// <summary>Commands behind the links on the help page.</summary>
    public sealed record HelpPageLinks(ICommand FullManual, ICommand Examples, ICommand SendFeedback,
        ICommand About, ICommand Website, ICommand YouTube);
}
