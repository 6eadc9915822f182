using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;

namespace SolteLin.NavigationBar.Model;

/// <summary>
/// A node of the navigation bar tree: an item, the caption it shows and its children. The root is
/// the whole tree; the selected node and its ancestors are marked IsSelected.
/// </summary>
public class GOSNavigationBarTree : ReactiveObject
{
    private object? item;
    private string? caption;
    private bool isSelected;

    /// <summary>Caption of the group of children, shown with their count by ProcessTreeCaption.</summary>
    private string? childrenCaption;

    /// <summary>The caption given with the item, kept apart from the count that ProcessTreeCaption adds.</summary>
    private string? name;

    public GOSNavigationBarTree? Parent { get; private set; }

    public ObservableCollection<GOSNavigationBarTree> Children { get; } = new();

    public object? Item
    {
        get => item;
        set => this.RaiseAndSetIfChanged(ref item, value);
    }

    public string? Caption
    {
        get => caption;
        set => this.RaiseAndSetIfChanged(ref caption, value);
    }

    public bool IsSelected
    {
        get => isSelected;
        private set => this.RaiseAndSetIfChanged(ref isSelected, value);
    }

    public void SetItem(object? item, string? caption)
    {
        Item = item;
        Caption = name = caption;
    }

    /// <summary>Replaces the children by one node per item; caption names their group.</summary>
    public void SetChildren(IEnumerable? items, string? caption)
    {
        Children.Clear();
        childrenCaption = caption;
        foreach (object? child in items ?? Enumerable.Empty<object>())
            Children.Add(new GOSNavigationBarTree { Item = child, Parent = this });
    }

    public void ClearTree()
    {
        SetItem(null, null);
        childrenCaption = null;
        Children.Clear();
    }

    /// <summary>
    /// Drops the children that hold no item and captions every node by its own caption, else its
    /// item, followed by the count of a named group of children, e.g. "Quartz" or "General (2 Experimentals)".
    /// </summary>
    public void ProcessTreeCaption()
    {
        foreach (GOSNavigationBarTree empty in Children.Where(child => child.Item is null).ToList())
            Children.Remove(empty);

        name ??= caption ?? Item?.ToString();
        Caption = string.IsNullOrEmpty(childrenCaption) ? name : $"{name} ({Children.Count} {childrenCaption})";
        foreach (GOSNavigationBarTree child in Children)
            child.ProcessTreeCaption();
    }

    /// <summary>Tells the bindings that the nodes changed, which editing the children in place does not.</summary>
    public void NotifyTreeChanged()
    {
        this.RaisePropertyChanged(nameof(Item));
        this.RaisePropertyChanged(nameof(Caption));
        this.RaisePropertyChanged(nameof(Children));
        foreach (GOSNavigationBarTree child in Children)
            child.NotifyTreeChanged();
    }

    /// <summary>Marks the node and its ancestors selected and every other node not; null clears the selection.</summary>
    public void SelectFromTree(GOSNavigationBarTree? node)
    {
        GOSNavigationBarTree root = this;
        while (root.Parent is not null)
            root = root.Parent;
        root.Unselect();

        for (GOSNavigationBarTree? selected = node; selected is not null; selected = selected.Parent)
            selected.IsSelected = true;
    }

    private void Unselect()
    {
        IsSelected = false;
        foreach (GOSNavigationBarTree child in Children)
            child.Unselect();
    }
}
