using System.Net.Sockets;

namespace Pelrenia.SearchMatch;

/// <summary>
/// HTTP plumbing shared by the COD downloaders: a handler whose connections are opened
/// through <see cref="FastFallbackConnector"/>.
/// </summary>
public static class CodHttp
{
    /// <summary>
    /// Per-attempt connect budget — deliberately well under <see cref="HttpClient"/>'s 100 s
    /// default so a single dead address can't stall a request.
    /// </summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(8);

    /// <summary>
    /// A new handler using the fast-fallback connector, the connect budget above and
    /// pooled connections recycled every five minutes.
    /// </summary>
    public static SocketsHttpHandler CreateHandler() => new()
    {
        ConnectCallback = new FastFallbackConnector().ConnectAsync,
        ConnectTimeout = ConnectTimeout,
        PooledConnectionLifetime = TimeSpan.FromMinutes(5)
    };
}
