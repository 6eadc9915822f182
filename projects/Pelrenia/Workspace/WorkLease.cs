using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;

namespace Pelrenia.Workspace;

/// <summary>
/// <see cref="IWorkLease"/> over the daemon's own sidecar file,
/// <c>&lt;work&gt;/.pelrenia-agent/lease.json</c>.
///
/// <para>
/// The reservation *is* the file: a lease exists exactly when the file does, and is contended the way
/// any file is — two acquirers race on <see cref="FileMode.CreateNew"/>. A short-lived exclusion file
/// beside it serialises each acquisition's inspect-and-publish. It is taken inside the daemon's own
/// sidecar, so taking one can never dirty a working tree and so needs no surface exemption.
/// </para>
///
/// <para>
/// Staleness is judged by the <b>pid and the process's start instant together</b>. The bare pid is
/// unusable as an identity: pids are reused. A process that is alive but whose start instant differs
/// from the one recorded is a <em>different</em> process that reused the pid — treating that as the same
/// holder would wedge the work directory behind a lease nobody holds. When the recorded start instant
/// could not be read at acquisition, identity falls back to the pid alone rather than declaring every
/// holder stale.
/// </para>
///
/// <para>Injectable: the process id, the <see cref="ProcessProbe"/> source and the clock.</para>
/// </summary>
public sealed class WorkLease : IWorkLease
{
    /// <summary>How close two recorded-and-observed start instants must be to count as the same process.</summary>
    internal static readonly TimeSpan StartTolerance = TimeSpan.FromSeconds(1);

    /// <summary>How long one acquisition waits for another daemon instance's own acquisition to finish.</summary>
    internal static readonly TimeSpan ExclusionWait = TimeSpan.FromSeconds(2);

    private readonly string owner;
    private readonly Func<int> pid;
    private readonly Func<int, ProcessProbe> probe;
    private readonly Func<DateTime> utcNow;
    /// <summary>
    /// Paths are compared ignoring case, so "C:\W" and "c:\w" occupy one entry. Distinct spellings
    /// of one directory that differ otherwise are separate entries.
    /// </summary>
    private readonly HashSet<string> owned = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The lock orders threads within this process and guards the owned set. The exclusion file
    /// orders separate processes.
    /// </summary>
    private readonly Lock gate = new();

