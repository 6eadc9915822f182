namespace Brivirel.ViewModels.Base;

/// <summary>
/// Recognises a write refused by a folder protection (Windows Controlled Folder Access) and tells
/// the user how to allow it.
/// </summary>
public interface IProtectedFolderAdvisor {

    bool IsLikelyProtectedFolderBlock(Exception? ex);

    Task AdviseAsync();
}
