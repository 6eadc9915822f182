/*
 * Supplies the CIF text of a COD entry by id. It looks first in a cache folder that is read afresh
 * on each call, and otherwise downloads from BaseAddress. Every path ends in a CodCifResult with
 * an outcome (Cached, Fetched, NotFound, NotACif, NetworkFailed or TimedOut); the failures carry
 * an empty text. A downloaded CIF is written back to the cache. Invalidate removes a cached copy
 * so that the next call downloads again.
 */
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// A COD entry's CIF: read from the cache folder ({folder}/{id}.cif) when there, else downloaded
/// from the COD CIF server and kept in the cache folder (when one is set).
/// </summary>
public sealed class CodCifSource : ICodCifSource, IDisposable
{
    /// <summary>The COD CIF server; entry n is at {BaseAddress}{n}.cif.</summary>
    public static string BaseAddress { get; set; } = "https://www.crystallography.net/cod/";

    /// <summary>
    /// This is called on every lookup, so a change of folder takes effect at once. A blank result
    /// turns caching off.
    /// </summary>
    private readonly Func<string> cacheFolder;
    private readonly HttpClient http;
    private readonly bool disposeHttpClient;

    public CodCifSource(Func<string> cacheFolder, HttpClient? http = null, bool disposeHttpClient = false)
    {
        // A null folder source acts as an empty folder, so nothing is cached.
        this.cacheFolder = cacheFolder ?? (() => string.Empty);
        this.http = http ?? new HttpClient(CodHttp.CreateHandler()) { Timeout = TimeSpan.FromSeconds(30) };
        // The client is disposed only when it was created here, or when the caller hands over
        // ownership.
        this.disposeHttpClient = http is null || disposeHttpClient;
    }

    public async Task<CodCifResult> TryGetAsync(int codId, CancellationToken cancellationToken = default)
    {
        string? cached = CachePath(codId);
        if (cached is not null && File.Exists(cached))
        {
            string text = await File.ReadAllTextAsync(cached, cancellationToken).ConfigureAwait(false);
            // A cached file without a data block is ignored. The download that follows overwrites
            // it.
            if (IsCif(text))
                return new CodCifResult(text, CodCifOutcome.Cached);
        }
        try
        {
            using HttpResponseMessage response = await http.GetAsync(BaseLibrary.HostAddress.Resolve(BaseAddress + codId + ".cif"), cancellationToken).ConfigureAwait(false);
            // HTTP 404 means the entry has no CIF. Any other non-success status counts as a
            // network failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return new CodCifResult(string.Empty, CodCifOutcome.NotFound);
            if (!response.IsSuccessStatusCode)
                return new CodCifResult(string.Empty, CodCifOutcome.NetworkFailed);
            string text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!IsCif(text))
                return new CodCifResult(string.Empty, CodCifOutcome.NotACif);
            if (cached is not null)
            {
                // This creates the cache folder when it is missing. The directory name is never
                // null here, because the path was built by combining a non-blank folder with a
                // file name.
                Directory.CreateDirectory(Path.GetDirectoryName(cached)!);
                await File.WriteAllTextAsync(cached, text, cancellationToken).ConfigureAwait(false);
            }
            return new CodCifResult(text, CodCifOutcome.Fetched);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // A cancellation the caller did not request comes from the client's Timeout (30 s for
            // the client built here). A stop by the caller propagates as an exception.
            return new CodCifResult(string.Empty, CodCifOutcome.TimedOut);
        }
        catch (HttpRequestException)
        {
            return new CodCifResult(string.Empty, CodCifOutcome.NetworkFailed);
        }
    }

    public void Invalidate(int codId)
    {
        string? cached = CachePath(codId);
        if (cached is not null && File.Exists(cached))
            File.Delete(cached);
    }

    private string? CachePath(int codId)
    {
        string folder = cacheFolder();
        // For example, folder "cache" and id 1000041 give "cache/1000041.cif" (using the
        // platform's separator).
        return string.IsNullOrWhiteSpace(folder) ? null : Path.Combine(folder, codId + ".cif");
    }

    // A CIF holds at least one data block.
    private static bool IsCif(string text) => text.Contains("data_", StringComparison.Ordinal);

    public void Dispose()
    {
        if (disposeHttpClient)
            http.Dispose();
    }
}
