using System.Collections.ObjectModel;

namespace Brivirel.ViewModels.Chart;

/// <summary>Declarative description of one series the chart should display: a
/// stable key used to preserve the series instance across re-renders (so its
/// appearance - colour, stroke - survives the data being replaced), a factory
/// for a fresh instance when none exists yet, and an optional styling step
/// re-applied every render, including to a reused instance.</summary>
public readonly struct SeriesSlot<T> where T : class
{
    /// <summary>Stable identity used to reuse the series instance across renders.</summary>
    public string Key { get; }

    /// <summary>Creates a series instance. Invoked only on a cache miss.</summary>
    public Func<T> Factory { get; }

    /// <summary>Applies the series' data and per-render styling. May be null.</summary>
    public Action<T>? Apply { get; }

    public SeriesSlot(string key, Func<T> factory, Action<T>? apply = null)
    {
        // A null key would break the dictionary lookup in Reconcile, so it is rejected here rather
        // than on first use.
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Factory = factory ?? throw new ArgumentNullException(nameof(factory));
        Apply = apply;
    }
}

/// <summary>
/// Reconciles a chart's data collection against a desired, keyed set of series
/// instead of rebuilding it from scratch each render.
/// </summary>
/// <remarks>
/// <para>
/// Assigning a fresh collection on each render creates and attaches a new
/// instance for <i>every</i> series on <i>every</i> render, which is costly
/// for anything observing the collection.
/// </para>
/// <para>
/// <see cref="Reconcile"/> instead works incrementally against the single
/// collection bound at creation: it keeps each keyed series alive across
/// renders (updated via its <c>Apply</c>) rather than discarded, moves
/// survivors to their new position, inserts new instances, and drops only
/// series that genuinely left the desired set.
/// </para>
/// </remarks>
public sealed class ChartSeriesReconciler<T> where T : class
{
    private readonly Dictionary<string, T> _byKey = [];

    /// <summary>
    /// Reconciles <paramref name="series"/> so that its first
    /// <paramref name="baseCount"/> items are the pre-existing (data) series and
    /// the remaining items are <paramref name="desired"/> exactly, in order.
    /// </summary>
    public void Reconcile(ObservableCollection<T> series, int baseCount, IReadOnlyList<SeriesSlot<T>> desired)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(desired);

        // A baseCount out of range is clamped rather than rejected, so all later positions stay
        // inside the collection.
        if (baseCount < 0)
            baseCount = 0;
        if (baseCount > series.Count)
            baseCount = series.Count;

        int desiredCount = desired.Count;
        // Desired slots that share a key resolve to the same instance, and that instance is then
        // moved between the positions those slots claim.
        var resolved = desiredCount == 0 ? [] : new T[desiredCount];
        // Keys that produced a series this render; cache eviction below is
        // driven by this set rather than by absence from the collection.
        var resolvedKeys = new HashSet<string>(desiredCount);
        for (int i = 0; i < desiredCount; i++)
        {
            var slot = desired[i];
            // The cache is keyed by string alone, so a key reused for a different kind of series
            // returns the old instance and never calls Factory.
            if (!_byKey.TryGetValue(slot.Key, out var instance))
            {
                instance = slot.Factory();
                _byKey[slot.Key] = instance;
            }
            // Apply unconditionally, even to a brand-new instance, so the item
            // resolved below is the same object whose appearance is in force —
            // never a reused instance with yesterday's colour and today's points.
            slot.Apply?.Invoke(instance);
            resolved[i] = instance;
            resolvedKeys.Add(slot.Key);
        }

        // Position pass: hoist each desired item to its final slot via in-place
        // move. By the time position i is fixed, every position before it is
        // already resolved[0..i-1], so the moves of earlier items never disturb
        // them; survivors that happen to be in order are not moved at all.
        for (int i = 0; i < desiredCount; i++)
        {
            // Desired items always start right after the base items, so the base prefix is never
            // moved or removed.
            int want = baseCount + i;
            T item = resolved[i];
            if (want < series.Count && ReferenceEquals(series[want], item))
                continue;

            // The search starts at baseCount, so an instance that sits in the base prefix is
            // treated as absent and inserted again.
            int from = IndexOfReference(series, item, baseCount, series.Count);
            // At this point every slot before want holds resolved[0..i-1], so from is always
            // greater than want and the move only shifts later items.
            if (from >= 0)
            {
                // Present but elsewhere (reorder/splice): hoist it.
                series.Move(from, want);
            }
            else if (want <= series.Count)
            {
                // Fresh instance: insert it at its slot.
                series.Insert(want, item);
            }
        }

        // Tail trim: drop only genuine leftovers past the desired set.
        while (series.Count > baseCount + desiredCount)
            series.RemoveAt(series.Count - 1);

        // Bound the cache to the keys currently in play: evict entries no
        // desired slot claimed this render. Re-adding a previously-evicted
        // series simply recreates it. Every *present* series is in the
        // current desired set, so this can never evict one the collection
        // still references.
        if (_byKey.Count > resolvedKeys.Count)
        {
            // Keys are gathered first and removed afterwards, because removing from a Dictionary
            // while enumerating its Keys throws.
            List<string>? evicted = null;
            foreach (string key in _byKey.Keys)
            {
                if (!resolvedKeys.Contains(key))
                    (evicted ??= []).Add(key);
            }
            if (evicted is not null)
                foreach (string key in evicted)
                    _byKey.Remove(key);
        }
    }

    /// <summary>Forgets all cached series identity. Call this when the *user base*
    /// is replaced (a new sample) so series drawn for the old data are not
    /// preserved across the transition.</summary>
    public void Reset() => _byKey.Clear();

    /// <summary>
    /// The match is by reference because two distinct series may compare equal by value, and only
    /// the cached instance counts.
    /// </summary>
    private static int IndexOfReference(ObservableCollection<T> series, T item, int start, int end)
    {
        for (int i = start; i < end; i++)
            if (ReferenceEquals(series[i], item))
                return i;
        return -1;
    }
}
