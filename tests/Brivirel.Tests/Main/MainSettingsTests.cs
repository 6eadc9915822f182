/*
 * Checks that settings written by one SettingsViewModel when it closes are read back by a second
 * view model built over the same temporary home folder. Settings builds each view model from a
 * fake environment that points every folder into that home, inert proxies for the theme changer
 * and the agent setup, and a tutorial sync that does nothing. Answering is a DispatchProxy that
 * sends every interface call to its replaceable Answer delegate. This lets an interface be stubbed
 * by matching on the called member's name.
 */
using System.Reflection;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Basic;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Main;

namespace Brivirel.Tests.Main;

public class MainSettingsTests : IClassFixture<MainFixture>, IClassFixture<ViewModelServices>
{
    [Fact]
    public void SettingsAreSavedAndReadBackAtTheNextStart()
    {
        string home = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        // The first start finds no saved file, so the update mode is the default, Automatic.
        var first = Settings(home);
        Assert.Equal(AppUpdateMode.Automatic, first.GetAppUpdateMode());
        first.ThemeIndex = 2;
        first.AppUpdateModeIndex = (int)AppUpdateMode.NoUpdates;
        first.IsTelcharRunFinalMarathon = false;
        // Closing is the step that saves; the second view model below can only see these values if
        // the save happened here.
        first.IsClosing();

        var next = Settings(home);
        Assert.Equal(2, next.ThemeIndex);
        Assert.Equal(AppUpdateMode.NoUpdates, next.GetAppUpdateMode());
        // The saved mode is the start value: no "restart to apply" notice at the next start.
        Assert.Null(next.RestartNotice);
        Assert.False(next.IsTelcharRunFinalMarathon);
        // The path follows from the fake environment: ApplicationData maps to home/AppData, and
        // the settings land under Brivirel/Settings there.
        Assert.True(File.Exists(Path.Combine(home, "AppData", "Brivirel", "Settings", "Settings.xml")));
    }

    private static SettingsViewModel Settings(string home) =>
        new(new NoTutorials(), themeChanger: Inert<IThemeChanger>(), fileServices: new FileServices(),
            environment: Environment(home), userPaths: new UserPathsService(Environment(home)), agentSetup: Inert<IAgentSetupLauncher>());

    private static IEnvironmentService Environment(string home)
    {
        // Property getters reach Invoke under their accessor names (get_AppVersion and so on).
        // GetFolderPath returns home/AppData only for ApplicationData and home/Documents for every
        // other folder. GetEnvironmentVariable returns home whatever name is asked. Any other
        // member gets its return type's default, so unlisted value-type members still return a
        // value instead of null.
        var environment = DispatchProxy.Create<IEnvironmentService, Answering>();
        ((Answering)(object)environment).Answer = (m, args) => m.Name switch
        {
            "get_AppVersion" => new Version(1, 0),
            "get_OS" => (sbyte)1,
            "get_OSVersionDescription" => "test",
            "GetFolderPath" => (System.Environment.SpecialFolder)args![0]! == System.Environment.SpecialFolder.ApplicationData
                ? Path.Combine(home, "AppData") : Path.Combine(home, "Documents"),
            "GetEnvironmentVariable" => home,
            "get_UserName" => "tester",
            "get_BaseDirectory" => AppContext.BaseDirectory,
            _ => m.ReturnType.IsValueType ? Activator.CreateInstance(m.ReturnType) : null,
        };
        return environment;
    }

    /// <summary>
    /// Task&lt;bool&gt; members answer false and Task members complete at once. Value-type returns
    /// get their default. Void is excluded because typeof(void) counts as a value type and
    /// Activator cannot create it, so void and reference returns get null.
    /// </summary>
    private static T Inert<T>() where T : class
    {
        var proxy = DispatchProxy.Create<T, Answering>();
        ((Answering)(object)proxy).Answer = (m, _) => m.ReturnType == typeof(Task<bool>) ? Task.FromResult(false)
            : m.ReturnType == typeof(Task) ? Task.CompletedTask
            : m.ReturnType.IsValueType && m.ReturnType != typeof(void) ? Activator.CreateInstance(m.ReturnType) : null;
        return proxy;
    }

    public class Answering : DispatchProxy
    {
        /// <summary>
        /// Answers null to every call until a test replaces it.
        /// </summary>
        public Func<MethodInfo, object?[]?, object?> Answer = (_, _) => null;
        protected override object? Invoke(MethodInfo? method, object?[]? args) => Answer(method!, args);
    }

    /// <summary>
    /// Both sync steps complete at once, so the settings view model never waits on manual or
    /// tutorial files.
    /// </summary>
    private sealed class NoTutorials : IManualAndTutorialSync
    {
        public Task ProcessManualFilesAsync() => Task.CompletedTask;
        public Task TutorialFolderVerifyAsync(bool rewrite) => Task.CompletedTask;
    }
}
