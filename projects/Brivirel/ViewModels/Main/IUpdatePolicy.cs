using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The user's choice of how updates are applied, read by the startup update check.
/// </summary>
public interface IUpdatePolicy
{
    AppUpdateMode GetAppUpdateMode();
}
