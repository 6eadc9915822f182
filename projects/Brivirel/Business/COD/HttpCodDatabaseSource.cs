/*
 * Downloads the COD version manifest and opens the database file as a stream over HTTP, resolving
 * both addresses through BaseLibrary.HostAddress.Resolve. The opened body is returned with the
 * response and client that back it, and disposing the CodDatabaseStream releases all of them.
 */
namespace Brivirel.Business.COD;

public interface ICodDatabaseSource
{
    Task<Models.COD.CodVersion?> FetchManifestAsync(CancellationToken ct);

    Task<CodDatabaseStream?> OpenDatabaseAsync(CancellationToken ct);
}

public sealed class HttpCodDatabaseSource : ICodDatabaseSource
{
    public const string ManifestUrl = "https://downloads.example/app/cod-version.json";
    public const string DatabaseUrl = "https://downloads.example/app/cod.db.gz";

    private readonly string _manifestUrl = BaseLibrary.HostAddress.Resolve(ManifestUrl);
    private readonly string _databaseUrl = BaseLibrary.HostAddress.Resolve(DatabaseUrl);

    public HttpCodDatabaseSource()
    {
    }

    public async Task<Models.COD.CodVersion?> FetchManifestAsync(CancellationToken ct)
    {
        // A short-lived client with a 15-second limit; transport and HTTP errors propagate, and
        // only parsing is left to the manifest model.
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        var text = await http.GetStringAsync(_manifestUrl, ct).ConfigureAwait(false);
        return Models.COD.CodVersionManifest.TryParse(text);
    }

    public async Task<CodDatabaseStream?> OpenDatabaseAsync(CancellationToken ct)
    {
        // Not disposed here: the client must outlive this method while the caller reads the body.
        var http = new HttpClient();
        HttpResponseMessage? response = null;

        try
        {
            // ResponseHeadersRead returns after the headers arrive, so the body is streamed, not
            // buffered.
            response = await http
                .GetAsync(_databaseUrl, HttpCompletionOption.ResponseHeadersRead, ct)
                .ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsStreamAsync(ct)
                .ConfigureAwait(false);

            return new CodDatabaseStream(
                body,
                response.Content.Headers.ContentLength,
                new Owners(response, http));
        }
        catch
        {
            // Any failure before handoff, including a non-success status, releases both and
            // rethrows.
            response?.Dispose();
            http.Dispose();
            throw;
        }
    }

    private sealed class Owners(HttpResponseMessage response, HttpClient http)
        : IDisposable
    {
        public void Dispose()
        {
            response.Dispose();
            http.Dispose();
        }
    }
}

/// <summary>Connected COD body stream. Owns an optional response.</summary>
public sealed class CodDatabaseStream(Stream content, long? length, IDisposable? owner = null) : IAsyncDisposable
{
    public Stream Content { get; } = content;

    public long? Length { get; } = length;

    public async ValueTask DisposeAsync()
    {
        await Content.DisposeAsync().ConfigureAwait(false);
        owner?.Dispose();
    }
}
