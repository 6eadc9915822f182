// Stand-in for the sources of Avalonia.Controls.TreeDataGrid (ITreeDataGridSource, FlatTreeDataGridSource<T>,
// HierarchicalTreeDataGridSource<T>; not served for Avalonia 12 under MIT): they list the models given as rows -
// a hierarchical source its expanded children below their parent - in the order of the column sorted by.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;

namespace Avalonia.Controls;

public interface ITreeDataGridSource
{
    IColumns Columns { get; }

    IRows Rows { get; }

    /// <summary>Orders the rows by a column; false when the column can't sort.</summary>
    bool SortBy(IColumn? column, ListSortDirection direction);
}

/// <summary>One row of a grid: a model at its depth, with its path in the items.</summary>
internal sealed class GridRow(object model, int depth, IndexPath path, bool hasChildren, bool isExpanded, int index)
{
    public object Model { get; } = model;
    public int Depth { get; } = depth;
    public IndexPath Path { get; } = path;
    public bool HasChildren { get; } = hasChildren;
    public bool IsExpanded { get; } = isExpanded;
    public int Index { get; } = index;
}

/// <summary>What the TreeDataGrid control asks of a source, without its model type.</summary>
internal interface IGridSource : ITreeDataGridSource
{
    bool SingleSelect { get; }
    IEnumerable<object> SelectedModels { get; }
    void SelectModels(IEnumerable<object> models);
    event EventHandler? SelectionChanged;
    /// <summary>Raised before and after the rows are listed again (the grid ignores its own selection events between).</summary>
    event EventHandler<bool>? RowsResetting;
    Control CreateContent(IColumn column, GridRow row);
    Control? CreateEditor(IColumn column, GridRow row);
    void CommitEdit(IColumn column, GridRow row, Control editor);
}

/// <summary>Rows as the DataGrid lists them; a refresh replaces them all in one reset.</summary>
internal sealed class GridRows<TModel> : ObservableCollection<GridRow>, IRows
    where TModel : class
{
    public ICell RealizeCell(IColumn column, int columnIndex, int rowIndex) =>
        ((ColumnBase<TModel>)column).CreateCell((TModel)this[rowIndex].Model);

    public void UnrealizeCell(ICell cell, int columnIndex, int rowIndex)
    {
        // A realized cell holds no resources.
    }

    public event EventHandler<bool>? Resetting;

    public void ResetTo(List<GridRow> rows)
    {
        Resetting?.Invoke(this, true);
        Items.Clear();
        foreach (var row in rows)
            Items.Add(row);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        Resetting?.Invoke(this, false);
    }

}

/// <summary>The work shared by the flat and the hierarchical source.</summary>
public abstract class TreeDataGridSource<TModel> : IGridSource where TModel : class
{
    private readonly GridRows<TModel> rows;
    private readonly List<Action> unobserve = [];
    private readonly HashSet<TModel> expanded = new(ReferenceEqualityComparer.Instance);
    private IEnumerable<TModel> items;
    private Comparison<TModel?>? order;

    protected TreeDataGridSource(IEnumerable<TModel> items)
    {
        this.items = items;
        rows = new GridRows<TModel>();
        RowSelection = new TreeDataGridRowSelectionModel<TModel>(this);
        Columns.CollectionChanged += (_, _) => Refresh();
        Refresh();
    }

    public ColumnList<TModel> Columns { get; } = new();

    public IRows Rows => rows;

    /// <summary>The models listed; a new list clears the selection.</summary>
    public IEnumerable<TModel> Items
    {
        get => items;
        set
        {
            items = value;
            RowSelection.Clear();
            Refresh();
        }
    }

    public ITreeDataGridRowSelectionModel<TModel>? RowSelection { get; }

    IColumns ITreeDataGridSource.Columns => Columns;

    internal TreeDataGridRowSelectionModel<TModel> Selection => (TreeDataGridRowSelectionModel<TModel>)RowSelection!;

    private HierarchicalExpanderColumn<TModel>? Expander => Columns.OfType<HierarchicalExpanderColumn<TModel>>().FirstOrDefault();

    /// <summary>Children of a model; a flat source has none.</summary>
    protected virtual IEnumerable<TModel>? ChildrenOf(TModel model) => Expander?.ChildSelector(model);

    public bool SortBy(IColumn? column, ListSortDirection direction)
    {
        if (column is not ColumnBase<TModel> sorted || sorted.Comparison(direction) is not { } comparison)
            return false;
        order = comparison;
        Refresh();
        return true;
    }

    private bool IsExpanded(TModel model) => Expander?.IsExpanded(model) ?? expanded.Contains(model);

    internal void Toggle(GridRow row)
    {
        var model = (TModel)row.Model;
        var open = !IsExpanded(model);
        if (!expanded.Remove(model))
            expanded.Add(model);
        Expander?.SetExpanded(model, open);
        Refresh();
    }

