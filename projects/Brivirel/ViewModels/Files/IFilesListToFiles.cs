/*
 * Callback from the file list when the selected file is renamed.
 */
using Brivirel.Models.Files;

namespace Brivirel.ViewModels.Files;

public interface IFilesListToFiles
{
    void SelectedFileNameChanged(string newFileName, FileWorkType? type);
}
