/*
 * Defines a read-only view of application state: folder and file paths, platform flags, theme and
 * accent colours, version information, Telchar option flags and the active work's title. Consumers
 * read current values through the getters and learn of later changes through the IObservable
 * streams, each of which carries either a string or a bool. No member is a setter, so every change
 * of state happens inside whatever implements the interface.
 */
using System;
using System.Reactive;

namespace Brivirel.Models.Basic;

/// <summary>
/// Properties are grouped into regions by what triggers their changes. Only the active work, dark
/// theme, Pelrenia running state and system colour have matching change streams here.
/// </summary>
public interface IAppState
{
    #region Properties

    #region Rarely Changed

    string FolderWorkActive { get; }

    bool IsDarkTheme { get; }

    bool IsPelreniaRunning { get; }

    // EnvironmentInterop
    bool ModeDev { get; }

    string FolderUser { get; }

    string FolderSettings { get; }

    // EnvironmentInterop
    bool IsSnap { get; }

    string OSVersion { get; }

    string FolderLibrary { get; }

    string FolderWorks { get; }

    string FolderDiffractometers { get; }

    string FolderRadiation { get; }

    string FolderSamples { get; }

    string FolderMyCrystals { get; }

    string FolderTemporary { get; }

    string FolderControl { get; }

    string FolderApp { get; }

    string FolderAppData { get; }

    string FileCODDatabase { get; }

    string FileNotClosed { get; }

    string FileVersionVerification { get; }

    /// <summary>
    /// EmbeddedResource (Experimental+""+DataFile) for visual testing
    /// </summary>
    string CustomFileActive { get; }

    #endregion

    #region Changes Triggered by the User

    string WorkActiveTitle { get; }

    bool HasPelreniaResult { get; }

    #endregion

    #region Changes Triggered by System Properties

    /// <summary>
    /// OS is a raw sbyte code, not an enum, and IEnvironmentService.OS uses the same type.
    /// </summary>
    sbyte OS { get; }

    string LastFolderOpened { get; }

    #endregion

    #region Changes by other threads

    Version BrivirelVersion { get; }

    Version PelreniaVersion { get; }

    bool IsNewBrivirelVersion { get; }

    #endregion

    #region System Accent Color

    /// <summary>
    /// Each accent colour is a raw byte array, in a base, light and dark variant.
    /// </summary>
    byte[] SystemAccentColor { get; }

    byte[] SystemAccentColorLight2 { get; }

    byte[] SystemAccentColorDark2 { get; }

    #endregion

    #region Telchar Options

    /// <summary>
    /// The Telchar options are plain boolean flags, and none of them has a change stream in this
    /// interface.
    /// </summary>
    bool IsTelcharAllowEditModel { get; }

    bool IsTelcharProcessPreferredOrientation { get; }

    bool IsTelcharRunFinalMarathon { get; }

    bool IsTelcharEnforcePhysicalDisplacement { get; }

    bool IsTelcharConvertUisoToUanis { get; }

    #endregion

    #region Change Events

    IObservable<string> WorkActiveChanges { get; }

    IObservable<string> WorkActivationChanges { get; }

    IObservable<string> WorkActiveTitleChanges { get; }

    IObservable<string> WorkActiveParentsChanges { get; }

    IObservable<bool> DarkThemeChanges { get; }

    IObservable<bool> PelreniaRunningChanges { get; }

    IObservable<bool> ColorSystemChanges { get; }

    /// <summary>
    /// Called by a page once its subscriptions to these streams exist.
    /// </summary>
    void CapturePostRun();

    #endregion

    #endregion
}
