/*
 * Turns an AgentSetupRequest into arguments for the agent setup executable, starts it in a visible
 * console window and waits for it to exit. Every path ends in an AgentSetupOutcome, and none
 * throws except on a null request. That outcome says whether the process started and gives the
 * exit code and a printable command line. It also holds an error message and a final flag that is
 * set on cancellation or when the console is closed.
 */
using System.ComponentModel;
using System.Diagnostics;
using Brivirel.Models.Basic;

namespace Brivirel.Services;

/// <summary>
/// Starts the agent setup executable with the requested options and maps its exit code to a setup outcome.
/// </summary>
public sealed class AppAgentSetupLauncher : IAgentSetupLauncher
{
    // Documented Windows status for console window closure before graceful handling can complete.
    internal const int ConsoleClosedExitCode = unchecked((int)0xC000013A);

    /// <summary>
    /// The default executable sits in the local application data folder under PelreniaAgentDev.
    /// </summary>
    public AppAgentSetupLauncher()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelreniaAgentDev", "PelreniaAgent.exe")) { }

    internal AppAgentSetupLauncher(string executablePath) => ExecutablePath = executablePath;

    public string ExecutablePath { get; }
    public bool IsInstalled => File.Exists(ExecutablePath);

    public async Task<AgentSetupOutcome> RunSetupAsync(AgentSetupRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        ProcessStartInfo start = new(ExecutablePath)
        {
            UseShellExecute = false,
            CreateNoWindow = false
        };
        foreach (string argument in Arguments(request)) start.ArgumentList.Add(argument);
        // This string is only for reporting; Quote wraps just arguments containing a space, so a
        // library folder "C:\My Works" shows as "C:\My Works" in quotes.
        string commandLine = "\"" + ExecutablePath + "\" " + string.Join(' ', start.ArgumentList.Select(Quote));

        Process? process;
        try
        {
            process = Process.Start(start);
        }
        catch (Win32Exception ex)
        {
            // If the process cannot be started, the outcome is not started and carries the
            // exception message.
            return new(false, null, commandLine, ex.Message, false);
        }
        catch (InvalidOperationException ex)
        {
            return new(false, null, commandLine, ex.Message, false);
        }
        if (process is null) return new(false, null, commandLine, "The process did not start.", false);

        using (process)
        {
            try
            {
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation stops only the wait, not the process, and it is reported as started
                // with no exit code and the final flag set.
                return new(true, null, commandLine, null, true);
            }
            int exitCode = process.ExitCode;
            // The final flag is true only for the console-closed status, so closing the window
            // counts like cancelling.
            return new AgentSetupOutcome(true, exitCode, commandLine, null, exitCode == ConsoleClosedExitCode);
        }
    }

    /// <summary>
    /// The order is fixed; for example, a denied request yields --agent-setup, --library, the
    /// folder, --deny-manage-works, --pause.
    /// </summary>
    internal static string[] Arguments(AgentSetupRequest request)
        => ["--agent-setup", "--library", request.LibraryFolder,
            request.AllowManageWorks ? "--allow-manage-works" : "--deny-manage-works", "--pause"];

    private static string Quote(string argument)
        => argument.Contains(' ', StringComparison.Ordinal) ? "\"" + argument + "\"" : argument;
}
