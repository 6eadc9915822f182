/*
 * Shows an error popup when the pointer rests over a bad spot in the editor. Each pointer move
 * restarts a 500 ms timer. When the timer fires, the last pointer position is mapped to a document
 * offset. The code first checks that line for identifiers that start with a digit. If none is
 * under the pointer, it checks whether the line's first word is invalid in its block context. One
 * popup is built lazily and reused. It is hidden when nothing applies or the pointer leaves the
 * view. Dispose unhooks the events and detaches the popup.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit.Rendering;
using Brivirel.Services;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Shows a tooltip with an error message when the first word of a command
/// (or a control-structure keyword) is not valid in the current block context.
/// Uses a delayed hover (tooltip-like) in the editor — not at the caret position.
/// </summary>
internal sealed class PelreniaFirstWordTooltipProvider : IDisposable
{
    private const int HoverDelayMs = 500;
    private const string DigitIdentifierMessage =
        "'{0}' is not a valid identifier: identifiers cannot start with a digit.";

    private readonly TextView _textView;
    private readonly IReadOnlyList<PelreniaCompletionData> _entries;
    private readonly DispatcherTimer _hoverTimer;
    /// <summary>
    /// Pointer position in text-view coordinates, stored on each move and read when the timer
    /// ticks.
    /// </summary>
    private Point _lastPointerPos;
    private bool _disposed;

    private Popup? _popup;
    private TextBlock? _popupText;

    public PelreniaFirstWordTooltipProvider(TextView textView, IEnumerable<PelreniaCompletionData> entries)
    {
        ArgumentNullException.ThrowIfNull(textView);
        ArgumentNullException.ThrowIfNull(entries);

        _textView = textView;
        // An existing list is kept as is; any other sequence is copied once, so repeated hover
        // checks never re-enumerate the caller's source.
        _entries = entries is IReadOnlyList<PelreniaCompletionData> list ? list : [.. entries];

        _hoverTimer = new DispatcherTimer(DispatcherPriority.Normal)
        {
            Interval = TimeSpan.FromMilliseconds(HoverDelayMs)
        };
        _hoverTimer.Tick += OnHoverTimerTick;

        _textView.PointerMoved += OnPointerMoved;
        _textView.PointerExited += OnPointerExited;
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        _lastPointerPos = e.GetPosition(_textView);
        // Stopping before starting resets the interval, so the tick comes only after the pointer
        // has stayed still for a full 500 ms.
        _hoverTimer.Stop();
        _hoverTimer.Start();
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        _hoverTimer.Stop();
        ClosePopup();
    }

    private void OnHoverTimerTick(object? sender, EventArgs e)
    {
        // Stopping here makes the tick fire once per rest. A popup left over from an earlier spot
        // is closed when the new position yields nothing.
        _hoverTimer.Stop();
        if (!TryShowTooltip(_lastPointerPos))
            ClosePopup();
    }

    private bool TryShowTooltip(Point pointerPos)
    {
        if (_textView.Document is null || !_textView.VisualLinesValid)
            return false;

        // The pointer position is relative to the viewport, so the scroll offset is added to get
        // the visual document position that GetPositionFloor expects.
        var posOpt = _textView.GetPositionFloor(pointerPos + _textView.ScrollOffset);
        if (posOpt is null)
            return false;

        var documentText = _textView.Document.Text;
        var lineNo = posOpt.Value.Line;
        var line = _textView.Document.GetLineByNumber(lineNo);
        var lineStart = line.Offset;
        var lineEnd = line.EndOffset;

        // An empty line (start equal to end) or a line reaching past the text shows nothing.
        if (lineStart >= lineEnd || lineEnd > documentText.Length)
            return false;

        var pointerOffset = _textView.Document.GetOffset(posOpt.Value.Line, posOpt.Value.Column);

        foreach (var (digitStart, digitEnd) in PelreniaCodeCompletionContextHelper.FindInvalidDigitIdentifiers(
                     documentText, lineStart, lineEnd))
        {
            // Spans are half-open: for a span 10..13, offsets 10–12 match and offset 13, just
            // after the span, does not.
            if (pointerOffset < digitStart || pointerOffset >= digitEnd)
                continue;

            // A digit-identifier hit wins and returns at once, so the first-word check never runs
            // for it.
            OpenPopup(string.Format(DigitIdentifierMessage, documentText[digitStart..digitEnd]), pointerPos);
            return true;
        }

        // If the first word found from lineStart ends beyond this line, it belongs to a later line
        // and the hover is ignored.
        if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(
                documentText, lineStart, out var firstWordStart, out var firstWordEnd, out var firstWord) ||
            firstWordEnd > lineEnd)
            return false;

        if (pointerOffset < firstWordStart || pointerOffset >= firstWordEnd)
            return false;

        // First words that start with a digit get no block-context message.
        if (char.IsDigit(firstWord[0]))
            return false;

        // Variable declarations are exempt from the first-word check.
        if (PelreniaCodeCompletionContextHelper.IsVariableDeclaration(documentText, firstWordEnd))
            return false;

        PelreniaBlockContext blockContext;
        try
        {
            // Any exception from the context analysis only suppresses the popup instead of
            // escaping from the timer tick.
            blockContext = PelreniaCodeCompletionContextHelper.GetBlockContext(
                documentText, firstWordStart);
        }
        catch
        {
            return false;
        }

        if (PelreniaCompletionPresenter.IsFirstWordValidInContext(firstWord, _entries, blockContext))
            return false;

        var message =
            PelreniaCompletionPresenter.GetFirstWordErrorMessage(firstWord, _entries, blockContext);
        // An invalid word with no message still shows no popup.
        if (string.IsNullOrEmpty(message))
            return false;

        OpenPopup(message, pointerPos);
        return true;
    }

    private void OpenPopup(string message, Point pointerPos)
    {
        EnsurePopupCreated();

        _popupText!.Text = message;
        // The anchor is a 1×1 rect placed 18 units below the pointer, relative to the text view.
        _popup!.PlacementRect = new Rect(pointerPos.X, pointerPos.Y + 18, 1, 1);

        // If the popup is already open, only its text and position are updated.
        if (_popup.IsOpen)
            return;

        _popup.IsOpen = true;
    }

    private void EnsurePopupCreated()
    {
        if (_popup is not null)
            return;

        _popupText = new TextBlock
        {
            Padding = new Thickness(8, 4),
            MaxWidth = 450,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            FontSize = 12
        };

        var border = new Border
        {
            Padding = new Thickness(2),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Child = _popupText
        };

        // The popup is neither light-dismissed nor focusable, so the editor keeps focus; this
        // class closes it itself.
        _popup = new Popup
        {
            IsLightDismissEnabled = false,
            Focusable = false,
            PlacementTarget = _textView,
            Placement = PlacementMode.Bottom,
            Child = border
        };

        ((ISetLogicalParent)_popup).SetParent(TopLevel.GetTopLevel(_textView));

        // Brushes are resolved once, from the theme active at creation. The hard-coded colours
        // apply only when a resource is missing.
        var theme = _textView.ActualThemeVariant;

        border.Background = GetBrush("ToolTipBackground", theme)
            ?? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#2D2D30"));
        border.BorderBrush = GetBrush("ToolTipBorderBrush", theme)
            ?? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Gray);
        _popupText.Foreground = GetBrush("ToolTipForeground", theme)
            ?? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.WhiteSmoke);
    }

    private Avalonia.Media.IBrush? GetBrush(string key, Avalonia.Styling.ThemeVariant theme)
    {
        // A missing key, or a resource that is not a brush, yields null, so the caller falls back.
        _textView.TryGetResource(key, theme, out var resourceObj);
        return resourceObj as Avalonia.Media.IBrush;
    }

    private void ClosePopup()
    {
        if (_popup is { IsOpen: true })
            _popup.IsOpen = false;
    }

    public void Dispose()
    {
        // Repeated calls do nothing after the first.
        if (_disposed)
            return;

        _disposed = true;
        _hoverTimer.Stop();
        _hoverTimer.Tick -= OnHoverTimerTick;
        _textView.PointerMoved -= OnPointerMoved;
        _textView.PointerExited -= OnPointerExited;
        ClosePopup();

        if (_popup is not null)
        {
            // Clearing the child and the logical parent removes the popup's links to the border
            // and the top level.
            _popup.Child = null;
            ((ISetLogicalParent)_popup).SetParent(null);
        }
    }
}
