namespace Brivirel.Models.Basic;

/// <summary>
/// The result of a setup run: whether it started, its exit code, the command line,
/// any failure message and whether it was cancelled.
/// </summary>
public sealed record AgentSetupOutcome(
    bool Started,
    int? ExitCode,
    string CommandLine,
    string? Failure,
    bool Cancelled = false);
