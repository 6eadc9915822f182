using System.Collections.ObjectModel;

namespace BaseLibrary.Collections;

public static class CollectionsExtensions
{
    public static void Foreach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
            action(item);
    }

    /// <summary>The index of the first element that is the item (or equals it), -1 when there is none.</summary>
    public static int GetIndexOf<T>(this IEnumerable<T> source, object? item)
    {
        int index = 0;
        foreach (T element in source)
        {
            if (ReferenceEquals(element, item) || Equals(element, item))
                return index;
            index++;
        }
        return -1;
    }

    /// <summary>Removes the items the list holds; items it does not hold are passed over.</summary>
    public static void RemoveIfContain<T>(this IList<T> list, params T[] items)
    {
        foreach (T item in items)
            if (list.Contains(item))
                list.Remove(item);
    }

    /// <summary>Removes the elements past the first <paramref name="count"/>.</summary>
    public static void RemoveExtras<T>(this IList<T> list, int count)
    {
        for (int i = list.Count - 1; i >= count && i >= 0; i--)
            list.RemoveAt(i);
    }

    /// <summary>Refills the target with the source's elements, in their order.</summary>
    public static void CloneTo<T>(this IEnumerable<T> source, ICollection<T> target)
    {
        target.Clear();
        foreach (T item in source)
            target.Add(item);
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T>? source) => !source.IsNullOrEmpty();

    /// <summary>True when both sequences hold the same elements in the same order.</summary>
    public static bool IsAllEqual<T>(this IEnumerable<T> source, IEnumerable<T> other) => source.SequenceEqual(other);

    /// <summary>The elements whose key has not appeared before, in their order.</summary>
    public static IEnumerable<T> GetOnlyDistinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key) => source.DistinctBy(key);

    /// <summary>Removes the last element (one Remove notification); an empty collection is left as it is.</summary>
    public static void RemoveLast<T>(this ObservableCollection<T> collection)
    {
        if (collection.Count > 0)
            collection.RemoveAt(collection.Count - 1);
    }

    /// <summary>Sorts the collection in place by the elements' text, moving items so observers see each move.</summary>
    public static void OrderObservableToString<T>(this ObservableCollection<T> collection)
    {
        var ordered = collection.OrderBy(x => x?.ToString(), StringComparer.CurrentCulture).ToList();
        for (int i = 0; i < ordered.Count; i++)
        {
            int from = collection.IndexOf(ordered[i]);
            if (from != i)
                collection.Move(from, i);
        }
    }
}
