namespace Pelrenia.SearchMatch
{
    using System.Collections.Concurrent;
    using Pelrenia.SearchMatch.Contracts;

    /// <summary>
    /// Scores every candidate over a worker pool and keeps the best
    /// <see cref="SearchMatchRankRequest.TopK"/> — or, with no cap, every candidate
    /// that produced any credit — by figure of merit.
    /// <para>
    /// Two paths behind one entry point. <see cref="RankAsync{T}"/> scores an
    /// asynchronous stream of candidates on a worker pool; <see cref="Rank{T}"/>
    /// is the synchronous twin for an in-memory candidate sequence — same scoring,
    /// same ranking rule.
    /// </para>
    /// <para>
    /// With a cap, memory stays bounded by <c>O(K)</c>: a bounded heap of at most
    /// K entries, guarded by a per-ranking lock. Candidates with no lines are skipped;
    /// a candidate with no matched lines or a figure of merit of 0 is excluded.
    /// </para>
    /// <para>
    /// The score carries its own <c>CandidateLinesInWindow</c> so the ranker can count
    /// candidates left with no peaks in the window when the request itself is scorable.
    /// </para>
    /// </summary>
    public sealed class SearchMatchRanker : ISearchMatchRanker
    {
        /// <summary>
        /// How often <see cref="SearchMatchProgress"/> is reported, in scanned
        /// candidates.
        /// </summary>
        public const int ProgressInterval = 1000;

        /// <inheritdoc />
        public async Task<SearchMatchRankResult<T>> RankAsync<T>(
            IAsyncEnumerable<T> source,
            Func<T, IReadOnlyList<SearchMatchLine>> linesOf,
            Func<T, long> key,
            SearchMatchRankRequest request,
            IProgress<SearchMatchProgress>? progress,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(source);

            var state = new State<T>(linesOf, key, request, progress);
            var options = new ParallelOptions
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = Environment.ProcessorCount,
            };

            // The callback is synchronous. ForEachAsync is used only to consume the async stream
            // across the worker pool.
            await Parallel.ForEachAsync(source, options, (item, ct) =>
            {
                state.Process(item, ct);
                return ValueTask.CompletedTask;
            }).ConfigureAwait(false);

            return state.Finish();
        }

        /// <inheritdoc />
        public SearchMatchRankResult<T> Rank<T>(
            IEnumerable<T> source,
            Func<T, IReadOnlyList<SearchMatchLine>> linesOf,
            Func<T, long> key,
            SearchMatchRankRequest request,
            IProgress<SearchMatchProgress>? progress,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(source);

            var state = new State<T>(linesOf, key, request, progress);
            var options = new ParallelOptions
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = Environment.ProcessorCount,
            };

            // Cancellation surfaces as an AggregateException wrapping the first
            // OperationCanceledException; unwrap it so the caller sees the synchronous
            // OperationCanceledException contract instead of an AggregateException.
            try
            {
                // NoBuffering: the source may be a lazy iterator, so the default chunked
                // partitioner would over-read it — pulling elements into memory a chunk at
                // a time before any worker has processed them, and doing so past a
                // cancellation. One element per partition keeps the read pace tied to the
                // workers.
                Parallel.ForEach(
                    Partitioner.Create(source, EnumerablePartitionerOptions.NoBuffering),
                    options,
                    item => state.Process(item, cancellationToken));
            }
            catch (AggregateException ex) when (cancellationToken.IsCancellationRequested &&
                ex.InnerExceptions.All(e => e is OperationCanceledException))
            {
                // A new exception is thrown that carries the caller's token, so the caller can
                // match it against its own token.
                throw new OperationCanceledException(cancellationToken);
            }

