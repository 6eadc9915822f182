namespace Brivirel.ViewModels.Library;

/// <summary>
/// Bounded back-stack for the Works hub's path selector. This keeps a capped
/// stack the way a file manager does, pruning entries whose path no longer resolves.
///
/// Not thread-safe: every call is expected to happen on the UI thread.
/// </summary>
public sealed class LibraryNavigationHistory<T> where T : class
{
  /// <summary>Enough for a deep drill-down; small enough for the stack walk to stay trivial.</summary>
  private const int Capacity = 100;

  /// <summary>
  /// The head of the list is the most recent entry.
  /// </summary>
  private readonly LinkedList<T> entries = new();

  /// <summary>
  /// Records the path the user is leaving so "go before" can return to it. Consecutive
  /// duplicates are dropped; the oldest entry falls off the far end past the cap.
  /// </summary>
  public void Push (T previous)
  {
    LinkedListNode<T>? front = entries.First;
    // Only the head is compared, by reference, so an equal but different object, or a path seen
    // earlier, is still pushed.
    if (front is not null && ReferenceEquals (front.Value, previous))
      return;

    entries.AddFirst (previous);
    // Past the cap the oldest entry is dropped: pushing item 101 removes the first one pushed.
    if (entries.Count > Capacity)
      entries.RemoveLast ();
  }

  /// <summary>
  /// Walks past entries that no longer exist until one resolves. Entries the user
  /// is currently on are dropped rather than popped, so going back to where you are goes
  /// one step further instead of staying put.
  /// </summary>
  public bool TryBack (T current, Func<T, bool> exists, out T? target)
  {
    ArgumentNullException.ThrowIfNull (exists);

    LinkedListNode<T>? node;
    while ((node = entries.First) is not null)
      {
      // Entries are removed even when skipped, so stale or current ones never come back on a later
      // call.
      entries.RemoveFirst ();
      if (ReferenceEquals (node.Value, current) || !exists (node.Value))
        continue;

      target = node.Value;
      return true;
      }

    target = null;
    return false;
  }

  /// <summary>
  /// True when the stack holds an entry, other than the current one, that still exists.
  /// </summary>
  public bool CanGoBack (T current, Func<T, bool> exists)
  {
    ArgumentNullException.ThrowIfNull (exists);
    // This only reads and removes nothing, so it can report true even when TryBack will later skip
    // entries that stop existing in between.
    return entries.Any (e => !ReferenceEquals (e, current) && exists (e));
  }
}
