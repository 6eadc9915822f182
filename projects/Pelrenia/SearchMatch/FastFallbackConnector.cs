using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Connects to a host by racing its addresses across both address families, starting with the family
/// the resolver lists first and trying the next address after a short delay, with .NET's
/// SocketsHttpHandler.ConnectCallback.
/// </summary>
/// <remarks>
/// The race keeps a broken address family from holding a connection up until the connect timeout:
/// a failing or timed-out attempt makes way for the next address at once.
/// </remarks>
public sealed class FastFallbackConnector
{
    /// <summary>The default head start of an attempt before the next address is tried.</summary>
    public static readonly TimeSpan DefaultFallbackDelay = TimeSpan.FromMilliseconds(250);

    /// <summary>The default ceiling on a single connect attempt. Per attempt, not for the connection.</summary>
    public static readonly TimeSpan DefaultAttemptTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<string, CancellationToken, Task<IPAddress[]>> resolve;
    private readonly Func<IPEndPoint, CancellationToken, ValueTask<Stream>> connect;
    private readonly TimeSpan fallbackDelay;
    private readonly TimeSpan attemptTimeout;

    /// <param name="resolve">Defaults to <see cref="Dns.GetHostAddressesAsync(string, CancellationToken)"/>; injected by tests.</param>
    /// <param name="connect">Defaults to a connected <see cref="NetworkStream"/>; injected by tests.</param>
    public FastFallbackConnector(
        Func<string, CancellationToken, Task<IPAddress[]>>? resolve = null,
        Func<IPEndPoint, CancellationToken, ValueTask<Stream>>? connect = null,
        TimeSpan? fallbackDelay = null,
        TimeSpan? attemptTimeout = null)
    {
        this.resolve = resolve ?? ((host, ct) => Dns.GetHostAddressesAsync(host, ct));
        this.connect = connect ?? ConnectSocketAsync;
        this.fallbackDelay = fallbackDelay ?? DefaultFallbackDelay;
        this.attemptTimeout = attemptTimeout ?? DefaultAttemptTimeout;
    }

    /// <summary>
    /// Adapts the connector to <see cref="SocketsHttpHandler.ConnectCallback"/>.
    /// </summary>
    public ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
    {
        DnsEndPoint endPoint = context.DnsEndPoint;
        return new ValueTask<Stream>(ConnectAsync(endPoint.Host, endPoint.Port, cancellationToken));
    }

    /// <summary>
    /// Connects to <paramref name="host"/>:<paramref name="port"/>, racing its addresses.
    /// </summary>
    public async Task<Stream> ConnectAsync(string host, int port, CancellationToken cancellationToken)
    {
        // A literal address skips the resolver, so no lookup is made for an IP host.
        IPAddress[] resolved = IPAddress.TryParse(host, out IPAddress? literal)
            ? new[] { literal }
            : await resolve(host, cancellationToken).ConfigureAwait(false);

        // An empty answer from the resolver is reported like an unknown host.
        if (resolved.Length == 0)
            throw new SocketException((int)SocketError.HostNotFound);

        IReadOnlyList<IPAddress> ordered = Interleave(resolved);

        using CancellationTokenSource race = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        List<Task<Stream>> attempts = new();
        Exception? lastError = null;
        int next = 0;

        try
        {
            attempts.Add(AttemptAsync(new IPEndPoint(ordered[next++], port), race.Token));

            while (true)
            {
                // The caller's own cancellation surfaces as an exception, never as a connect
                // failure recorded in lastError.
                cancellationToken.ThrowIfCancellationRequested();

                List<Task> watched = new(attempts);
                // The delay timer is created again on each pass, so any attempt finishing, failed
                // or not, restarts the head start of the next address.
                Task? delay = next < ordered.Count ? Task.Delay(fallbackDelay, race.Token) : null;
                if (delay is not null)
                    watched.Add(delay);

                // Reached only when every address has been tried and every attempt has finished
                // without a winner.
                if (watched.Count == 0)
                    break;

                Task completed = await Task.WhenAny(watched).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                if (completed == delay)
                {
                    attempts.Add(AttemptAsync(new IPEndPoint(ordered[next++], port), race.Token));
                    continue;
                }

                Task<Stream> finished = (Task<Stream>)completed;
                attempts.Remove(finished);

                if (finished.IsCompletedSuccessfully)
                {
                    // Cancelled before the winner is taken, so attempts still connecting stop and
                    // any that later succeed are disposed by their continuations.
                    race.Cancel();
                    Stream stream = finished.Result;

                    // A losing attempt that completed before the cancellation took effect owns a
                    // connection nobody will use; dispose it.
                    DisposeLosers(attempts);
                    attempts.Clear();
                    return stream;
                }

                // A cancelled attempt has no exception, so it is recorded as an aborted operation.
                lastError = finished.Exception?.GetBaseException()
                    ?? new SocketException((int)SocketError.OperationAborted);

                // Timeouts included: a black-holing address must not consume the whole budget before
                // the next address is tried.
                if (next < ordered.Count)
                    attempts.Add(AttemptAsync(new IPEndPoint(ordered[next++], port), race.Token));
            }
        }
        finally
        {
            // Attempts still in flight when the method is left are cancelled and disposed without
            // being awaited.
            if (attempts.Count > 0)
            {
                race.Cancel();
                DisposeLosers(attempts);
            }
        }

        // lastError is null only if no attempt ever finished, which the loop does not allow
        // without cancellation; the fallback keeps the throw non-null.
        throw lastError ?? new SocketException((int)SocketError.HostUnreachable);
    }

