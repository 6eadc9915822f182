using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaEdit.Rendering;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Hover provider for Pelrenia Engine error annotations and pre-query validation errors.
/// Shows a tooltip when the cursor hovers for at least 500ms over a position
/// that has a corresponding diagnostic.
/// </summary>
internal sealed partial class PelreniaEngineErrorTooltipProvider : IDisposable
{
    private const int HoverDelayMs = 500;

    private readonly AvaloniaEdit.Rendering.TextView _textView;
    private readonly PelreniaEngineErrorRenderer _renderer;
    private readonly DispatcherTimer _hoverTimer;

    private Point _lastPointerPos;
    private bool _disposed;

    private Popup? _popup;
    private TextBlock? _popupText;

    public PelreniaEngineErrorTooltipProvider(AvaloniaEdit.Rendering.TextView textView, PelreniaEngineErrorRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(textView);
        ArgumentNullException.ThrowIfNull(renderer);

        _textView = textView;
        _renderer = renderer;

        _hoverTimer = new DispatcherTimer(DispatcherPriority.Normal)
        {
            Interval = System.TimeSpan.FromMilliseconds(HoverDelayMs)
        };
        _hoverTimer.Tick += OnHoverTimerTick;

        _textView.PointerMoved += OnPointerMoved;
        _textView.PointerExited += OnPointerExited;
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        _lastPointerPos = e.GetPosition(_textView);
        // Restarting on every move means the tooltip only appears after the pointer has stayed
        // still for the full hover delay.
        _hoverTimer.Stop();
        _hoverTimer.Start();
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        // Leaving the view cancels any pending show and hides an open tooltip, so it never lingers
        // outside the editor.
        _hoverTimer.Stop();
        ClosePopup();
    }

    private void OnHoverTimerTick(object? sender, System.EventArgs e)
    {
        // One-shot: the timer is stopped so the same position is not re-evaluated every interval
        // while the pointer rests.
        _hoverTimer.Stop();
        // A rest over text without a diagnostic hides any tooltip left from an earlier position.
        if (!TryShowTooltip(_lastPointerPos))
            ClosePopup();
    }

    private bool TryShowTooltip(Point pointerPos)
    {
        // Position lookup needs built visual lines; without them nothing is shown rather than
        // mapping against stale layout.
        if (_textView.Document is null || !_textView.VisualLinesValid)
            return false;

        // The pointer position is in viewport coordinates, so the scroll offset is added to reach
        // document-space visual positions.
        var pos = _textView.GetPositionFloor(pointerPos + _textView.ScrollOffset);
        if (pos is null)
            return false;

        int offset = _textView.Document.GetOffset(pos.Value.Line, pos.Value.Column);
        var diagnostic = _renderer.FindAt(offset);
        if (diagnostic is null)
            return false;

        OpenPopup(diagnostic.Message, pointerPos);
        return true;
    }

    private void OpenPopup(string message, Point pointerPos)
    {
        EnsurePopupCreated();

        _popupText!.Text = message;
        // The 16 px vertical offset puts the tooltip just below the pointer instead of under it,
        // so it does not cover the hovered text.
        _popup!.PlacementRect = new Rect(pointerPos.X, pointerPos.Y + 16, 1, 1);

        // Reusing the open popup only updates its text and position, avoiding a close/reopen
        // flicker while moving between diagnostics.
        if (!_popup.IsOpen)
            _popup.IsOpen = true;
    }

    private void EnsurePopupCreated()
    {
        // The popup is built lazily once and reused for every later hover.
        if (_popup is not null)
            return;

        // Resources are resolved against the view's current theme variant at creation time; a
        // later theme switch does not restyle an existing popup.
        var theme = _textView.ActualThemeVariant;

        // Text block inside the border
        var textBlock = new TextBlock { Padding = new Thickness(8, 4) };
        textBlock.MaxWidth = 450;
        textBlock.TextWrapping = TextWrapping.Wrap;
        // Falls back to 12 when the font resource is missing or is not a double.
        textBlock.FontSize = GetDouble("Brivirel.Font.Body", theme) ?? 12;
        textBlock.Foreground = GetBrush("Brivirel.Brush.Text", theme);
        _popupText = textBlock;

        // Themed border — Background from theme (popup presenter is not inside
        // any theme tree, so StaticResource markup cannot resolve).
        // Red border reinforces the error nature of the tooltip.
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4),
            Child = _popupText,
            Background = GetBrush("Brivirel.Brush.Surface", theme),
            BorderBrush = GetBrush("Brivirel.Brush.Error", theme)
        };

        // Non-modal popup anchored to the TextView, never focusable
        _popup = new Popup
        {
            IsLightDismissEnabled = false,
            Focusable = false,
            PlacementTarget = _textView,
            Placement = PlacementMode.Bottom,
            Child = border
        };

        // Attach to the top level as logical parent
        ((ISetLogicalParent)_popup).SetParent(TopLevel.GetTopLevel(_textView));
    }

    private IBrush? GetBrush(string key, Avalonia.Styling.ThemeVariant theme)
    {
        return _textView.TryFindResource(key, theme, out var obj) ? obj as IBrush : null;
    }

    private double? GetDouble(string key, Avalonia.Styling.ThemeVariant theme)
    {
        return _textView.TryFindResource(key, theme, out var obj) && obj is double d ? d : null;
    }

    /// <summary>
    /// Shows the error tooltip immediately (for testing without 500ms delay).
    /// Only returns true when the cursor is over a position with a diagnostic.
    /// </summary>
    internal bool ShowAt(Point pointerPos)
    {
        // Bypasses the hover timer but uses the same lookup, so results match what a real hover
        // would show.
        return TryShowTooltip(pointerPos);
    }

    /// <summary>
    /// The popup's Border (for theme integration tests — not inside any theme tree).
    /// </summary>
    internal Border? PopupBorder => _popup?.Child as Border;

    private void ClosePopup()
    {
        if (_popup is { IsOpen: true })
            _popup.IsOpen = false;
    }

    public void Dispose()
    {
        // Repeated calls are no-ops, so disposal is idempotent.
        if (_disposed) return;
        _disposed = true;

        _hoverTimer.Stop();
        _hoverTimer.Tick -= OnHoverTimerTick;
        _textView.PointerMoved -= OnPointerMoved;
        _textView.PointerExited -= OnPointerExited;

        ClosePopup();
        // Detaching the child and logical parent releases the popup from the top level it was
        // attached to at creation.
        if (_popup is not null)
        {
            _popup.Child = null;
            ((ISetLogicalParent)_popup).SetParent(null);
        }
    }
}
