/*
 * Fetches the published JSON version manifest over HTTP, reads and writes a cached local copy of
 * it, and compares the two version strings. Every failure is swallowed: reads return null and the
 * save does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.COD;
using System.IO;
using System.Net.Http;

namespace Brivirel.Business.COD;

/// <summary>
/// Fetches COD version manifest from a URL and compares with cached local version.
/// </summary>
public class CodVersionChecker : ICodVersionChecker
{
    /// <summary>
    /// A new HttpClient with a 15-second timeout is built per call. Any exception, including
    /// cancellation or malformed JSON, yields null, which IsUpdateAvailable treats as offline.
    /// </summary>
    public async Task<CodVersion?> GetRemoteVersionAsync(string versionUrl, CancellationToken ct = default)
    {
        try
        {
            using var http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(15);
            var json = await http.GetStringAsync(versionUrl, ct);
            return System.Text.Json.JsonSerializer.Deserialize<CodVersion>(json, Brivirel.Models.COD.CodVersionJsonContext.Default.CodVersion);
        }
        catch
        {
            return null;
        }
    }

    public CodVersion? GetLocalVersion(string localVersionPath)
    {
        try
        {
            // A missing file gives null, the same as an unreadable or unparsable one.
            if (!File.Exists(localVersionPath)) return null;
            var json = File.ReadAllText(localVersionPath);
            return System.Text.Json.JsonSerializer.Deserialize<CodVersion>(json, Brivirel.Models.COD.CodVersionJsonContext.Default.CodVersion);
        }
        catch
        {
            return null;
        }
    }

    public void SaveLocalVersion(string localVersionPath, CodVersion version)
    {
        try
        {
            var json = CodVersionManifest.Serialize(version);
            File.WriteAllText(localVersionPath, json);
        }
        catch
        {
            // best-effort caching
        }
    }

    public bool IsUpdateAvailable(CodVersion? local, CodVersion? remote)
    {
        if (remote == null || string.IsNullOrWhiteSpace(remote.Version)) return false; // can't check, offline
        if (local == null || string.IsNullOrWhiteSpace(local.Version)) return false; // nothing to compare
        // The comparison is ordinal, character by character: "20240105" beats "20231231", but "9"
        // beats "10" because '9' > '1'.
        return string.Compare(remote.Version, local.Version, StringComparison.Ordinal) > 0;
    }
}