    /// <summary>
    /// Orders addresses by family, starting with the first address's family and alternating families
    /// so the other family is tried at the second position rather than only after the first is exhausted.
    /// </summary>
    internal static IReadOnlyList<IPAddress> Interleave(IReadOnlyList<IPAddress> addresses)
    {
        if (addresses.Count == 0)
            return Array.Empty<IPAddress>();

        // Each family keeps the resolver's order; the families then take turns.
        AddressFamily first = addresses[0].AddressFamily;
        List<IPAddress> firstFamily = new();
        List<IPAddress> secondFamily = new();

        foreach (IPAddress address in addresses)
            (address.AddressFamily == first ? firstFamily : secondFamily).Add(address);

        List<IPAddress> ordered = new(addresses.Count);

        for (int index = 0; index < System.Math.Max(firstFamily.Count, secondFamily.Count); index++)
        {
            if (index < firstFamily.Count)
                ordered.Add(firstFamily[index]);

            if (index < secondFamily.Count)
                ordered.Add(secondFamily[index]);
        }

        return ordered;
    }

    /// <summary>Runs one connect attempt under the per-attempt ceiling, chained to the race's token.</summary>
    private async Task<Stream> AttemptAsync(IPEndPoint endPoint, CancellationToken raceToken)
    {
        using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(raceToken);
        // The ceiling applies to this attempt only; other attempts keep their own timers.
        attempt.CancelAfter(attemptTimeout);

        try
        {
            return await connect(endPoint, attempt.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!raceToken.IsCancellationRequested)
        {
            // The ceiling, not the caller or the race, cancelled this attempt. Surface it as a connect
            // failure so another address can still win.
            throw new TimeoutException(
                $"Connecting to {endPoint} did not finish in {attemptTimeout.TotalSeconds:0.#} s.");
        }
    }

    /// <summary>Disposes the successful streams of attempts still in flight once a winner is chosen.</summary>
    private static void DisposeLosers(IEnumerable<Task<Stream>> losers)
    {
        foreach (Task<Stream> loser in losers)
        {
            // Losers are not awaited; the continuation disposes a stream that arrives after the
            // winner was chosen.
            loser.ContinueWith(
                static finished =>
                {
                    if (finished.IsCompletedSuccessfully)
                        finished.Result.Dispose();

                    // A faulted loser never connected, so there is nothing to dispose; touching
                    // Exception marks it observed.
                    _ = finished.Exception;
                },
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }

    private static async ValueTask<Stream> ConnectSocketAsync(IPEndPoint endPoint, CancellationToken cancellationToken)
    {
        // Disabling Nagle's algorithm sends small writes at once instead of buffering them.
        Socket socket = new(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
        {
            NoDelay = true,
        };

        try
        {
            await socket.ConnectAsync(endPoint, cancellationToken).ConfigureAwait(false);
            // The stream owns the socket, so disposing the returned stream closes the connection.
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            // On a failed or cancelled connect the socket is disposed here, since no stream exists
            // to own it.
            socket.Dispose();
            throw;
        }
    }
}
