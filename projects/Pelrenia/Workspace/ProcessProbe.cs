namespace Pelrenia.Workspace;

/// <summary>What a single look at a pid found: whether it is alive, and when it started if knowable.</summary>
/// <param name="Alive">Whether a process with that pid exists right now.</param>
/// <param name="StartUtc">The process's start instant in UTC, or null when it could not be read (ACLs, races, non-process handle).</param>
public readonly record struct ProcessProbe(bool Alive, DateTime? StartUtc);
