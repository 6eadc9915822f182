using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Workspace;

#region Session registry

/// <summary>
/// The open-session marker: a named mutex and a file under %TEMP% recording who holds it.
/// Both halves exist on purpose. A mutex cannot be asked who holds it, and a file cannot hold
/// two processes' claims at once whereas lapsing is automatic. So acquisition decides and the
/// file answers "who" even after the holder dies without cleaning up.
/// </summary>
public interface IWorkLease
{
    /// <summary>
    /// Inspect reports the state, while TryAcquire also claims the work when it is free.
    /// </summary>
    LeaseState Inspect(string work);
    LeaseState TryAcquire(string work);
    void ReleaseOwned();
    /// <summary>
    /// Releases the claim on one work and reports through its result whether it did.
    /// </summary>
    bool Release(string work);
}

public enum LeaseStatus
{
    Free,
    HeldByThisProcess,
    HeldByOther,
    /// <summary>
    /// The file still names a holder whose mutex is no longer held, so the claim lapsed without
    /// cleanup.
    /// </summary>
    Stale
}
#endregion

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(LeaseFile))]
internal sealed partial class WorkLeaseJsonContext : JsonSerializerContext
{
}
