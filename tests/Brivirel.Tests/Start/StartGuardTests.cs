using Brivirel.Services;

namespace Brivirel.Tests.Start;

public class StartGuardTests
{
    // Program.Main returns when the guard is not acquired: a second launch only signals the first.
    [Fact]
    public void ASecondInstanceIsRefusedUntilTheFirstEnds()
    {
        string name = "Brivirel_Test_" + Guid.NewGuid().ToString("N");
        using var first = new SingleInstanceGuard(name);
        Assert.True(first.TryAcquire());
        Assert.False(new SingleInstanceGuard(name).TryAcquire());
    }

    // What fails before the window exists is written to a file the user can send.
    [Fact]
    public void TheStartUpExceptionLogWritesTheExceptionToAFile()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var log = new StartupExceptionLog(folder, new DateTime(2026, 12, 14, 1, 2, 3), 42);
        string? file = log.Write(new InvalidOperationException("no window"), "Program.Main: BuildAvaloniaApp");
        Assert.NotNull(file);
        string text = File.ReadAllText(file!);
        Assert.Contains("no window", text);
        Assert.Contains("Program.Main: BuildAvaloniaApp", text);
    }
}
