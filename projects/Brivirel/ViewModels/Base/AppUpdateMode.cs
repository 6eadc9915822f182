namespace Brivirel.ViewModels.Base;

/// <summary>
/// How updates are applied; the value is the index saved in Settings.xml (AppUpdateModeIndex),
/// in the order of the settings list: "Always", "Ask before", "Never".
/// </summary>
public enum AppUpdateMode {

    Automatic = 0,
    AskBefore = 1,
    NoUpdates = 2
}