    /// <param name="owner">The holder's self-description, written into the lease file. Must not be null or whitespace.</param>
    /// <param name="pid">The current process id. Null uses <see cref="Environment.ProcessId"/>.</param>
    /// <param name="probe">Looks at a pid. Null uses the operating system.</param>
    /// <param name="utcNow">The clock, in UTC. Null uses <see cref="DateTime.UtcNow"/>.</param>
    public WorkLease(string owner, Func<int>? pid = null, Func<int, ProcessProbe>? probe = null, Func<DateTime>? utcNow = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(owner);
        this.owner = owner;
        this.pid = pid ?? (() => Environment.ProcessId);
        this.probe = probe ?? ProbeProcess;
        this.utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    /// <summary>The lease file for a work directory: <c>&lt;work&gt;/.pelrenia-agent/lease.json</c>.</summary>
    public static string LeasePath(string work) => Path.Combine(work, ".pelrenia-agent", "lease.json");

    /// <inheritdoc />
    public LeaseState Inspect(string work)
    {
        var file = LeasePath(work);
        if (!File.Exists(file)) return new LeaseState(LeaseStatus.Free, null);

        var info = Read(file);

        // An unreadable or unusable file is stale by definition: it cannot be attributed to a live
        // process, and a reservation nobody can identify is not one anybody can honour.
        if (info is null) return new LeaseState(LeaseStatus.Stale, null);

        var self = pid();
        // The own-pid check also compares start instants, so a leftover lease written by an
        // earlier process that had this same pid is not mistaken for ours. It then falls through
        // to the ordinary liveness probe below.
        if (info.Pid == self && SameProcess(info, probe(self))) return new LeaseState(LeaseStatus.HeldByThisProcess, info);

        // A holder that is alive but started at a different instant is a process that reused the
        // pid, so it is reported Stale rather than HeldByOther.
        var candidate = probe(info.Pid);
        if (!candidate.Alive || !SameProcess(info, candidate)) return new LeaseState(LeaseStatus.Stale, info);

        return new LeaseState(LeaseStatus.HeldByOther, info);
    }

    /// <inheritdoc />
    public LeaseState TryAcquire(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);

        lock (gate)
        {
            using var exclusion = AcquireExclusion(work);

            // Without the exclusion nothing is published: the observable state is reported, and anything
            // short of this process already holding the lease counts as held by another.
            if (exclusion is null)
            {
                // Without the exclusion, even a Free or Stale verdict is reported as HeldByOther,
                // because another instance may be publishing at this moment.
                var observed = Inspect(work);
                return observed.Status == LeaseStatus.HeldByThisProcess
                    ? observed
                    : new LeaseState(LeaseStatus.HeldByOther, observed.Info);
            }

            var state = Inspect(work);

            switch (state.Status)
            {
                case LeaseStatus.HeldByThisProcess:
                    // This records a lease already on disk for this process, for example one
                    // acquired before this instance existed, so that ReleaseOwned removes it too.
                    owned.Add(work);
                    return state;

                case LeaseStatus.HeldByOther:
                    return state;

                case LeaseStatus.Stale:
                    // Removing a predecessor's lease is the one thing here that is not create-once. It
                    // is safe only because removal and the publish below happen under the exclusion.
                    TryDelete(LeasePath(work));
                    // Free also reaches this point. Both Free and Stale then go on to publish a
                    // new lease.
                    break;
            }

            var path = LeasePath(work);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            var self = pid();
            // The start instant is read from our own process now. It stays null if it cannot be
            // read, which later makes identity fall back to the pid alone.
            var info = new LeaseInfo(self, owner, utcNow(), probe(self).StartUtc);

            try
            {
                // CreateNew fails if the file already exists, so of two writers racing past a
                // Stale verdict at most one creates it.
                using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                JsonSerializer.Serialize(stream, ToFile(info), WorkLeaseJsonContext.Default.LeaseFile);
            }
            catch (IOException) when (File.Exists(path))
            {
                // A file appearing between the stale verdict above and here — another instance winning —
                // is reported as what is actually there.
                return InspectAfterLosing(work);
            }

            owned.Add(work);
            return new LeaseState(LeaseStatus.HeldByThisProcess, info);
        }
    }

    /// <inheritdoc />
    public void ReleaseOwned()
    {
        lock (gate)
        {
            foreach (var work in owned) ReleaseIfMine(work);
            // The set is cleared after the loop, because modifying it during enumeration would
            // throw.
            owned.Clear();
        }
    }

    /// <inheritdoc />
    public bool Release(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);

