using System.Threading.Tasks;

namespace Brivirel.ViewModels.Main
{
    // The manual-and-tutorial surface: what the window forwards to from its Help
    // menu and when a work opens (tutorial folder verify).
    public interface IManualAndTutorialSync
    {
        Task ProcessManualFilesAsync();

        /// <summary>
        /// Passing true for rewrite asks for the tutorial folder to be written again.
        /// </summary>
        Task TutorialFolderVerifyAsync(bool rewrite);
    }
}
