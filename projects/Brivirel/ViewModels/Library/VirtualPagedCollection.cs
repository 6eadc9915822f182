using System.Collections;
using System.Collections.Specialized;

namespace Brivirel.ViewModels.Library;

/// <summary>
/// A read-only list of <c>totalCount</c> rows for a data grid, filled page by page: a row not yet
/// fetched reads as the placeholder and asks for its page; when the page arrives its rows replace
/// the placeholders on the UI thread.
/// </summary>
public abstract class VirtualPagedCollection<TItem> : IList, IReadOnlyList<TItem>, INotifyCollectionChanged, IDisposable
	where TItem : class
{
	private const int PageSize = 100;
	private readonly TItem placeholder;
	private readonly BaseLibrary.IUIThreadServices ui;
	private readonly Dictionary<int, TItem[]?> pages = new();
	private readonly CancellationTokenSource cancel = new();

	protected VirtualPagedCollection(TItem placeholder, BaseLibrary.IUIThreadServices ui, long totalCount)
	{
		this.placeholder = placeholder;
		this.ui = ui;
		Count = (int)System.Math.Clamp(totalCount, 0, int.MaxValue);
	}

	public event NotifyCollectionChangedEventHandler? CollectionChanged;

	public int Count { get; }

	/// <summary>Reads rows <paramref name="skip"/> to skip + take - 1 of the query.</summary>
	protected abstract Task<TItem[]> FetchPageAsync(int skip, int take, CancellationToken ct);

	public TItem this[int index]
	{
		get
		{
			if ((uint)index >= (uint)Count) throw new ArgumentOutOfRangeException(nameof(index));
			int page = index / PageSize;
			lock (pages)
			{
				if (pages.TryGetValue(page, out TItem[]? rows))
					return rows is not null && index % PageSize < rows.Length ? rows[index % PageSize] : placeholder;
				pages[page] = null;
			}
			_ = LoadPageAsync(page);
			// A page fetched at once has already replaced its placeholders (the replacements were announced
			// before this read returned): its row is handed out, not the placeholder.
			lock (pages)
				return pages.TryGetValue(page, out TItem[]? loaded) && loaded is not null && index % PageSize < loaded.Length ? loaded[index % PageSize] : placeholder;
		}
	}

	private async Task LoadPageAsync(int page)
	{
		TItem[] rows;
		try
		{
			rows = await FetchPageAsync(page * PageSize, System.Math.Min(PageSize, Count - page * PageSize), cancel.Token).ConfigureAwait(false);
		}
		catch (Exception)
		{
			// A failed page is asked again the next time one of its rows is read.
			lock (pages) pages.Remove(page);
			return;
		}
		if (cancel.IsCancellationRequested) return;
		lock (pages) pages[page] = rows;
		await ui.RunOnUIThreadAsync(() =>
		{
			for (int i = 0; i < rows.Length && !cancel.IsCancellationRequested; i++)
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Replace, rows[i], placeholder, page * PageSize + i));
		}).ConfigureAwait(false);
	}

	public void Dispose()
	{
		cancel.Cancel();
		CollectionChanged = null;
	}

	public IEnumerator<TItem> GetEnumerator()
	{
		for (int i = 0; i < Count; i++) yield return this[i];
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	object? IList.this[int index] { get => this[index]; set => throw new NotSupportedException(); }
	bool IList.IsReadOnly => true;
	bool IList.IsFixedSize => true;
	bool ICollection.IsSynchronized => false;
	object ICollection.SyncRoot => pages;
	int IList.IndexOf(object? value)
	{
		lock (pages)
			foreach (var (page, rows) in pages)
				if (rows is not null && value is TItem item && Array.IndexOf(rows, item) is var i and >= 0)
					return page * PageSize + i;
		return -1;
	}
	bool IList.Contains(object? value) => ((IList)this).IndexOf(value) >= 0;
	void ICollection.CopyTo(Array array, int index)
	{
		for (int i = 0; i < Count; i++) array.SetValue(this[i], index + i);
	}
	int IList.Add(object? value) => throw new NotSupportedException();
	void IList.Clear() => throw new NotSupportedException();
	void IList.Insert(int index, object? value) => throw new NotSupportedException();
	void IList.Remove(object? value) => throw new NotSupportedException();
	void IList.RemoveAt(int index) => throw new NotSupportedException();
}