        lock (gate)
        {
            // The entry is dropped from owned even when the release below reports false.
            owned.Remove(work);
            return ReleaseIfMine(work);
        }
    }

    /// <summary>Removes the lease only while this process still holds it — never another holder's.</summary>
    private bool ReleaseIfMine(string work)
    {
        // Release goes through Inspect, so a lease taken over by another holder or judged stale is
        // never deleted from here.
        if (Inspect(work).Status != LeaseStatus.HeldByThisProcess) return false;

        TryDelete(LeasePath(work));

        // The released flag reports the lease being gone, not merely a delete this process attempted.
        return !File.Exists(LeasePath(work));
    }

    /// <summary>The sidecar file serialising a work directory's acquisitions.</summary>
    public static string ExclusionPath(string work) => LeasePath(work) + ".acquiring";

    /// <summary>
    /// The exclusion on one acquisition's claim-and-publish, or null when it could not be taken within
    /// <see cref="ExclusionWait"/>.
    /// </summary>
    private static FileStream? AcquireExclusion(string work)
    {
        var path = ExclusionPath(work);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        // FileShare.None: open exclusively or not at all. That is the whole of the exclusion.
        var deadline = DateTime.UtcNow + ExclusionWait;
        do
        {
            try
            {
                // DeleteOnClose removes the file when the stream closes, so a process that dies owning
                // the exclusion cannot wedge acquisitions.
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // This gives up after roughly ExclusionWait, about 2 s in 10 ms steps, and returns
                // null instead of throwing.
                if (DateTime.UtcNow >= deadline) return null;
                Thread.Sleep(10);
            }
        }
        while (true);
    }

    /// <summary>
    /// After losing a publish race, reports what is actually there — a competitor mid-write leaves an
    /// unreadable file for the instant it takes it to land, so that state is re-read a few times.
    /// </summary>
    private LeaseState InspectAfterLosing(string work)
    {
        var state = Inspect(work);
        // Only an unreadable file (Stale with no Info) is retried, at most 10 times 20 ms, about
        // 200 ms. A readable verdict of any kind is returned at once.
        for (var i = 0; i < 10 && state.Status == LeaseStatus.Stale && state.Info is null; i++)
        {
            Thread.Sleep(20);
            state = Inspect(work);
        }

        return state;
    }

    /// <summary>
    /// Whether what is alive at the recorded process is that recorded process. Where the start instant
    /// is unknown on either side, the pid is taken on trust rather than declared stale — but where both
    /// are known, two holders are the same only when they agree within <see cref="StartTolerance"/>.
    /// </summary>
    private static bool SameProcess(LeaseInfo info, ProcessProbe probe)
    {
        if (info.ProcessStartUtc is { } recorded && probe.StartUtc is { } observed)
            return (recorded - observed).Duration() <= StartTolerance;

        // If the start instant is null on either side, the holder is taken on trust. Only a dead
        // pid can then make it stale.
        return true;
    }

    /// <summary>Null when the file exists but cannot be used — corrupt, truncated, or an unknown shape.</summary>
    private static LeaseInfo? Read(string path)
    {
        LeaseFile? loaded;
        try
        {
            // ReadWrite and Delete sharing let this read proceed while another instance is writing
            // or deleting the file. Partial content then surfaces as a JsonException.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            loaded = JsonSerializer.Deserialize(stream, WorkLeaseJsonContext.Default.LeaseFile);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }

        // A non-positive pid or a blank owner makes the record unusable, and Inspect then reports
        // Stale.
        return loaded is { Pid: > 0 } && !string.IsNullOrWhiteSpace(loaded.Owner) ? new LeaseInfo(loaded.Pid, loaded.Owner, loaded.AcquiredUtc, loaded.ProcessStartUtc) : null;
    }

    /// <summary>
    /// The current schema version is always written. The file's SchemaVersion is not checked by
    /// Read.
    /// </summary>
    private static LeaseFile ToFile(LeaseInfo info) => new(LeaseFile.CurrentSchema, info.Pid, info.Owner, info.AcquiredUtc, info.ProcessStartUtc);

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A lease that cannot be removed is the same as one that could not be written: reservation
            // is a backstop, and dorraria working is not hostage to it. Inspect still tells the truth.
        }
    }

    /// <summary>Looks at a pid, never throwing: absent is dead, inaccessible is alive-unknown.</summary>
    private static ProcessProbe ProbeProcess(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            // An exited process whose id still resolves counts as dead.
            if (process.HasExited) return new ProcessProbe(false, null);

            try
            {
                return new ProcessProbe(true, process.StartTime.ToUniversalTime());
            }
            catch (Exception exception) when (exception is Win32Exception or InvalidOperationException or NotSupportedException)
            {
                // Alive but its start instant cannot be read. Judging it dead would hand its work
                // directory to a second daemon the moment dorraria is denied one syscall; Inspect falls
                // back to the pid alone instead.
                return new ProcessProbe(true, null);
            }
        }
        catch (ArgumentException)
        {
            // GetProcessById throws ArgumentException when no process has that id, so this means
            // absent, which is treated as dead.
            return new ProcessProbe(false, null);
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            // ACLs: reported as alive-unknown, never as dead.
            return new ProcessProbe(true, null);
        }
    }
}

/// <summary>
/// The lease file's shape, declared in one place — the serializer and the reader both go through this,
/// so the version that travels is always the version the reader declares.
/// </summary>
internal sealed record LeaseFile(int SchemaVersion, int Pid, string Owner, DateTime AcquiredUtc, DateTime? ProcessStartUtc)
{
    /// <summary>
    /// Serialization and deserialization share this record, so the version written is the one
    /// declared here.
    /// </summary>
    public const int CurrentSchema = 1;
}