    /// <summary>Lists the rows again: models in the sort order, each expanded model followed by its children.</summary>
    internal void Refresh()
    {
        foreach (var undo in unobserve)
            undo();
        unobserve.Clear();
        var list = new List<GridRow>();
        Add(items, 0, []);
        rows.ResetTo(list);
        Selection.Retain();

        void Add(IEnumerable<TModel>? models, int depth, int[] parent)
        {
            if (models is null)
                return;
            Watch(models);
            var indexed = models.Select((model, index) => (model, index));
            if (order is { } comparison)
                indexed = indexed.OrderBy(x => x.model, Comparer<TModel>.Create((a, b) => comparison(a, b)));
            foreach (var (model, index) in indexed.ToList())
            {
                int[] path = [.. parent, index];
                var children = ChildrenOf(model);
                var open = children is not null && IsExpanded(model);
                var hasChildren = children is not null && (Expander?.HasChildren(model) ?? false);
                list.Add(new GridRow(model, depth, new IndexPath(path), hasChildren, open, list.Count));
                if (Expander?.IsExpandedPropertyName is { } name && model is INotifyPropertyChanged notifying)
                {
                    PropertyChangedEventHandler handler = (_, e) => { if (e.PropertyName == name) Refresh(); };
                    notifying.PropertyChanged += handler;
                    unobserve.Add(() => notifying.PropertyChanged -= handler);
                }
                if (open)
                    Add(children, depth + 1, path);
            }
        }
    }

    private void Watch(IEnumerable<TModel> models)
    {
        if (models is not INotifyCollectionChanged collection)
            return;
        NotifyCollectionChangedEventHandler handler = (_, _) => Refresh();
        collection.CollectionChanged += handler;
        unobserve.Add(() => collection.CollectionChanged -= handler);
    }

    /// <summary>The model at a path in the items and their children, or null.</summary>
    internal TModel? ModelAt(IndexPath path)
    {
        if (!path.IsValid)
            return null;
        IEnumerable<TModel>? level = items;
        TModel? model = null;
        for (var i = 0; i < path.Count; i++)
        {
            model = level?.ElementAtOrDefault(path[i]);
            if (model is null)
                return null;
            level = ChildrenOf(model);
        }
        return model;
    }

    /// <summary>The path of a model in the items and their children; empty when it is not there.</summary>
    internal IndexPath PathOf(TModel model)
    {
        return Find(items, []) is { } path ? new IndexPath(path) : default;

        int[]? Find(IEnumerable<TModel>? models, int[] parent)
        {
            var index = 0;
            foreach (var candidate in models ?? [])
            {
                int[] path = [.. parent, index++];
                if (ReferenceEquals(candidate, model))
                    return path;
                if (Expander is not null && Find(ChildrenOf(candidate), path) is { } found)
                    return found;
            }
            return null;
        }
    }

    bool IGridSource.SingleSelect => RowSelection!.SingleSelect;
    IEnumerable<object> IGridSource.SelectedModels => Selection.SelectedItems.OfType<object>();
    void IGridSource.SelectModels(IEnumerable<object> models) => Selection.Replace(models.Cast<TModel>());

    event EventHandler<bool>? IGridSource.RowsResetting
    {
        add => rows.Resetting += value;
        remove => rows.Resetting -= value;
    }

    event EventHandler? IGridSource.SelectionChanged
    {
        add => Selection.Changed += value;
        remove => Selection.Changed -= value;
    }

    Control IGridSource.CreateContent(IColumn column, GridRow row) =>
        column is HierarchicalExpanderColumn<TModel> expander
            ? expander.CreateContent((TModel)row.Model, row.Depth, row.HasChildren, row.IsExpanded, () => Toggle(row))
            : ((ColumnBase<TModel>)column).CreateContent((TModel)row.Model);

    Control? IGridSource.CreateEditor(IColumn column, GridRow row) => ((ColumnBase<TModel>)column).CreateEditor((TModel)row.Model);

    void IGridSource.CommitEdit(IColumn column, GridRow row, Control editor) =>
        ((ColumnBase<TModel>)column).CommitEdit((TModel)row.Model, editor);
}

/// <summary>Source listing its items as rows, one level.</summary>
public class FlatTreeDataGridSource<TModel>(IEnumerable<TModel> items) : TreeDataGridSource<TModel>(items) where TModel : class
{
    protected override IEnumerable<TModel>? ChildrenOf(TModel model) => null;
}

/// <summary>Source listing its roots as rows; the children of an expanded row (by the expander column) follow it, indented.</summary>
public class HierarchicalTreeDataGridSource<TModel>(IEnumerable<TModel> items) : TreeDataGridSource<TModel>(items) where TModel : class
{
}
