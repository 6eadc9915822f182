/*
 * Loads saved preferences from a SettingsToXML store into reactive properties and writes later
 * changes back to that store. Some changes also go to the shared PoolBrivirel state, the theme
 * changer, or the telemetry and motion services. The constructor takes each service from its
 * parameter or the Locator container, then applies environment data, prepares the user folders,
 * copies stored values into properties, checks the version file and pushes the first theme. Theme
 * changes pass through a Subject into SetThemeAsync, where a sequence counter drops results that
 * newer requests have overtaken. Commands reset settings, rebuild tutorials, restart, install the
 * agent and restore the default accent; changing the app update mode raises a restart notice when
 * it differs from the value read at start.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using static BaseLibrary.SystemUtility;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Models.Basic;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using System;
using System.IO;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Concurrency;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Pelrenia;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Brivirel.ViewModels.Main;

public partial class SettingsViewModel : ViewModelPageBase, IUpdatePolicy
{
/// <summary>
/// The constructor fills these from its parameters or the Locator container and throws
/// ArgumentNullException when neither supplies one, so later code uses them without null checks.
/// </summary>
private IThemeChanger _themeChanger;
private IFileServices _fileServices;
private IEnvironmentService _environment;
private IUserPathsService _userPaths;

private readonly IManualAndTutorialSync tutorials;
private readonly IAgentSetupLauncher agentSetup;
/// <summary>
/// Re-declares the base Pool with the concrete PoolBrivirel type; the value lives in the base
/// property, so both views share one instance.
/// </summary>
public new PoolBrivirel? Pool
{
get => base.Pool;
private set => base.Pool = value;
}

/// <summary>
/// Copied from the environment service; the code treats 0 as Windows for folder creation and the
/// accent default, and 1 as Linux for the snap flag.
/// </summary>
public sbyte OS { get; private set; }

bool is64x;
public WindowsVersion OSVersion { get; private set; }
/// <summary>
/// Typed view of the base ToXMLBase; because the getter uses as, it yields null if the base holds
/// another type, and each use here applies the null-forgiving operator.
/// </summary>
protected new SettingsToXML? ToXML
{
get => base.ToXMLBase as SettingsToXML;
set => base.ToXMLBase = value;
}

[Reactive]
// Persisted theme choice: 0 System, 1 Light, 2 Dark.
public partial int ThemeIndex { get; set; }

[Reactive]
public partial bool IsTransparent { get; set; }

[Reactive]
public partial bool ReduceMotion { get; set; }

[Reactive]
public partial bool IsAllTransparent { get; set; }

[Reactive]
public partial double TransparencyLevel { get; set; }

[Reactive]
public partial string PaneMenuModel { get; set; }

[Reactive]
public partial bool IsCustomAccent { get; set; }

[Reactive]
public partial byte[] CustomAccent { get; set; }
/// <summary>
/// Used when the stored accent is null or not exactly four bytes long, and by DefaultColorCommand.
/// </summary>
public static readonly byte[] DefaultColorAccent = [0xFF, 0x46, 0x82, 0xB4];

[Reactive]
public partial byte[] CustomAccentColor { get; set; }

[Reactive]
public partial bool AllowAgentToManageWorks { get; set; }

/// <summary>
/// Rewrites the tutorial folder with no confirmation, unlike RebuildTutorialsCommand, which asks
/// first.
/// </summary>
private readonly ReactiveCommand<Unit, Unit> verifyTutorialsCommand = null;
/// <summary>
/// Set once the first theme push has happened, so the constructor sends the stored theme,
/// transparency and accent only once; SetThemeAsync also sets it.
/// </summary>
private bool isInitialSetTheme = false;

[Reactive]
public partial bool IsTitlePage { get; set; }

[Reactive]
public partial string? LastFolderOpened { get; set; }

/// <summary>
/// Each run of KeyboardShortcutsCommand emits one Unit; outside code sees it only as the read-only
/// observable below.
/// </summary>
private readonly Subject<Unit> keyboardShortcutsRequests = new();
public IObservable<Unit> KeyboardShortcutsRequests => keyboardShortcutsRequests;

/// <summary>
/// Normalised update mode captured when settings were loaded; the restart notice compares each
/// later choice against it.
/// </summary>
private int appUpdateModeAtStart;

/// <summary>
/// Theme indexes waiting for SetThemeAsync; each call increments the counter before awaiting, so a
/// slower earlier request sees a larger counter and returns without touching Pool. Example:
/// requests 1 and 2 overlap, request 1 finishes last, finds 2 and stops.
/// </summary>
private readonly Subject<int> themeRequests = new();
private int themeRequestSequence = 0;

/// <summary>
/// Indexed by AppPaneMenuModel in SetInitialValues and matched by upper-cased name in
/// ReactiveCreate, so order and spelling must stay in step with that enum and switch.
/// </summary>
public string[] PaneMenuList { get; } = ["Auto", "Left", "Top", "Left Compact", "Left Minimal"];
public string[] ThemeList { get; } = ["System", "Light", "Dark", "High Contrast"];
/// <summary>
/// The selected index is cast to AppUpdateMode, so entries follow that enum's order.
/// </summary>
public string[] AppUpdateModeList { get; } =
["Always", "Ask before", "Never"];
[Reactive]
public partial int AppUpdateModeIndex { get; set; }

/// <summary>
/// The true default holds only until UpdatePropertiesAfterLoadXML copies the stored value; each of
/// the five Telchar flags is mirrored to ToXML and to Pool on change.
/// </summary>
[Reactive]
public partial bool IsTelcharAllowEditModel { get; set; } = true;

[Reactive]
public partial bool IsTelcharProcessPreferredOrientation { get; set; } = true;

[Reactive]
public partial bool IsTelcharRunFinalMarathon { get; set; } = true;

[Reactive]
public partial bool IsTelcharEnforcePhysicalDisplacement { get; set; } = true;

[Reactive]
public partial bool IsTelcharConvertUisoToUanis { get; set; } = true;

/// <summary>
/// Each change goes to ToXML and to the IExceptionServices registered in the container.
/// </summary>
[Reactive]
public partial bool IsTelemetryEnabled { get; set; } = true;
[Reactive]
public partial bool CodDownloadOffered { get; set; }
[Reactive]
public partial bool PreviewUseInModel { get; set; } = true;
[Reactive]
public partial bool PreviewAddPhaseToModel { get; set; } = true;
[Reactive]
public partial bool PreviewApplyToModel { get; set; } = true;
[Reactive]
public partial bool FollowAssistant { get; set; }

/// <summary>
/// Set by the update mode subscription and by ResetSettingsAsync when no restart is possible;
/// DismissRestartNoticeCommand clears it.
/// </summary>
[Reactive]
public partial string? RestartNotice { get; private set; }

public ReactiveCommand<Unit, Unit> KeyboardShortcutsCommand { get; }

// Restart is only offered when a process control is registered.
public bool CanRestartNow => processControl is not null;

public ReactiveCommand<Unit, Unit> ResetSettingsCommand { get; }
public ReactiveCommand<Unit, Unit> RebuildTutorialsCommand { get; }
public ReactiveCommand<Unit, Unit> RestartNowCommand { get; }
public ReactiveCommand<Unit, Unit> DismissRestartNoticeCommand { get; }
private readonly IProcessControlService? processControl;
private readonly Action? closeSessionBeforeRestart;

/// <summary>
/// Resolves on every read, so it reflects whether an IUpdateService is registered at that moment.
/// </summary>
public bool ShowAppUpdateSettings => Locator.ConstantContainer.Resolve<IUpdateService>() is not null;

public bool ShowColorsGrid => false;
public bool CanSystemColor => true;
public bool CanTransparency => (OS == 0 && OSVersion >= WindowsVersion.Mojave) || true;

public ReactiveCommand<Unit, Unit> DefaultColorCommand { get; }
/// <summary>
/// Assigning CustomAccentColor triggers the subscription that stores and applies the accent.
/// </summary>
private void DefaultColorCommand_Executed() => CustomAccentColor = DefaultColorAccent;
public ReactiveCommand<Unit, Unit> ResetConfigCommand { get; }
public ReactiveCommand<Unit, Unit> InstallAgentCommand { get; }
/// <summary>
/// Only tutorials is required. Process control and agent setup may stay null: the first disables
/// restart, the second makes the install command report a warning.
/// </summary>
public SettingsViewModel(
IManualAndTutorialSync tutorials,
IThemeChanger? themeChanger = null,
IFileServices? fileServices = null,
IDialogService dialog = null,
IGOSNotification notification = null,
IExceptionServices exceptionServices = null,
ICopyTextClipboard textClipboard = null,
IEnvironmentService? environment = null,
IUserPathsService? userPaths = null,
IAgentSetupLauncher? agentSetup = null,
IProcessControlService? processControl = null,
Action? closeSessionBeforeRestart = null) : base(dialog, notification, exceptionServices, textClipboard)
{
this.closeSessionBeforeRestart = closeSessionBeforeRestart;

this.tutorials = tutorials ?? throw new ArgumentNullException(nameof(tutorials));
// A null result is kept; CanRestartNow, RestartNowCommand, RestartNow and ResetSettingsAsync all
// branch on it.
this.processControl = processControl ?? Locator.ConstantContainer.Resolve<IProcessControlService>();
_fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>()
?? throw new ArgumentNullException(nameof(fileServices));
_themeChanger = themeChanger ?? Locator.ConstantContainer.Resolve<IThemeChanger>()
?? throw new ArgumentNullException(nameof(themeChanger));
_environment = environment ?? Locator.ConstantContainer.Resolve<IEnvironmentService>()
?? throw new ArgumentNullException(nameof(environment));
_userPaths = userPaths ?? Locator.ConstantContainer.Resolve<IUserPathsService>()
?? throw new ArgumentNullException(nameof(userPaths));

// Later system accent changes reach Pool through SystemColorUpdate.
_themeChanger.SubscribeSystemColorUpdate(SystemColorUpdate);

// The default color command is enabled only while IsCustomAccent is true.
var canDefaultColor = this.WhenAnyValue( x => x.IsCustomAccent).Select(x => x);
DefaultColorCommand = ReactiveCommand.Create(DefaultColorCommand_Executed, canDefaultColor);
ResetConfigCommand = ReactiveCommand.Create(ResetConfig);
// Subscribing to ThrownExceptions keeps a failing ResetConfig from surfacing as an unhandled
// command error.
ResetConfigCommand.ThrownExceptions.Subscribe(ex=> { });

verifyTutorialsCommand = TrackCommand(ReactiveCommand.CreateFromTask(
() => this.tutorials.TutorialFolderVerifyAsync(rewrite: true)));

this.ResetSettingsCommand = TrackCommand(ReactiveCommand.CreateFromTask(this.ResetSettingsAsync));
this.RebuildTutorialsCommand = TrackCommand(ReactiveCommand.CreateFromTask(this.RebuildTutorialsAsync));
// Can-execute is fixed at construction from whether process control was found and never changes
// afterwards.
this.RestartNowCommand = TrackCommand(ReactiveCommand.Create(this.RestartNow, Observable.Return(this.processControl is not null)));
this.DismissRestartNoticeCommand = TrackCommand(ReactiveCommand.Create(() => { RestartNotice = null; }));
this.KeyboardShortcutsCommand = TrackCommand(ReactiveCommand.Create(() => keyboardShortcutsRequests.OnNext(Unit.Default)));

this.agentSetup = agentSetup ?? Locator.ConstantContainer.Resolve<IAgentSetupLauncher>();
ObserveAppStateModeDev();
// Agent installation can run only while ModeDev is true.
this.InstallAgentCommand = TrackCommand(ReactiveCommand.CreateFromTask(
    InstallAgentAsync, this.WhenAnyValue(x => x.ModeDev)));

// Order matters: ApplyEnvironment sets OS, which ManagerUserFolder checks before creating the
// control folder, and ManagerUserFolder calls ToXML.SetFolder before UpdatePropertiesAfterLoadXML
// copies ToXML values into properties.
ApplyEnvironment();
ManagerUserFolder();
UpdatePropertiesAfterLoadXML();
VerifyBrivirelChangeVersion();

// The first theme goes through themeRequests, the same path later changes take, while transparency
// and accent are sent straight from the stored values.
if (!isInitialSetTheme)
{
themeRequests.OnNext(ToXML!.ThemeIndex);
_themeChanger?.SetTransparency(ToXML.IsTransparent
, ToXML.IsAllTransparent, ConvertThemeToChar(ToXML.ThemeIndex));

_themeChanger?.SetAccentColor(ToXML.IsCustomAccent ? ToXML.CustomAccent : null);

isInitialSetTheme = true;
}

SeedSystemColors();

// A null stored accent, or one of any length but four bytes, is replaced by the default in both
// the property and ToXML. Example: a stored three-byte array gives CustomAccentColor =
// DefaultColorAccent.
if (ToXML!.CustomAccent?.Length == 4)
CustomAccentColor = ToXML!.CustomAccent;
else
{
CustomAccentColor = DefaultColorAccent;
ToXML!.CustomAccent = DefaultColorAccent;
}

// Auto-enable custom accent on platforms other than Windows.
if (!ToXML!.IsCustomAccent && OS != 0)
ToXML!.IsCustomAccent = true;
}

/// <summary>
/// Indexes outside 0 to 3 give a space character.
/// </summary>
private char ConvertThemeToChar(int ind) => ind switch
{ 0 => 'S', 1 => 'L', 2 => 'D', 3 => 'H', _ => ' ' };

/// <summary>
/// Warns and returns when no launcher exists or the agent is not installed. Otherwise it runs setup
/// with the library folder and the AllowAgentToManageWorks flag, then posts one notification for
/// the outcome: cancelled, failed to start, exit code 0, or any other exit code.
/// </summary>
private async Task InstallAgentAsync(CancellationToken cancellationToken)
{
if (agentSetup == null || !agentSetup.IsInstalled)
{
// The fallback path only appears in the message; nothing is launched from it.
var path = agentSetup?.ExecutablePath ?? @"%LOCALAPPDATA%\PelreniaAgentDev\PelreniaAgent.exe";
AddNotification(GOSMessageType.Warning,
$"The Pelrenia agent is not published. Run: dotnet publish Pelrenia/src/Agent/PelreniaAgent/PelreniaAgent.csproj -p:PublishProfile=agentlocal (expected at {path}).");
return;
}

AddNotification(GOSMessageType.Pending, "Agent setup started in a console window. Answer its questions there.");

// Without an app state or library folder, an empty string is sent as the folder.
var outcome = await agentSetup.RunSetupAsync(
    new AgentSetupRequest(AppState?.FolderLibrary ?? string.Empty, AllowAgentToManageWorks),
    cancellationToken);

if (outcome.Cancelled)
    AddNotification(GOSMessageType.Warning, "Agent setup was cancelled.");
else if (!outcome.Started)
    AddNotification(GOSMessageType.Error, $"Agent setup could not start: {outcome.Failure} Command: {outcome.CommandLine}");
else if (outcome.ExitCode == 0)
    AddNotification(GOSMessageType.Success,
        "Agent setup finished. Restart Claude Code to pick up the new registration.");
else
    AddNotification(GOSMessageType.Error, $"Agent setup exited with code {outcome.ExitCode}. Command: {outcome.CommandLine}");
}

/// <summary>
/// Registers the new pool as IAppState, so components resolving IAppState from the container get
/// this same instance; ToXML starts with the Left Compact pane entry and the Automatic update mode.
/// </summary>
protected override void SetInitialValues()
{
Pool = new PoolBrivirel();
Locator.ConstantContainer.RegisterConstant<IAppState>(Pool);
ToXML = new SettingsToXML()
{
PaneMenuModel = PaneMenuList[(int)AppPaneMenuModel.LeftCompact],
AppUpdateModeIndex = (int)AppUpdateMode.Automatic
};
}

/// <summary>
/// Pool receives the descriptive OS version string while OSVersion keeps the enum value.
/// </summary>
private void ApplyEnvironment()
{
OS = _environment.OS;
is64x = _environment.Is64BitOperatingSystem;
Pool!.OS = OS;
OSVersion = _environment.WindowsVersion;
Pool!.OSVersion = _environment.OSVersionDescription;
// The snap flag is read only on Linux.
if (OS == 1) // Linux
{
Pool!.IsSnap = _environment.IsSnap;
}
}

/// <summary>
/// Copies each stored value into its reactive property, applies telemetry consent directly, and
/// pushes the Telchar flags to Pool when it exists.
/// </summary>
protected override void UpdatePropertiesAfterLoadXML()
{
ThemeIndex = ToXML!.ThemeIndex;
IsTransparent = ToXML!.IsTransparent;
ReduceMotion = ToXML!.ReduceMotion;
IsAllTransparent = ToXML!.IsAllTransparent;
TransparencyLevel = ToXML!.TransparencyLevel;
PaneMenuModel = ToXML!.PaneMenuModel;
IsCustomAccent = ToXML!.IsCustomAccent;
CustomAccent = ToXML!.CustomAccent;
IsTitlePage = ToXML!.IsTitlePage;
LastFolderOpened = ToXML!.LastFolderOpened;
// The normalised value is written back to ToXML and kept as the start baseline that the restart
// notice compares against.
// The baseline is set first: setting AppUpdateModeIndex fires the notice subscription, which compares
// against it.
appUpdateModeAtStart = NormalizeAppUpdateModeIndex(ToXML!.AppUpdateModeIndex);
AppUpdateModeIndex = appUpdateModeAtStart;
ToXML!.AppUpdateModeIndex = AppUpdateModeIndex;
IsTelcharAllowEditModel = ToXML!.IsTelcharAllowEditModel;
IsTelcharProcessPreferredOrientation = ToXML!.IsTelcharProcessPreferredOrientation;
IsTelcharRunFinalMarathon = ToXML!.IsTelcharRunFinalMarathon;
IsTelcharEnforcePhysicalDisplacement = ToXML!.IsTelcharEnforcePhysicalDisplacement;
IsTelcharConvertUisoToUanis = ToXML!.IsTelcharConvertUisoToUanis;
IsTelemetryEnabled = ToXML!.TelemetryEnabled;
ApplyTelemetryConsent(IsTelemetryEnabled);
CodDownloadOffered = ToXML!.CodDownloadOffered;
PreviewUseInModel = ToXML!.PreviewUseInModel;
PreviewAddPhaseToModel = ToXML!.PreviewAddPhaseToModel;
PreviewApplyToModel = ToXML!.PreviewApplyToModel;
FollowAssistant = ToXML!.FollowAssistant;

// Pool may be null here, so the copy is guarded, as in the Telchar subscriptions of
// ReactiveCreate.
if (Pool is not null)
{
Pool!.IsTelcharAllowEditModel = IsTelcharAllowEditModel;
Pool!.IsTelcharProcessPreferredOrientation = IsTelcharProcessPreferredOrientation;
Pool!.IsTelcharRunFinalMarathon = IsTelcharRunFinalMarathon;
Pool!.IsTelcharEnforcePhysicalDisplacement = IsTelcharEnforcePhysicalDisplacement;
Pool!.IsTelcharConvertUisoToUanis = IsTelcharConvertUisoToUanis;
}
}

/// <summary>
/// Does nothing when no IExceptionServices is registered.
/// </summary>
private static void ApplyTelemetryConsent(bool enabled)
{
var services = Locator.ConstantContainer.Resolve<IExceptionServices>();
if (services is not null)
services.TelemetryEnabled = enabled;
}

/// <summary>
/// Each property observable skips the value WhenAnyValue emits on subscription, so only real
/// changes are written to ToXML instead of rewriting the store with what it already holds.
/// </summary>
protected override void ReactiveCreate()
{
var themeObservable = this.WhenAnyValue(x => x.ThemeIndex).Skip(1);
var transparencyObservable = this.WhenAnyValue(x => x.IsTransparent).Skip(1);
var allTransparencyObservable = this.WhenAnyValue(x => x.IsAllTransparent).Skip(1);
var transparencyLevelObservable = this.WhenAnyValue(x => x.TransparencyLevel).Skip(1);
var panelObservable = this.WhenAnyValue(x => x.PaneMenuModel).Skip(1);
var customAccentObservable = this.WhenAnyValue(x => x.IsCustomAccent).Skip(1);
var customAccentColorObservable = this.WhenAnyValue(x => x.CustomAccent).Skip(1);
var reduceMotionObservable = this.WhenAnyValue(x => x.ReduceMotion).Skip(1);
var titlePageObservable = this.WhenAnyValue(x => x.IsTitlePage).Skip(1);
var lastFolderOpenedObservable = this.WhenAnyValue(x => x.LastFolderOpened).Skip(1);
var appUpdateModeObservable = this.WhenAnyValue(x => x.AppUpdateModeIndex).Skip(1);
var telcharAllowEditModelObservable = this.WhenAnyValue(x => x.IsTelcharAllowEditModel).Skip(1);
var telcharProcessPreferredOrientationObservable = this.WhenAnyValue(x => x.IsTelcharProcessPreferredOrientation).Skip(1);
var telcharRunFinalMarathonObservable = this.WhenAnyValue(x => x.IsTelcharRunFinalMarathon).Skip(1);
var telcharEnforcePhysicalDisplacementObservable = this.WhenAnyValue(x => x.IsTelcharEnforcePhysicalDisplacement).Skip(1);
var telcharConvertUisoToUanisObservable = this.WhenAnyValue(x => x.IsTelcharConvertUisoToUanis).Skip(1);
var telemetryEnabledObservable = this.WhenAnyValue(x => x.IsTelemetryEnabled).Skip(1);
var codDownloadOfferedObservable = this.WhenAnyValue(x => x.CodDownloadOffered).Skip(1);
var previewUseInModelObservable = this.WhenAnyValue(x => x.PreviewUseInModel).Skip(1);
var previewAddPhaseToModelObservable = this.WhenAnyValue(x => x.PreviewAddPhaseToModel).Skip(1);
var previewApplyToModelObservable = this.WhenAnyValue(x => x.PreviewApplyToModel).Skip(1);
var followAssistantObservable = this.WhenAnyValue(x => x.FollowAssistant).Skip(1);

themeObservable.Subscribe(x =>
{
ToXML!.ThemeIndex = x;
});

transparencyObservable.Subscribe(x =>
{
ToXML!.IsTransparent = x;
});

allTransparencyObservable.Subscribe(x =>
{
ToXML!.IsAllTransparent = x;
});

transparencyLevelObservable.Subscribe(x =>
{
ToXML!.TransparencyLevel = x;
});

panelObservable.Subscribe(x =>
{
ToXML!.PaneMenuModel = x;
});

customAccentObservable.Subscribe(x =>
{
ToXML!.IsCustomAccent = x;
});

customAccentColorObservable.Subscribe(x =>
{
ToXML!.CustomAccent = x;
});

reduceMotionObservable.Subscribe(x =>
{
ToXML!.ReduceMotion = x;
// Push the new motion preference to the registered motion service.
var motionService = Locator.ConstantContainer.Resolve<IMotionPreferenceService>();
// With no motion service registered, the change is only saved.
motionService?.ApplyUserPreference(x);
});

titlePageObservable.Subscribe(x =>
{
ToXML!.IsTitlePage = x;
});

lastFolderOpenedObservable.Subscribe(x =>
{
ToXML!.LastFolderOpened = x;
});

// Normalises the stored index and compares it with the start value. Example: loading Automatic,
// then picking another mode, passes the list with the App update entry; picking Automatic again
// passes an empty list.
appUpdateModeObservable.Subscribe(x =>
{
ToXML!.AppUpdateModeIndex = NormalizeAppUpdateModeIndex(x);
RestartNotice = SettingsRestartPolicy.NoticeFor(NormalizeAppUpdateModeIndex(x) != appUpdateModeAtStart ?
["App update"] : []);
});

// Mirrored to Pool as well so readers of the shared app state see the new flag without a reload.
telcharAllowEditModelObservable.Subscribe(x =>
{
ToXML!.IsTelcharAllowEditModel = x;
if (Pool is not null)
Pool!.IsTelcharAllowEditModel = x;
});

telcharProcessPreferredOrientationObservable.Subscribe(x =>
{
ToXML!.IsTelcharProcessPreferredOrientation = x;
if (Pool is not null)
Pool!.IsTelcharProcessPreferredOrientation = x;
});

telcharRunFinalMarathonObservable.Subscribe(x =>
{
ToXML!.IsTelcharRunFinalMarathon = x;
if (Pool is not null)
Pool!.IsTelcharRunFinalMarathon = x;
});

telcharEnforcePhysicalDisplacementObservable.Subscribe(x =>
{
ToXML!.IsTelcharEnforcePhysicalDisplacement = x;
if (Pool is not null)
Pool!.IsTelcharEnforcePhysicalDisplacement = x;
});

telcharConvertUisoToUanisObservable.Subscribe(x =>
{
ToXML!.IsTelcharConvertUisoToUanis = x;
if (Pool is not null)
Pool!.IsTelcharConvertUisoToUanis = x;
});

telemetryEnabledObservable.Subscribe(x =>
{
ToXML!.TelemetryEnabled = x;
ApplyTelemetryConsent(x);
});

codDownloadOfferedObservable.Subscribe(x =>
{
ToXML!.CodDownloadOffered = x;
});

previewUseInModelObservable.Subscribe(x => { ToXML!.PreviewUseInModel = x; });
previewAddPhaseToModelObservable.Subscribe(x => { ToXML!.PreviewAddPhaseToModel = x; });
previewApplyToModelObservable.Subscribe(x => { ToXML!.PreviewApplyToModel = x; });
followAssistantObservable.Subscribe(x => { ToXML!.FollowAssistant = x; });

// Turns the pane menu name into the AppPaneMenuModel number behind PaneMenuModelEnum. "Left
// Compact" becomes "LEFT COMPACT" and maps to LeftCompact; null or an unknown name maps to Auto.
// Because of Skip(1), the helper keeps its initial value until the pane menu first changes.
this.WhenAnyValue(x => x.PaneMenuModel)
.Skip(1)
.Select(x => x?.ToUpper() switch
{
"AUTO" => (int)AppPaneMenuModel.Auto,
"LEFT" => (int)AppPaneMenuModel.Left,
"TOP" => (int)AppPaneMenuModel.Top,
"LEFT COMPACT" => (int)AppPaneMenuModel.LeftCompact,
"LEFT MINIMAL" => (int)AppPaneMenuModel.LeftMinimal,
_ => (int)AppPaneMenuModel.Auto
})
.ToProperty(this, x => x.PaneMenuModelEnum, out paneMenuModelEnum);

// Runs only while InteractionInvoke is set. Stores the new accent if the stored one is null, not
// four bytes, or differs in any byte. The comparison indexes four bytes of the new array, so it
// expects at least four.
this.WhenAnyValue(x => x.CustomAccentColor)
.Skip(1)
.Where(_ => InteractionInvoke != null)
.Subscribe(x =>
{
// Persist the chosen accent so it round-trips across restart.
var changed = false;
if (ToXML!.CustomAccent == null || ToXML!.CustomAccent.Length != 4)
changed = true;
else if (x[0] != ToXML!.CustomAccent[0] || x[1] != ToXML!.CustomAccent[1]
|| x[2] != ToXML!.CustomAccent[2] || x[3] != ToXML!.CustomAccent[3])
changed = true;
if (changed)
ToXML!.CustomAccent = x;

// Only push to ThemeChanger when custom accent is actually on.
if (ToXML!.IsCustomAccent)
_themeChanger!.SetAccentColor(ToXML!.CustomAccent);
});

// Also gated on InteractionInvoke, like the accent color subscription.
this.WhenAnyValue(x => x.IsCustomAccent)
.Skip(1)
.Where(_ => InteractionInvoke != null)
.Subscribe(x =>
{
// When turning off, pass null so ThemeChanger falls back to the system accent.
_themeChanger.SetAccentColor(x ? ToXML!.CustomAccent : null);
});

// Every theme index pushed into themeRequests reaches SetThemeAsync, whose sequence check discards
// overtaken requests.
RUIDisposables.Add(SubscribeAsyncSwitch(themeRequests, SetThemeAsync));

// Theme changes are queued only when both Pool and the theme changer exist.
themeObservable
.Where(_ => Pool != null)
.Where(_ => _themeChanger != null)
.Subscribe(x => themeRequests.OnNext(x));

// Opacity must reach the theme even when ThemeIndex does not change with it.
this.WhenAnyValue(x => x.IsTransparent, x => x.IsAllTransparent)
.Skip(1)
.Where(_ => _themeChanger != null)
.Subscribe(x =>
_themeChanger?.SetTransparency(x.Property1, x.Property2, ConvertThemeToChar(ToXML!.ThemeIndex)));

// An empty or missing folder is replaced by the default before storing, and nothing is stored
// until ToXML has a file.
this.WhenAnyValue(x => x.Pool!.LastFolderOpened)
.Skip(1)
.Subscribe(x =>
{
var lastFolderOpened = x;
if (string.IsNullOrWhiteSpace(lastFolderOpened) || !Directory.Exists(lastFolderOpened))
lastFolderOpened = GetDefaultLastFolderOpened();
// Only update when XML is actually loaded.
if (ToXML?.HasFile == true)
ToXML.LastFolderOpened = lastFolderOpened;
});
}

/// <summary>
/// Copies the system accent and its six lighter and darker shades into Pool when Pool has none yet
/// or any of the first four bytes differ. IsColorSystemChanged is flipped rather than set, so each
/// update changes its value and notifies observers.
/// </summary>
private void SystemColorUpdate()
{
if (Pool!.SystemAccentColor is null || _themeChanger!.SystemAccentColor[0] != Pool!.SystemAccentColor[0] ||
_themeChanger.SystemAccentColor[1] != Pool!.SystemAccentColor[1] ||
_themeChanger.SystemAccentColor[2] != Pool!.SystemAccentColor[2] ||
_themeChanger.SystemAccentColor[3] != Pool!.SystemAccentColor[3])
{
Pool!.SystemAccentColor = _themeChanger.SystemAccentColor;
Pool!.SystemAccentColorLight1 = _themeChanger.SystemAccentColorLight1;
Pool!.SystemAccentColorLight2 = _themeChanger.SystemAccentColorLight2;
Pool!.SystemAccentColorLight3 = _themeChanger.SystemAccentColorLight3;
Pool!.SystemAccentColorDark1 = _themeChanger.SystemAccentColorDark1;
Pool!.SystemAccentColorDark2 = _themeChanger.SystemAccentColorDark2;
Pool!.SystemAccentColorDark3 = _themeChanger.SystemAccentColorDark3;
Pool!.IsColorSystemChanged = !Pool!.IsColorSystemChanged;
}
}

private void SeedSystemColors()
{
// Skips seeding when the theme changer has no four-byte accent, since SystemColorUpdate indexes
// four bytes.
if (_themeChanger.SystemAccentColor is { Length: 4 })
SystemColorUpdate();
}

/// <summary>
/// Stores in Pool whether the applied theme is dark, then reapplies transparency from the stored
/// settings because transparency also takes the theme character.
/// </summary>
private async Task SetThemeAsync(int ind)
{
var request = ++themeRequestSequence;
bool result = await _themeChanger.SetTheme(ConvertThemeToChar(ind));
if (request != themeRequestSequence)
return;

Pool!.IsDarkTheme = result;
await _themeChanger.SetTransparency(ToXML!.IsTransparent, ToXML!.IsAllTransparent,
ConvertThemeToChar(ToXML!.ThemeIndex));
if (!isInitialSetTheme)
isInitialSetTheme = true;
}

/// <summary>
/// Only an explicit true from the dialog continues, so a dismissed or declined dialog leaves
/// settings intact. After deleting settings it restarts if possible; otherwise it shows a notice.
/// </summary>
private async Task ResetSettingsAsync()
{
var buttons = SettingsRestartPolicy.ResetSettingsButtons;
var choice = await NamedConfirmDialog(
    "Reset every Brivirel setting to its default? Theme, layout, panel and tool options go back to the defaults. Your works, projects and the library are not changed. Brivirel will restart.",
    buttons[0], buttons[1]);
if (choice != true)
    return;

ResetConfig();
if (processControl is null)
    RestartNotice = "Settings were reset. Restart Brivirel to load the defaults.";
else
    processControl.Restart();
}

/// <summary>
/// Does nothing without process control. A supplied callback replaces ToXML.Closing instead of
/// running in addition to it.
/// </summary>
private void RestartNow()
{
if (processControl is null)
return;

// The session must be released before the process dies.
if (closeSessionBeforeRestart is not null)
    closeSessionBeforeRestart();
else
    ToXML?.Closing();
processControl.Restart();
}

/// <summary>
/// Only an explicit true from the dialog rewrites the tutorial works.
/// </summary>
private async Task RebuildTutorialsAsync()
{
    var buttons = SettingsRestartPolicy.RebuildTutorialsButtons;
    var choice = await NamedConfirmDialog(
        "Rebuild the tutorial works in the library? Changes you made to the tutorial works are lost. Your other works are not changed.",
        buttons[0], buttons[1]);
    if (choice != true)
        return;

    await tutorials.TutorialFolderVerifyAsync(rewrite: true);
}

/// <summary>
/// The control folder is created only on Windows. The work folder comes from folderuser.txt in it
/// when present, otherwise from the default user files folder under Documents, and is created if
/// missing. The folders are then registered in Pool, ToXML points at Pool's settings folder, and
/// Pool's last opened folder is chosen.
/// </summary>
private void ManagerUserFolder()
{
string control = _userPaths.ControlFolder;
string folder = control;
BrivirelStatic.FolderApplicationData = control;
if (!Directory.Exists(folder) && OS == 0)
_fileServices.Directory.CreatAllPath(folder);

string folderWork;
if (Directory.Exists(folder) && File.Exists(Path.Combine(folder, "folderuser.txt")))
{
folderWork = _fileServices.Text.ReadTXT(Path.Combine(folder, "folderuser.txt"));
}
else
{
var documents = _userPaths.GetDocumentsFolder();
if (!Directory.Exists(documents))
_fileServices.Directory.CreatAllPath(documents);

folderWork = _userPaths.GetDefaultUserFilesFolder(documents);
}

if (!Directory.Exists(folderWork))
_fileServices.Directory.CreatAllPath(folderWork);

Pool!.SetControlFolder(folder);
Pool!.SetAppData(control);
Pool!.SetFolderUser(folderWork);
ToXML!.SetFolder(Pool!.FolderSettings);

// A stored last folder that is blank or no longer exists falls back to the default.
if (string.IsNullOrWhiteSpace(ToXML!.LastFolderOpened) || !Directory.Exists(ToXML!.LastFolderOpened))
Pool!.LastFolderOpened = GetDefaultLastFolderOpened();
else
Pool!.LastFolderOpened = ToXML!.LastFolderOpened;
}

/// <summary>
/// Asks the user-paths service for a folder based on Pool's current last folder and user folder.
/// </summary>
private string GetDefaultLastFolderOpened()
{
string lastFolderOpened = _userPaths.ResolveLastFolderOpened(Pool?.LastFolderOpened, Pool?.FolderUser);
_ = Pool!.IsSnap;
return lastFolderOpened;
}

/// <summary>
/// Records the app version and the version of the assembly holding Interpreter in Pool. Marks a new
/// version and rewrites the file when the file is missing or holds a different version. An
/// unparsable file leaves version null, which also differs from the app version.
/// </summary>
private void VerifyBrivirelChangeVersion()
{
Pool!.BrivirelVersion = _environment.AppVersion;

var assembly = typeof(global::Pelrenia.Interpreter.Interpreter).Assembly;
var name = assembly.GetName();
Pool!.PelreniaVersion = name.Version;

var pathVer = Pool!.FileVersionVerification;
if (File.Exists(pathVer))
{
System.Version.TryParse(_fileServices.Text.ReadTXT(pathVer), out var version);
if (version != Pool!.BrivirelVersion)
{
_fileServices.Text.WriteTXT(pathVer, Pool!.BrivirelVersion.ToString());
Pool!.IsNewBrivirelVersion = true;
}
}
else
{
Pool!.IsNewBrivirelVersion = true;
_fileServices.Text.WriteTXT(pathVer, Pool!.BrivirelVersion.ToString());
}
}

/// <summary>
/// Normalises again, so callers get a valid enum value even if AppUpdateModeIndex was set out of
/// range.
/// </summary>
public AppUpdateMode GetAppUpdateMode() => (AppUpdateMode)NormalizeAppUpdateModeIndex(AppUpdateModeIndex);

private int NormalizeAppUpdateModeIndex(int value)
{
// Any index outside Automatic..NoUpdates, such as a corrupt saved value of 7 or -1, falls back to Always.
if (value is < (int)AppUpdateMode.Automatic or > (int)AppUpdateMode.NoUpdates)
return (int)AppUpdateMode.Automatic;
return value;
}

private ObservableAsPropertyHelper<int> paneMenuModelEnum = ObservableAsPropertyHelper<int>.Default();
public int PaneMenuModelEnum => paneMenuModelEnum.Value;

/// <summary>
/// Deletes the settings folder with its contents, then recreates it empty. Failures while clearing
/// attributes are ignored. IOException or UnauthorizedAccessException leads to a retry:
/// attemptsLeft goes 3 to 2, then 2 to 1 with a 150 ms pause each time, and the third failure, like
/// any other exception type, propagates.
/// </summary>
private void ResetConfig()
{
if (Directory.Exists(FolderSettings))
{
// Clear read-only attributes first so the bulk delete does not stop on a read-only file.
try { _fileServices.Directory.SetAttributesNormal(FolderSettings); }
catch { }
// Retry the delete a few times on transient locks.
int attemptsLeft = 3;
while (true)
{
try { Directory.Delete(FolderSettings, true); break; }
catch (Exception ex)
when ((ex is IOException || ex is UnauthorizedAccessException) && --attemptsLeft > 0)
{
Thread.Sleep(150);
}
}
}
if (!Directory.Exists(FolderSettings))
Directory.CreateDirectory(FolderSettings);
}
}
