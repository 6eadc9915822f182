using BaseLibrary;
using ElmeVex;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// <see cref="IProtectedFolderAdvisor"/> for Windows Controlled Folder Access: a refused write there
/// arrives as an access-denied error, and the advice offers to open Windows Security.
/// </summary>
public sealed class ProtectedFolderAdvisor(IDialogService dialog, IUIThreadServices uiThreadServices, IWindowsSecurityLauncher launcher)
    : IProtectedFolderAdvisor {

    public const string Advice = "Windows Security may be blocking Brivirel from writing to this folder (Controlled folder access)." +
        " Allow Brivirel in Windows Security, or choose another folder.";

    /// <summary>
    /// Only on Windows, where an access-denied error anywhere in the exception chain is the sign
    /// of a protected folder.
    /// </summary>
    public bool IsLikelyProtectedFolderBlock(Exception? ex) {
        if (!OperatingSystem.IsWindows())
            return false;

        for (Exception? e = ex; e is not null; e = e.InnerException) {
            if (e is UnauthorizedAccessException)
                return true;
        }

        return false;
    }

    public async Task AdviseAsync() {
        // The dialog belongs to the user-interface thread; the advice may come from a background task.
        bool? open = await await uiThreadServices.RunOnUIThreadAsync(() => launcher.IsSupported
            ? dialog.ConfirmDialog(Advice, "Open Windows Security", "Close")
            : dialog.ConfirmDialog(Advice, "OK"));

        if (open == true && launcher.IsSupported)
            launcher.OpenSecuritySettings();
    }
}
