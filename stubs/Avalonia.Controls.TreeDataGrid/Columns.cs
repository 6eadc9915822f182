// Stand-in for the column and cell models of Avalonia.Controls.TreeDataGrid (namespace
// Avalonia.Controls.Models.TreeDataGrid; not served for Avalonia 12 under MIT): text, template and hierarchical
// expander columns, shown by the TreeDataGrid stand-in as Avalonia.Controls.DataGrid columns.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace Avalonia.Controls.Models.TreeDataGrid;

public interface IColumn
{
    object? Header { get; }
}

public interface IColumn<TModel> : IColumn
{
}

/// <summary>The columns of a source, in display order.</summary>
public interface IColumns : IReadOnlyList<IColumn>
{
}

/// <summary>Column collection of a source; a change re-creates the grid's columns.</summary>
public class ColumnList<TModel> : ObservableCollection<IColumn<TModel>>, IColumns
{
    IColumn IReadOnlyList<IColumn>.this[int index] => this[index];
    IEnumerator<IColumn> IEnumerable<IColumn>.GetEnumerator() => Items.GetEnumerator();
}

/// <summary>A cell realized for reading its value.</summary>
public interface ICell
{
    object? Value { get; }
}

/// <summary>Cell of a template column: its value is the row's model.</summary>
public class TemplateCell(object? value) : ICell
{
    public object? Value { get; } = value;
}

internal sealed class TextCell(object? value) : ICell
{
    public object? Value { get; } = value;
}

public class ColumnOptions<TModel>
{
    /// <summary>False keeps a header click from sorting by this column.</summary>
    public bool? CanUserSortColumn { get; set; }
    public GridLength? MinWidth { get; set; }
    public Comparison<TModel?>? CompareAscending { get; set; }
    public Comparison<TModel?>? CompareDescending { get; set; }
}

public class TextColumnOptions<TModel> : ColumnOptions<TModel>
{
    public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
}

public class TemplateColumnOptions<TModel> : ColumnOptions<TModel>
{
}

/// <summary>The shape of a column in the grid, without its model type.</summary>
internal interface IGridColumn
{
    GridLength Width { get; }
    GridLength? MinWidth { get; }
    bool IsEditable { get; }
}

/// <summary>What the grid needs of a column: its width, its cell content, its cell value and its order.</summary>
public abstract class ColumnBase<TModel>(object? header, GridLength? width, ColumnOptions<TModel>? options) : IColumn<TModel>, IGridColumn
    where TModel : class
{
    public object? Header { get; } = header;
    internal GridLength Width { get; } = width ?? GridLength.Auto;
    internal ColumnOptions<TModel> Options { get; } = options ?? new ColumnOptions<TModel>();
    GridLength IGridColumn.Width => Width;
    GridLength? IGridColumn.MinWidth => Options.MinWidth;
    bool IGridColumn.IsEditable => IsEditable;
    internal virtual bool IsEditable => false;

    /// <summary>Builds the content of a cell; the cell sets the row's model as its DataContext.</summary>
    internal abstract Control CreateContent(TModel model);

    internal abstract ICell CreateCell(TModel model);

    /// <summary>Editor of a cell, when the column writes values back (null: read only).</summary>
    internal virtual Control? CreateEditor(TModel model) => null;

    /// <summary>Writes the editor's value back to the model.</summary>
    internal virtual void CommitEdit(TModel model, Control editor)
    {
    }

    /// <summary>Order of two models for a sort in the given direction; null when the column can't sort.</summary>
    internal Comparison<TModel?>? Comparison(ListSortDirection direction)
    {
        if (Options.CanUserSortColumn == false)
            return null;
        var given = direction == ListSortDirection.Ascending ? Options.CompareAscending : Options.CompareDescending;
        if (given is not null)
            return given;
        if (DefaultComparison() is not { } ascending)
            return null;
        return direction == ListSortDirection.Ascending ? ascending : (a, b) => ascending(b, a);
    }

    internal virtual Comparison<TModel?>? DefaultComparison() => null;
}

/// <summary>Column showing a value of the model as text; with a setter, an edited text is written back.</summary>
public class TextColumn<TModel, TValue> : ColumnBase<TModel> where TModel : class
{
    private readonly Func<TModel, TValue> getter;
    private readonly Action<TModel, TValue>? setter;

    public TextColumn(object? header, Expression<Func<TModel, TValue>> getter, GridLength? width = null,
        TextColumnOptions<TModel>? options = null)
        : this(header, getter, null, width, options)
    {
    }

    public TextColumn(object? header, Expression<Func<TModel, TValue>> getter, Action<TModel, TValue>? setter,
        GridLength? width = null, TextColumnOptions<TModel>? options = null)
        : base(header, width, options ?? new TextColumnOptions<TModel>())
    {
        this.getter = getter.Compile();
        this.setter = setter;
    }

    private TextAlignment Alignment => ((TextColumnOptions<TModel>)Options).TextAlignment;

    private string Text(TModel model) => Convert.ToString(getter(model), CultureInfo.CurrentCulture) ?? string.Empty;

