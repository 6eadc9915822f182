/*
 * Drives a custom completion list for a TextEditor inside a non-focusable Popup whose child is a
 * horizontal row: the framed ListBox, and to its right a host that shows the selected item's
 * Description control. Show stores the full item set and the range to replace, selects the first
 * item, attaches the popup to the editor's top-level once and anchors it under the start offset.
 * SelectByPrefix then narrows the visible list from the stored set, and the Select methods move
 * the highlight. RequestComplete, also reached by a left click on a row, hides the popup, has the
 * item replace the clamped range and raises Completed with the IsValue0 flag captured before Hide
 * cleared it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Всплывающий список автодополнения Pelrenia с колонкой описания
/// выбранного пункта справа от списка.
/// </summary>
internal sealed class PelreniaCompletionPopup
{
    private const double MaxListHeight = 220;
    private const double MinListWidth = 140;
    /// <summary>
    /// Number of rows that SelectPageUp and SelectPageDown jump; MoveSelection clamps the result at
    /// the list ends.
    /// </summary>
    private const int PageStep = 8;

    private readonly TextEditor _editor;
    private readonly ListBox _listBox;
    private readonly Border _listBorder;
    private readonly Border _outerBorder;
    private readonly ContentControl _descriptionHost;
    private readonly Popup _popup;

    /// <summary>
    /// Unfiltered set from the last Show. SelectByPrefix always filters from this set rather than
    /// from the list currently shown, so shortening the prefix brings items back.
    /// </summary>
    private List<ICompletionData> _allItems = new();
    /// <summary>
    /// Set once the popup has a logical parent, so EnsureParented attaches it at most once.
    /// </summary>
    private bool _parented;

    public PelreniaCompletionPopup(TextEditor editor)
    {
        ArgumentNullException.ThrowIfNull(editor);
        _editor = editor;

        _listBox = new ListBox
        {
            Focusable = false,
            SelectionMode = SelectionMode.Single,
            MaxHeight = MaxListHeight,
            MinWidth = MinListWidth,
            Padding = new Thickness(2),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            // Список только показывает варианты: ни он, ни его пункты не
            // должны забирать фокус у редактора при клике.
            ItemTemplate = new FuncDataTemplate<ICompletionData>(
                (data, _) =>
                {
                    // Items whose Content is not a Control fall back to a plain TextBlock with
                    // their Text. With recycling off, each row keeps the control built for its own
                    // item.
                    return data?.Content as Control
                        ?? new TextBlock { Text = data?.Text };
                },
                supportsRecycling: false),
        };
        _listBox.Styles.Add(new Style(s => s.OfType<ListBoxItem>())
        {
            Setters = { new Setter(InputElement.FocusableProperty, false) },
        });

        // Keeps the description column in step with selection changes the ListBox makes itself,
        // such as the index changes in MoveSelection or a reset after a new ItemsSource.
        _listBox.SelectionChanged += (_, _) => UpdateDescription();
        // Registered for both tunnel and bubble with handledEventsToo, so the handler still runs
        // when another element on the route has already marked the press handled.
        _listBox.AddHandler(
            InputElement.PointerPressedEvent,
            OnItemPointerPressed,
            RoutingStrategies.Tunnel | RoutingStrategies.Bubble,
            handledEventsToo: true);

        // Описание — отдельная колонка справа от списка.
        _descriptionHost = new ContentControl
        {
            IsVisible = false,
            MaxWidth = 440,
            VerticalAlignment = VerticalAlignment.Top,
        };

        _listBorder = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(1),
            Child = _listBox,
        };

        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(_listBorder);
        row.Children.Add(_descriptionHost);

        _outerBorder = new Border
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Child = row,
        };

        // Light dismiss is off, so clicks elsewhere do not close the popup and the owner must call
        // Hide. UpdatePosition sets the placement rectangle relative to the TextView named here as
        // the target.
        _popup = new Popup
        {
            IsLightDismissEnabled = false,
            Focusable = false,
            PlacementTarget = _editor.TextArea.TextView,
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            Child = _outerBorder,
        };
    }

    /// <summary>Срабатывает после вставки через <see cref="RequestComplete"/>.</summary>
    public event EventHandler<bool>? Completed;

    public bool IsOpen => _popup.IsOpen;

    /// <summary>
    /// Flag kept for the caller. Every Hide resets it to false, and RequestComplete passes its
    /// earlier value as the Completed argument.
    /// </summary>
    public bool IsValue0 { get; set; }

    /// <summary>
    /// Start of the range RequestComplete replaces. StartOffset and EndOffset may be out of order
    /// or past the end of the document; both are clamped where they are used.
    /// </summary>
    public int StartOffset { get; set; }

    public int EndOffset { get; set; }

    public ICompletionData? SelectedItem
    {
        get => _listBox.SelectedItem as ICompletionData;
        set
        {
            // The setter refreshes the description directly, in addition to the SelectionChanged
            // handler, so it is also current when the selection itself did not change.
            _listBox.SelectedItem = value;
            UpdateDescription();
        }
    }

    /// <summary>
    /// Copies the visible, possibly filtered list into a new array on every read, and returns an
    /// empty array when no items source is set.
    /// </summary>
    public IReadOnlyList<ICompletionData> CurrentList
        => _listBox.ItemsSource
            ?.Cast<ICompletionData>()
            .ToArray()
            ?? Array.Empty<ICompletionData>();

    public void ApplyTheme(bool isDark)
    {
        _outerBorder.Background = Brushes.Transparent;
        // Непрозрачный бокс с акцентным ободком — список читается
        // на любом фоне редактора.
        IBrush boxBackground = new SolidColorBrush(isDark
            ? Colors.Black
            : Colors.White);
        // Only the list frame is opaque; the outer border and the ListBox stay transparent, and
        // the description column draws its own frame.
        _listBorder.Background = boxBackground;
        // When the accent resource cannot be resolved, a fixed RGB brush is used instead.
        _listBorder.BorderBrush = ResolveAccentBrush()
            ?? new SolidColorBrush(isDark
                ? Color.FromRgb(0x00, 0x7A, 0xCC)
                : Color.FromRgb(0x00, 0x7A, 0xCC));
        _listBox.Background = Brushes.Transparent;
    }

    private IBrush? ResolveAccentBrush()
    {
        // Returns null when there is no running application, or when the key is absent or not an
        // IBrush, which lets ApplyTheme use its fallback.
        var variant = Application.Current?.ActualThemeVariant;
        if (variant is null)
        {
            return null;
        }

        return Application.Current!.TryFindResource(
                "Brivirel.Brush.Accent",
                variant,
                out var brush)
            && brush is IBrush resolved
                ? resolved
                : null;
    }

    /// <summary>
    /// Показать список с полным набором пунктов; фильтрация — через
    /// <see cref="SelectByPrefix"/>.
    /// </summary>
    public void Show(IEnumerable<ICompletionData> items, int startOffset, int endOffset)
    {
        // The items are materialised once, so later filtering does not enumerate the caller's
        // sequence again.
        _allItems = items.ToList();
        StartOffset = startOffset;
        EndOffset = endOffset;
        _listBox.ItemsSource = _allItems;
        SelectedItem = _allItems.Count > 0 ? _allItems[0] : null;

        // The popup is parented and positioned before it opens. The position is recomputed on
        // every Show, so a call while the popup is already open swaps the items and moves it.
        EnsureParented();
        UpdatePosition();

        if (!_popup.IsOpen)
        {
            _popup.IsOpen = true;
        }
    }

    public void Hide()
    {
        if (_popup.IsOpen)
        {
            _popup.IsOpen = false;
        }

        IsValue0 = false;
    }

    public void SelectPrevious() => MoveSelection(-1);

    public void SelectNext() => MoveSelection(1);

    public void SelectPageUp() => MoveSelection(-PageStep);

    public void SelectPageDown() => MoveSelection(PageStep);

    private void MoveSelection(int delta)
    {
        int count = _listBox.ItemCount;
        if (count == 0)
        {
            return;
        }

        int current = _listBox.SelectedIndex;
        if (current < 0)
        {
            // With no selection, moving forward starts just before the first row and moving back
            // starts just after the last. For example, with 10 items, SelectPrevious lands on
            // index 9 and SelectPageUp on index 2.
            current = delta > 0 ? -1 : count;
        }

        // For example, SelectPageDown from index 5 of 10 gives 13, which is clamped to the last
        // index, 9.
        int next = Math.Clamp(current + delta, 0, count - 1);
        _listBox.SelectedIndex = next;
        ScrollSelectedIntoView();
    }

    /// <summary>
    /// Подставляет выбранный пункт в текст с заменой диапазона
    /// <c>[StartOffset; EndOffset)</c>.
    /// </summary>
    public bool RequestComplete(EventArgs insertionRequestEventArgs)
    {
        var item = SelectedItem;
        if (item is null || _editor.Document is null)
        {
            Hide();
            return false;
        }

        // Copied before Hide, because Hide resets IsValue0 to false.
        bool value0 = IsValue0;
        // End is raised to at least Start and capped at the document length, and Start is capped
        // at End. For example, Start 5 and End 3 give the empty segment 5..5, and Start 120 with
        // End 130 in a 100-character document give 100..100.
        int safeEnd = Math.Min(Math.Max(EndOffset, StartOffset), _editor.Document.TextLength);
        int safeStart = Math.Min(StartOffset, safeEnd);

        var segment = new TextSegment
        {
            StartOffset = safeStart,
            EndOffset = safeEnd,
        };

        // The popup is closed before the document is edited, so the item's Complete runs with the
        // list already hidden.
        Hide();
        item.Complete(_editor.TextArea, segment, insertionRequestEventArgs);
        Completed?.Invoke(this, value0);

        return true;
    }

    /// <summary>
    /// Фильтрует список по префиксу и выбирает пункт с лучшим совпадением
    /// (если совпадений нет — список пустеет и возвращается false).
    /// </summary>
    public bool SelectByPrefix(string prefix)
    {
        // An empty or null prefix restores the full list, selects its first item and reports
        // whether there is anything to choose.
        if (string.IsNullOrEmpty(prefix))
        {
            _listBox.ItemsSource = _allItems;
            SelectedItem = _allItems.Count > 0 ? _allItems[0] : null;
            ScrollSelectedIntoView();

            return _allItems.Count > 0;
        }

        // Only items with a non-negative match quality stay visible.
        var filtered = _allItems
            .Where(item => PelreniaCompletionPresenter.GetMatchQuality(item.Text, prefix, true) >= 0)
            .ToList();

        _listBox.ItemsSource = filtered;

        if (filtered.Count == 0)
        {
            SelectedItem = null;
            return false;
        }

        // Keeps the first item with the highest quality, because a later item replaces it only
        // when its quality is strictly greater. For example, qualities 2, 5, 5 select the second
        // item.
        ICompletionData best = filtered[0];
        int bestQuality = PelreniaCompletionPresenter.GetMatchQuality(best.Text, prefix, true);
        foreach (var item in filtered.Skip(1))
        {
            int quality = PelreniaCompletionPresenter.GetMatchQuality(item.Text, prefix, true);
            if (quality <= bestQuality)
            {
                continue;
            }

            best = item;
            bestQuality = quality;
        }

        SelectedItem = best;
        ScrollSelectedIntoView();

        return true;
    }

    public void ScrollIntoView(ICompletionData item)
    {
        _listBox.ScrollIntoView(item);
    }

    private void ScrollSelectedIntoView()
    {
        if (_listBox.SelectedItem is not null)
        {
            _listBox.ScrollIntoView(_listBox.SelectedItem);
        }
    }

    private void OnItemPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press completes an item; other buttons do nothing here.
        if (!e.GetCurrentPoint(_listBox).Properties.IsLeftButtonPressed)
        {
            return;
        }

        var point = e.GetPosition(_listBox);
        // Each hit visual is walked up through its visual ancestors until one carries an
        // ICompletionData DataContext, which identifies the clicked row. Hits with no such
        // ancestor do nothing.
        foreach (var visual in _listBox.GetVisualsAt(point))
        {
            for (var current = visual; current is not null; current = current.GetVisualParent())
            {
                if (current is not StyledElement itemElement
                    || itemElement.DataContext is not ICompletionData data)
                {
                    continue;
                }

                // Selecting the item first makes RequestComplete insert the clicked item rather
                // than the keyboard selection.
                SelectedItem = data;
                RequestComplete(e);
                e.Handled = true;

                // После вставки возвращаем фокус редактору.
                if (_editor.IsEnabled && !_editor.TextArea.IsFocused)
                {
                    _editor.TextArea.Focus();
                }

                return;
            }
        }
    }

    private void UpdateDescription()
    {
        // Only a Control description is shown. Any other value, or no selection, hides the column,
        // and the row shrinks to the list width.
        if (SelectedItem?.Description is Control content)
        {
            _descriptionHost.Content = content;
            _descriptionHost.IsVisible = true;
        }
        else
        {
            _descriptionHost.Content = null;
            _descriptionHost.IsVisible = false;
        }
    }

    private void EnsureParented()
    {
        if (_parented)
        {
            return;
        }

        // If the editor is not yet in a visual tree, no top-level is found, and the attempt is
        // repeated on the next Show.
        if (TopLevel.GetTopLevel(_editor.TextArea) is { } owner)
        {
            ((ISetLogicalParent)_popup).SetParent(owner);
            _parented = true;
        }
    }

    private void UpdatePosition()
    {
        if (_editor.Document is null)
        {
            return;
        }

        var textView = _editor.TextArea.TextView;
        // StartOffset is settable from outside and is not checked, so it is clamped into the range
        // 0 to TextLength before it is turned into a line and column.
        int safeStart = Math.Clamp(StartOffset, 0, _editor.Document.TextLength);
        var position = new TextViewPosition(_editor.Document.GetLocation(safeStart));
        // LineBottom anchors the popup just below the text line that holds the start offset.
        var point = textView.GetVisualPosition(
            position,
            AvaloniaEdit.Rendering.VisualYPosition.LineBottom);
        // GetVisualPosition returns document coordinates; subtracting the scroll offset turns them
        // into TextView coordinates. For example, a line bottom at Y 400 with the view scrolled by
        // 300 gives Y 100.
        var offset = textView.ScrollOffset;
        // A 1×1 rectangle acts as the anchor point, and BottomEdgeAlignedLeft places the popup's
        // left edge below it.
        _popup.PlacementRect = new Rect(
            point.X - offset.X,
            point.Y - offset.Y,
            1,
            1);
    }
}
