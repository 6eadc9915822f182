namespace Brivirel.ViewModels.Base;

/// <summary>
/// Opens a folder in the operating system's file manager.
/// </summary>
public interface IFolderLauncher {

    /// <summary>False when the folder is blank, missing, or the shell could not be started.</summary>
    bool TryOpenFolder(string folder);
}
