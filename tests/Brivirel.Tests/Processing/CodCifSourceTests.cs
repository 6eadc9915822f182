/*
 * Drives CodCifSource with a fake HTTP handler and a temporary cache folder. One entry is fetched,
 * read again, invalidated and fetched again, and a second entry answers 404. The handler's call
 * count shows which reads reached the network.
 */
using System.Net;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Processing;

// A COD entry's CIF for search-match structures: CodCifSource downloads it once, then reads the cache folder.
public sealed class CodCifSourceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own empty folder, which
    /// Dispose deletes with its contents.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-cif-").FullName;
    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// The handler returns a small CIF only for paths ending in /9000001.cif and answers 404 for
    /// anything else.
    /// </summary>
    sealed class Server : HttpMessageHandler
    {
        /// <summary>
        /// The count is incremented on every request, whatever the response.
        /// </summary>
        public int Calls;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Calls++;
            return Task.FromResult(request.RequestUri!.AbsolutePath.EndsWith("/9000001.cif")
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("data_9000001\n_cell_length_a 3.6\n") }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    [Fact]
    public async Task A_CIF_is_downloaded_once_then_read_from_the_cache_and_a_missing_entry_is_not_found()
    {
        var server = new Server();
        using var source = new CodCifSource(() => folder, new HttpClient(server));

        var first = await source.TryGetAsync(9000001, TestContext.Current.CancellationToken);
        var second = await source.TryGetAsync(9000001, TestContext.Current.CancellationToken);
        var missing = await source.TryGetAsync(1234567, TestContext.Current.CancellationToken);

        Assert.Equal((CodCifOutcome.Fetched, CodCifOutcome.Cached, CodCifOutcome.NotFound), (first.Outcome, second.Outcome, missing.Outcome));
        Assert.StartsWith("data_9000001", second.CifText);
        // The two calls are the first fetch and the 404; the second read of 9000001 made no
        // request.
        Assert.Equal(2, server.Calls);
        source.Invalidate(9000001);
        // After Invalidate, the next read goes to the server again instead of the cache.
        Assert.Equal(CodCifOutcome.Fetched, (await source.TryGetAsync(9000001, TestContext.Current.CancellationToken)).Outcome);
    }
}
