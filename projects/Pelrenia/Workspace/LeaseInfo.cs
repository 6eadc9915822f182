namespace Pelrenia.Workspace;

/// <summary>Who holds a work directory's lease.</summary>
/// <param name="Pid">The holding process's id.</param>
/// <param name="Owner">The holder's self-description, e.g. <c>dorraria-daemon/1.0.0</c>.</param>
/// <param name="AcquiredUtc">When the lease was written, in UTC.</param>
/// <param name="ProcessStartUtc">
/// When the holding process started, in UTC, or null when it could not be determined at acquisition.
/// Staleness is judged by pid alone when this is null, and by both pid and start instant otherwise — the
/// pair, never the pid, is the holder's identity.
/// </param>
public sealed record LeaseInfo(int Pid, string Owner, DateTime AcquiredUtc, DateTime? ProcessStartUtc);