            return state.Finish();
        }

        /// <summary>
        /// Mutable per-ranking state shared by the worker pool. The heap orders
        /// worst-first so its root is the eviction candidate; the key is only
        /// consulted on exact score ties, where it makes the survivors
        /// deterministic regardless of which worker scored which entry.
        /// </summary>
        private sealed class State<T>
        {
            private readonly Func<T, IReadOnlyList<SearchMatchLine>> linesOf;
            private readonly Func<T, long> key;
            private readonly SearchMatchRankRequest request;
            private readonly IProgress<SearchMatchProgress>? progress;
            private readonly PriorityQueue<SearchMatchRanked<T>, (double Score, long Key)> heap;
            private readonly List<(SearchMatchRanked<T> Entry, long Key)>? all;
            private readonly object gate = new();
            private readonly bool scorableRequest;
            private long scanned;
            private long scored;
            private long leftOutWithoutPeaks;

            public State(
                Func<T, IReadOnlyList<SearchMatchLine>> linesOf,
                Func<T, long> key,
                SearchMatchRankRequest request,
                IProgress<SearchMatchProgress>? progress)
            {
                ArgumentNullException.ThrowIfNull(linesOf);
                ArgumentNullException.ThrowIfNull(key);
                ArgumentNullException.ThrowIfNull(request);

                // A TopK of zero or less is rejected. Null means no cap, and every scored
                // candidate is kept.
                if (request.TopK is <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(request),
                        request.TopK,
                        "TopK must be positive, or null to keep every scored candidate.");
                }

                this.linesOf = linesOf;
                this.key = key;
                this.request = request;
                this.progress = progress;
                // This is computed once per ranking. It decides whether candidates with no lines
                // in the window are counted as left out.
                this.scorableRequest = SearchMatchScorer.IsScorableRequest(
                    request.Experimental,
                    request.Lambda,
                    request.TwoThetaMin,
                    request.TwoThetaMax);
                if (request.TopK is int k)
                {
                    // The capacity is k + 1 so that DequeueEnqueue on a full heap never grows the
                    // backing array.
                    heap = new PriorityQueue<SearchMatchRanked<T>, (double, long)>(k + 1, WorstFirst.Instance);
                }
                else
                {
                    all = [];
                }
            }

            public void Process(T item, CancellationToken ct)
            {
                // Cancellation is checked before the scanned count rises, so a cancelled item is
                // never counted.
                ct.ThrowIfCancellationRequested();

                var seen = Interlocked.Increment(ref scanned);
                // Progress is reported before this item is scored. The scored figure can lag
                // behind, and it reads the value of other workers mid-flight.
                if (progress != null && seen % ProgressInterval == 0)
                {
                    progress.Report(new SearchMatchProgress(seen, Interlocked.Read(ref scored)));
                }

                var lines = linesOf(item);
                // A candidate with no lines counts as scanned but not as left out without peaks.
                if (lines.Count == 0)
                {
                    return;
                }

                var score = SearchMatchScorer.Score(
                    request.Experimental,
                    lines,
                    request.Lambda,
                    request.TwoThetaMin,
                    request.TwoThetaMax,
                    request.Options);
                // This check runs before the match test. A candidate with no lines in the window
                // is counted here and never reaches the score filter.
                if (score.CandidateLinesInWindow == 0)
                {
                    if (scorableRequest)
                    {
                        Interlocked.Increment(ref leftOutWithoutPeaks);
                    }

                    return;
                }

                // A candidate with in-window lines but no match or no merit is dropped without
                // counting toward any total.
                if (score.MatchedLines == 0 || score.FigureOfMerit <= 0.0)
                {
                    return;
                }

                Interlocked.Increment(ref scored);
                var entry = new SearchMatchRanked<T>(item, score, lines);
                // The key is only evaluated for candidates that pass every filter.
                var candidateKey = key(item);

                // One lock guards both the list and the heap. All scoring happens before the lock,
                // so only the insert is serialised.
                lock (gate)
                {
                    // With no cap, arrival order is arbitrary. Finish sorts the list, so the
                    // result does not depend on it.
                    if (all != null)
                    {
                        all.Add((entry, candidateKey));
                        return;
                    }

                    var candidate = (score.FigureOfMerit, candidateKey);
                    if (heap.Count < request.TopK!.Value)
                    {
                        heap.Enqueue(entry, candidate);
                        return;
                    }

                    // The heap is full: replace the worst survivor only when the
                    // candidate outranks it.
                    if (heap.TryPeek(out var worst, out var worstKey) &&
                        WorstFirst.Instance.Compare(candidate, worstKey) > 0)
                    {
                        heap.DequeueEnqueue(entry, candidate);
                    }
                }
            }

            /// <summary>Drains the survivors into rank order: descending score, ties broken by key.</summary>
            public SearchMatchRankResult<T> Finish()
            {
                var scannedTotal = Interlocked.Read(ref scanned);
                var scoredTotal = Interlocked.Read(ref scored);
                progress?.Report(new SearchMatchProgress(scannedTotal, scoredTotal));

                List<(SearchMatchRanked<T> Entry, long Key)> survivors;
                if (all != null)
                {
                    // The uncapped list is used directly, because Finish runs once after all
                    // workers have stopped.
                    survivors = all;
                }
                else
                {
                    survivors = new List<(SearchMatchRanked<T>, long)>(heap.Count);
                    // The heap yields the worst first. The order does not matter, because the list
                    // is re-sorted below.
                    while (heap.TryDequeue(out var entry, out var candidateKey))
                    {
                        survivors.Add((entry, candidateKey.Key));
                    }
                }

                IReadOnlyList<SearchMatchRanked<T>> ranked =
                [
                    .. survivors
                        .OrderByDescending(s => s.Entry.Score.FigureOfMerit)
                        .ThenBy(s => s.Key)
                        .Select(static s => s.Entry),
                ];

                // Read only after all work and the final progress report: Parallel ForEachAsync
                // and ForEach have finished, so counts are stable for the returned totals.
                return new SearchMatchRankResult<T>(
                    ranked,
                    scannedTotal,
                    scoredTotal,
                    Interlocked.Read(ref leftOutWithoutPeaks));
            }
        }

        /// <summary>Worst-first: lower score, then larger key, compares greater.</summary>
        private sealed class WorstFirst : IComparer<(double Score, long Key)>
        {
            public static readonly WorstFirst Instance = new();

            /// <summary>
            /// PriorityQueue removes the smallest element first. Ordering by ascending score makes
            /// the lowest score the root, and on a tie the larger key sits lower, so it is evicted
            /// first.
            /// </summary>
            public int Compare((double Score, long Key) x, (double Score, long Key) y)
            {
                var byScore = x.Score.CompareTo(y.Score);
                return byScore != 0 ? byScore : y.Key.CompareTo(x.Key);
            }
        }
    }
}
