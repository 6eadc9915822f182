using Brivirel.Models.COD;

namespace Brivirel.Business.COD;

/// <summary>
/// Compatibility gate. The model stays a key/value map; this service is the only
/// place that understands the keys, so the gate logic lives once, in the
/// Business layer, instead of leaking into views.
/// </summary>
public interface ICodVersionChecker
{
    /// <summary>
    /// Fetches the remote manifest. Returns <see langword="null"/> when the
    /// remote could not be contacted or parsed — whether it is newer is unknown.
    /// Never throws.
    /// </summary>
    Task<CodVersion?> GetRemoteVersionAsync(string versionUrl, CancellationToken ct = default);

    /// <summary>
    /// Local manifest, or <see langword="null"/> when no database has ever
    /// been synced to this device.
    /// </summary>
    CodVersion? GetLocalVersion(string localVersionPath);

    /// <summary>Stores the local manifest after a sync.</summary>
    void SaveLocalVersion(string localVersionPath, CodVersion version);

    /// <summary>True when remote is definitely newer than local.</summary>
    bool IsUpdateAvailable(CodVersion? local, CodVersion remote);
}
