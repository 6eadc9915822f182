// Stand-in for the row selection of Avalonia.Controls.TreeDataGrid (namespace Avalonia.Controls.Selection; not served
// for Avalonia 12 under MIT): the models selected in a source's rows, addressed by their path in the items.
namespace Avalonia.Controls.Selection;

public interface ITreeDataGridRowSelectionModel<TModel>
{
    /// <summary>True: one row at a time; false: several.</summary>
    bool SingleSelect { get; set; }

    IndexPath AnchorIndex { get; set; }

    /// <summary>Path of the first selected model; setting it selects that model alone (an invalid path: none).</summary>
    IndexPath SelectedIndex { get; set; }

    TModel? SelectedItem { get; }

    IReadOnlyList<TModel?> SelectedItems { get; }

    event EventHandler<TreeSelectionModelSelectionChangedEventArgs<TModel>>? SelectionChanged;

    void Select(IndexPath index);

    void Clear();
}

public class TreeSelectionModelSelectionChangedEventArgs<TModel>(IReadOnlyList<TModel?> selectedItems,
    IReadOnlyList<TModel?> deselectedItems) : EventArgs
{
    public IReadOnlyList<TModel?> SelectedItems { get; } = selectedItems;
    public IReadOnlyList<TModel?> DeselectedItems { get; } = deselectedItems;
}

internal sealed class TreeDataGridRowSelectionModel<TModel>(TreeDataGridSource<TModel> source)
    : ITreeDataGridRowSelectionModel<TModel> where TModel : class
{
    private List<TModel> selected = [];
    private bool singleSelect = true;

    public bool SingleSelect
    {
        get => singleSelect;
        set
        {
            singleSelect = value;
            if (value && selected.Count > 1)
                Replace(selected.Take(1));
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public IndexPath AnchorIndex { get; set; }

    public IndexPath SelectedIndex
    {
        get => selected.Count > 0 ? source.PathOf(selected[0]) : default;
        set => Replace(source.ModelAt(value) is { } model ? [model] : []);
    }

    public TModel? SelectedItem => selected.FirstOrDefault();

    public IReadOnlyList<TModel?> SelectedItems => selected.ToList();

    public event EventHandler<TreeSelectionModelSelectionChangedEventArgs<TModel>>? SelectionChanged;

    /// <summary>Raised with SelectionChanged and when SingleSelect changes: the grid shows the selection again.</summary>
    internal event EventHandler? Changed;

    public void Select(IndexPath index)
    {
        if (source.ModelAt(index) is not { } model)
            return;
        Replace(SingleSelect ? [model] : selected.Contains(model) ? selected : [.. selected, model]);
    }

    public void Clear() => Replace([]);

    /// <summary>Makes these models the selection; raises SelectionChanged when it differs.</summary>
    internal void Replace(IEnumerable<TModel> models)
    {
        var next = models.Distinct(ReferenceEqualityComparer.Instance).Cast<TModel>().ToList();
        if (next.SequenceEqual(selected, ReferenceEqualityComparer.Instance))
            return;
        var previous = selected;
        selected = next;
        SelectionChanged?.Invoke(this, new TreeSelectionModelSelectionChangedEventArgs<TModel>(
            next.Except(previous, ReferenceEqualityComparer.Instance).Cast<TModel?>().ToList(),
            previous.Except(next, ReferenceEqualityComparer.Instance).Cast<TModel?>().ToList()));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>After the items changed: keeps the selected models that are still listed.</summary>
    internal void Retain() => Replace(selected.Where(model => source.PathOf(model).IsValid));
}