    internal override Control CreateContent(TModel model)
    {
        var text = new TextBlock
        {
            Text = Text(model),
            TextAlignment = Alignment,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0),
        };
        // The text follows the model when it reports a change.
        if (model is INotifyPropertyChanged notifying)
        {
            PropertyChangedEventHandler handler = (_, _) => text.Text = Text(model);
            text.AttachedToVisualTree += (_, _) => notifying.PropertyChanged += handler;
            text.DetachedFromVisualTree += (_, _) => notifying.PropertyChanged -= handler;
        }
        return text;
    }

    internal override ICell CreateCell(TModel model) => new TextCell(getter(model));

    internal override bool IsEditable => setter is not null;

    internal override Control? CreateEditor(TModel model)
    {
        if (setter is null)
            return null;
        return new TextBox { Text = Text(model), TextAlignment = Alignment };
    }

    internal override void CommitEdit(TModel model, Control editor)
    {
        var text = ((TextBox)editor).Text;
        object? value = typeof(TValue) == typeof(string)
            ? text
            : Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue), CultureInfo.CurrentCulture);
        setter!(model, (TValue)value!);
    }

    internal override Comparison<TModel?>? DefaultComparison() =>
        (a, b) => Comparer<TValue>.Default.Compare(a is null ? default! : getter(a), b is null ? default! : getter(b));
}

/// <summary>Column whose cells are built by a data template (given, or a resource found from the cell by key).</summary>
public class TemplateColumn<TModel> : ColumnBase<TModel> where TModel : class
{
    private readonly IDataTemplate? cellTemplate;
    private readonly object? cellTemplateResourceKey;

    public TemplateColumn(object? header, IDataTemplate? cellTemplate, GridLength? width = null,
        TemplateColumnOptions<TModel>? options = null)
        : base(header, width, options)
    {
        this.cellTemplate = cellTemplate;
    }

    public TemplateColumn(object? header, object cellTemplateResourceKey, GridLength? width = null,
        TemplateColumnOptions<TModel>? options = null)
        : base(header, width, options)
    {
        this.cellTemplateResourceKey = cellTemplateResourceKey;
    }

    internal override Control CreateContent(TModel model)
    {
        if (cellTemplate is not null)
            return cellTemplate.Build(model) ?? new Control();
        // The resource is found once the cell is in the tree of the view that holds it.
        var host = new ContentControl { Content = model };
        host.AttachedToLogicalTree += (_, _) =>
        {
            if (host.ContentTemplate is null && host.TryFindResource(cellTemplateResourceKey!, out var found) && found is IDataTemplate template)
                host.ContentTemplate = template;
        };
        return host;
    }

    internal override ICell CreateCell(TModel model) => new TemplateCell(model);
}

/// <summary>
/// Column of a hierarchical source that shows the inner column's cell indented by the row's depth, after a button
/// that expands or collapses the row's children.
/// </summary>
public class HierarchicalExpanderColumn<TModel> : ColumnBase<TModel> where TModel : class
{
    private readonly ColumnBase<TModel> inner;
    private readonly Func<TModel, bool>? hasChildrenSelector;
    private readonly Func<TModel, bool>? isExpandedGetter;
    private readonly Action<TModel, bool>? isExpandedSetter;

    public HierarchicalExpanderColumn(IColumn<TModel> inner, Func<TModel, IEnumerable<TModel>?> childSelector,
        Func<TModel, bool>? hasChildrenSelector = null, Expression<Func<TModel, bool>>? isExpandedSelector = null)
        : base(inner.Header, ((ColumnBase<TModel>)inner).Width, ((ColumnBase<TModel>)inner).Options)
    {
        this.inner = (ColumnBase<TModel>)inner;
        ChildSelector = childSelector;
        this.hasChildrenSelector = hasChildrenSelector;
        if (isExpandedSelector is not null)
        {
            isExpandedGetter = isExpandedSelector.Compile();
            IsExpandedPropertyName = (isExpandedSelector.Body as MemberExpression)?.Member.Name;
            // A property that can be written keeps the expanded state in the model.
            if (isExpandedSelector.Body is MemberExpression { Member: System.Reflection.PropertyInfo { CanWrite: true } property })
                isExpandedSetter = (model, value) => property.SetValue(model, value);
        }
    }

    internal Func<TModel, IEnumerable<TModel>?> ChildSelector { get; }

    /// <summary>Name of the model property holding the expanded state, whose change re-lists the rows.</summary>
    internal string? IsExpandedPropertyName { get; }

    internal bool HasChildren(TModel model) =>
        hasChildrenSelector?.Invoke(model) ?? ChildSelector(model)?.Any() == true;

    internal bool? IsExpanded(TModel model) => isExpandedGetter?.Invoke(model);

    internal void SetExpanded(TModel model, bool value) => isExpandedSetter?.Invoke(model, value);

    internal override Control CreateContent(TModel model) => inner.CreateContent(model);

    /// <summary>The inner cell after the indent and the expand button of a row.</summary>
    internal Control CreateContent(TModel model, int depth, bool hasChildren, bool expanded, Action toggle)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(depth * 16, 0, 0, 0) };
        var button = new Button
        {
            Content = expanded ? "▾" : "▸",
            Padding = new Thickness(4, 0),
            MinWidth = 20,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        button.Click += (_, _) => toggle();
        panel.Children.Add(hasChildren ? button : new Control { Width = 20 });
        panel.Children.Add(inner.CreateContent(model));
        return panel;
    }

    internal override ICell CreateCell(TModel model) => inner.CreateCell(model);

    internal override bool IsEditable => inner.IsEditable;

    internal override Control? CreateEditor(TModel model) => inner.CreateEditor(model);

    internal override void CommitEdit(TModel model, Control editor) => inner.CommitEdit(model, editor);

    internal override Comparison<TModel?>? DefaultComparison() => inner.DefaultComparison();
}

/// <summary>The rows a grid shows: their count, and a cell of a row realized to read its value.</summary>
public interface IRows : System.Collections.Specialized.INotifyCollectionChanged
{
    int Count { get; }

    ICell RealizeCell(IColumn column, int columnIndex, int rowIndex);

    void UnrealizeCell(ICell cell, int columnIndex, int rowIndex);
}
