/*
 * Connects an AvaloniaEdit editor to its view model. ViewAppeared focuses the editor, applies
 * theme colours, opens the subscriptions and installs TextMate highlighting. ViewDisappeared
 * closes the popups and disposes each subscription, so the next showing starts fresh. Keys pass
 * through View_KeyDown in a fixed order: view-wide Ctrl shortcuts, keys for an open completion
 * list, Tab, Escape, then editor chords, which mostly run view-model commands. Typed text and
 * caret moves drive a single reused completion popup, which lists either first-word keywords or,
 * in value mode (IsValue0), values for the caret line's entry. When no list applies, a declaration
 * tooltip opens, keyed by line and entry, and closes once the caret leaves that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.TextMate;
using Brivirel.CustomControls;
using Brivirel.Models.Basic;
using Brivirel.Services;
using Brivirel.ViewModels.Pelrenia;
using Pelrenia.Basic;
using Pelrenia.Workspace;
using TextMateSharp.Grammars;
using TextMateSharp.Registry;
using TextMateSharp.Themes;
using Control = Avalonia.Controls.Control;

namespace Brivirel.Views.Pelrenia;

public partial class PelreniaEditorView : UserControlViewModelInterface<PelreniaEditorViewModel>
{
    /// <summary>
    /// Builds the guide pen and the background tint for the block guide renderer from the current
    /// theme, and does nothing until the renderer exists.
    /// </summary>
    private void ApplyBlockGuideTheme()
    {
        if (_blockGuideRenderer == null)
            return;

        // Either this control or the whole application being Dark selects the dark colours.
        bool dark = ActualThemeVariant == ThemeVariant.Dark
                    || Application.Current?.ActualThemeVariant == ThemeVariant.Dark;

        // The guide pen is a semi-transparent grey: alpha 110 on dark, 120 on light.
        ImmutablePen pen = new ImmutablePen(
            new ImmutableSolidColorBrush(
                dark
                    ? Color.FromArgb(110, 150, 150, 150)
                    : Color.FromArgb(120, 110, 110, 110)));

        Color tint;
        // The tint keeps the accent's RGB and replaces its alpha with 40 on dark or 28 on light,
        // so an accent of (R, G, B) becomes about 16% or 11% opaque.
        if (this.TryFindResource("Brivirel.Brush.AccentSubtle", ActualThemeVariant, out var accentSubtleObj)
            && accentSubtleObj is SolidColorBrush accentSubtleBrush)
        {
            tint = Color.FromArgb(dark ? (byte)40 : (byte)28,
                accentSubtleBrush.Color.R,
                accentSubtleBrush.Color.G,
                accentSubtleBrush.Color.B);
        }
        else
        {
            // Used when the resource is missing or is not a SolidColorBrush: a faint white wash on
            // dark and a faint black wash on light.
            tint = dark
                ? Color.FromArgb(30, 255, 255, 255)
                : Color.FromArgb(22, 0, 0, 0);
        }

        _blockGuideRenderer.ApplyColors(pen, new ImmutableSolidColorBrush(tint));

        // Redraws the background layer so the new colours appear at once. This step is skipped
        // while no folding manager exists.
        if (_foldingManager != null)
            editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
    }

    /// <summary>
    /// The order matters: focus and colours first, then the subscriptions, and only then
    /// viewIsShowing. Caret_PositionChanged writes OffSet and WordAtCaret to the view model only
    /// while that flag is set.
    /// </summary>
    protected override void ViewAppeared()
    {
        base.ViewAppeared();

        editor.TextArea.Focus(NavigationMethod.Unspecified);
        ChangeSelectionColor();
        ApplyBlockGuideTheme();
        SubscribeBlockHighlight();
        SubscribeTextSigns();
        SubscribeDocument();
        SubscribeEngineDiagnostics();
        SubscribeAgentEdit();

        viewIsShowing = true;

        // ViewDisappeared disposes the TextMate installation and sets it to null, so highlighting
        // is reinstalled on each showing that has a document. The theme is applied after
        // installation because ChangeThemeEditor does nothing while no installation exists.
        if (_textMateInstallation == null && editor.Document != null)
        {
            InstallHighlight();
            ChangeThemeEditor(vm.EditorTheme);
        }

        SelectionVMToView(vm.SelectionToView);
    }

    protected override void ViewDisappeared()
    {
        base.ViewDisappeared();

        // Popups close before the subscriptions go, so no open list or tooltip is left for an
        // editor that no longer gets updates.
        CloseCompletionWindow();
        HideDeclarationTooltip();

        // Each field is set to null after disposal, so a second disappearance is a no-op and the
        // next ViewAppeared can subscribe again.
        _blockHighlightSubscription?.Dispose();
        _blockHighlightSubscription = null;
        _textSignsSubscription?.Dispose();
        _textSignsSubscription = null;
        _documentSubscription?.Dispose();
        _documentSubscription = null;
        _engineDiagnosticsSubscription?.Dispose();
        _engineDiagnosticsSubscription = null;
        _agentEditSubscription?.Dispose();
        _agentEditSubscription = null;

        _textMateInstallation?.Dispose();
        _textMateInstallation = null;

        SelectionVMToView((0, 0));
        // Unlike ViewAppeared, this method tolerates a missing view model.
        if (vm != null) vm.GotFocus = false;
        viewIsShowing = false;
    }

    private void ChangeThemeEditor(int theme)
    {
        // The stored int is cast to the TextMate theme enum. Nothing happens while highlighting is
        // not installed.
        _textMateInstallation?.SetTheme(_registryOptions.LoadTheme((TextMate.Models.ThemeName)theme));
    }

    private void InstallHighlight()
    {
        // Any earlier installation is disposed first, so two TextMate installations never attach
        // to the same editor.
        if (_textMateInstallation != null)
        {
            _textMateInstallation.Dispose();
            _textMateInstallation = null;
        }

        _textMateInstallation = editor.InstallTextMate(_registryOptions);
        // The grammar is looked up through the scope registered for the Pelrenia language id.
        _textMateInstallation.SetGrammar(_registryOptions.GetScopeByLanguageId(_pelreniaLanguage.Id));
    }

    /// <summary>True, když je v editoru nainstalovaný TextMate highlight.</summary>
    internal bool IsHighlightInstalled => _textMateInstallation != null;

    /// <summary>
    /// Selection fill uses the AccentSubtle colour at 0.5 opacity. The selection border is the
    /// Accent brush at 2 px. Each part is left unchanged when its resource is not found.
    /// </summary>
    private void ChangeSelectionColor()
    {
        if (editor == null)
            return;

        if (this.TryFindResource("Brivirel.Brush.AccentSubtle", ActualThemeVariant, out var brushObj))
        {
            var brush = (SolidColorBrush)brushObj;
            editor.TextArea.SelectionBrush = new SolidColorBrush(brush.Color, 0.5);
        }

        if (this.TryFindResource("Brivirel.Brush.Accent", ActualThemeVariant, out brushObj))
        {
            var brush = (SolidColorBrush)brushObj;
            editor.TextArea.SelectionBorder = new Pen(brush, 2.0);
        }
    }

    private static void Execute(System.Windows.Input.ICommand? command)
    {
        // Commands run with a null parameter, and only when CanExecute(null) allows. A missing
        // command is ignored.
        if (command != null && command.CanExecute(null))
            command.Execute(null);
    }

    /// <summary>
    /// Acts only while the text area has focus and editing is not locked. With no selection, Tab
    /// inserts a tab character and Shift+Tab does nothing. With a selection, both go to the view
    /// model's indentation change, with the Shift flag passed through.
    /// </summary>
    public void TabKey(bool isShift)
    {
        if (!editor.TextArea.IsFocused)
            return;

        if (vm?.IsEditingLocked ?? false)
            return;

        if (editor.SelectionLength == 0)
        {
            if (editor.TextArea.IsFocused && !isShift)
            {
                int caret = editor.CaretOffset;
                // The insert is wrapped as one document update. The caret is then placed
                // explicitly past the tab: caret 10 gives a tab at 10 and caret 11.
                editor.Document.BeginUpdate();
                editor.Document.Insert(caret, "\t");
                editor.Document.EndUpdate();
                editor.CaretOffset = caret + 1;
            }
        }
        else
        {
            vm?.ChangeIndentantion(isShift);
        }
    }

    private void View_KeyDown(object? sender, KeyEventArgs e)
    {
        // View shortcuts (Ctrl+F/T/Q/W) are checked before the focus test, so they work from
        // anywhere in the view. Other Ctrl keys fall through.
        if (e.KeyModifiers == KeyModifiers.Control && TryHandleViewShortcut(e))
            return;

        if (!editor.TextArea.IsFocused)
            return;
        
        // An open list takes Tab, Enter, Escape and the arrow keys first, so Tab commits the
        // selection instead of indenting.
        if (CompletionIsOpen && TryHandleCompletionKey(e))
            return;

        if (e.Key == Key.Escape)
        {
            // Escape outside a list only suppresses the declaration tooltip and leaves the key
            // unhandled.
            SuppressDeclarationTooltip();
            return;
        }

        if (e.Key == Key.Tab)
        {
            TabKey(e.KeyModifiers.HasFlag(KeyModifiers.Shift));
            e.Handled = true;
            return;
        }

        // Ctrl+Shift+D must be tested here because HandleEditorControlShortcut sees only keys
        // whose modifiers are exactly Control.
        if (e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift) && e.Key == Key.D)
        {
            Execute(vm?.FitFixDecimalOneByOneCommand);
            e.Handled = true;
            return;
        }

        if (e.KeyModifiers == KeyModifiers.Control)
            HandleEditorControlShortcut(e);
    }

    private bool TryHandleCompletionKey(KeyEventArgs e)
    {
        // Callers check CompletionIsOpen first, so the popup exists here. Keys not listed return
        // false and reach the editor as normal typing.
        PelreniaCompletionPopup popup = _completionPopup!;

        switch (e.Key)
        {
            case Key.Up:
                popup.SelectPrevious();
                e.Handled = true;
                return true;

            case Key.Down:
                popup.SelectNext();
                e.Handled = true;
                return true;

            case Key.PageUp:
                popup.SelectPageUp();
                e.Handled = true;
                return true;

            case Key.PageDown:
                popup.SelectPageDown();
                e.Handled = true;
                return true;

            case Key.Tab:
            case Key.Enter:
                popup.RequestComplete(e);
                e.Handled = true;
                return true;

            case Key.Escape:
                CloseCompletionWindow();
                SuppressDeclarationTooltip();
                e.Handled = true;
                return true;

            default:
                return false;
        }
    }

    private bool TryHandleViewShortcut(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.F:
                // A null IsChecked counts as unchecked, so the first Ctrl+F turns search on.
                tbtSearch.IsChecked = !(tbtSearch.IsChecked ?? false);
                e.Handled = true;
                return true;

            case Key.T:
                if (vm != null)
                    vm.IsShowTerminal = !vm.IsShowTerminal;
                // The key is marked handled even without a view model, so these shortcuts never
                // reach the editor.
                e.Handled = true;
                return true;

            case Key.Q:
                if (vm != null)
                    vm.IsShowCodeCompletion = !vm.IsShowCodeCompletion;
                e.Handled = true;
                return true;

            case Key.W:
                if (vm != null)
                    vm.IsShowDeclarationTooltip = !vm.IsShowDeclarationTooltip;
                e.Handled = true;
                return true;
        }

        return false;
    }

    private void HandleEditorControlShortcut(KeyEventArgs e)
    {
        // A Ctrl+K chord counts only while the time since the last Ctrl+K is under timeToHotKey.
        // Resetting lastHotKeyTime to zero ends the chord, so a later second key falls back to its single-key
        // meaning.
        bool timeToKey2 = BrivirelStatic.SW.Elapsed - lastHotKeyTime < timeToHotKey;

        switch (e.Key)
        {
            case Key.K:
                // Starts or restarts the chord window. Ctrl+K itself does nothing else.
                lastHotKeyTime = BrivirelStatic.SW.Elapsed;
                e.Handled = true;
                break;

            case Key.C:
                if (timeToKey2)
                {
                    // Ctrl+C outside a chord stays unhandled, so the editor's own handling of it
                    // goes on. The chord state is cleared in both cases.
                    Execute(vm?.CommentCommand);
                    e.Handled = true;
                }
                lastHotKeyTime = TimeSpan.Zero;
                break;

            case Key.U:
                if (timeToKey2)
                {
                    // Unlike C, the U, A and L keys clear the chord state only when they complete
                    // it. Outside a chord they leave the state unchanged and stay unhandled.
                    Execute(vm?.UncommentCommand);
                    lastHotKeyTime = TimeSpan.Zero;
                    e.Handled = true;
                }
                break;

            case Key.D:
                // Ctrl+K then Ctrl+D within timeToHotKey runs Format, and a lone Ctrl+D runs
                // FitFixDecimal. Either way the key is handled and the chord ends.
                Execute(timeToKey2 ? vm?.FormatCommand : vm?.FitFixDecimalCommand);
                lastHotKeyTime = TimeSpan.Zero;
                e.Handled = true;
                break;

            case Key.A:
                if (timeToKey2)
                {
                    Execute(vm?.FixAllDecimalCommand);
                    lastHotKeyTime = TimeSpan.Zero;
                    e.Handled = true;
                }
                break;

            case Key.L:
                if (timeToKey2)
                {
                    Execute(vm?.FixDecimalInLineCommand);
                    lastHotKeyTime = TimeSpan.Zero;
                    e.Handled = true;
                }
                break;

            case Key.V:
                // The paste runs without being awaited. Marking the key handled keeps the editor
                // from pasting a second time.
                _ = PasteFromClipboardAsync();
                e.Handled = true;
                break;

            case Key.Z:
                // Undo and redo go through the view model's commands, and the editor's own undo
                // handling is bypassed.
                Execute(vm?.UndoCommand);
                e.Handled = true;
                break;

            case Key.Y:
                Execute(vm?.RedoCommand);
                e.Handled = true;
                break;
        }
    }

    private void TextArea_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // Only Ctrl+wheel with a vertical delta zooms. Horizontal-only scrolling is ignored.
        if (e.KeyModifiers != KeyModifiers.Control || e.Delta.Y == 0)
            return;

        int d = e.Delta.Y > 0 ? 1 : -1;
        // Moves the zoom index one step per event, clamped to [0, ItemCount-1]. At index 0 a
        // wheel-down gives -1, which clamps to 0. With 5 items at index 4, a wheel-up gives 5,
        // which clamps to 4.
        cbZoom.SelectedIndex = d + cbZoom.SelectedIndex < 0 ? 0 : d + cbZoom.SelectedIndex >= cbZoom.ItemCount ? cbZoom.ItemCount - 1 : d + cbZoom.SelectedIndex;
    }

    private void Caret_PositionChanged(object? sender, EventArgs e)
    {
        tbLine.Text = string.Format("ln: {0}", editor.TextArea.Caret.Line);
        tbCol.Text = string.Format("col: {0}", editor.TextArea.Caret.Column);

        // The background is redrawn only when the caret changes line, not on every move within a
        // line.
        if (_foldingManager != null && editor.TextArea.Caret.Line != _lastCaretLine)
        {
            _lastCaretLine = editor.TextArea.Caret.Line;
            editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
        }

        // Completion and tooltip are updated before the view model values, so a list or tooltip
        // that no longer fits the caret closes first.
        UpdateCompletionSelection();
        UpdateDeclarationTooltipOnCaretMove();
        
        // OffSet is written only when it differs, which avoids a redundant property change for
        // each caret event.
        if (viewIsShowing && vm.OffSet != editor.TextArea.Caret.Offset)
            vm.OffSet = editor.TextArea.Caret.Offset;

        if (viewIsShowing && vm != null)
            vm.WordAtCaret = FirstWordAtCaret();
    }

    private void HelpPanel_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Visual.IsVisibleProperty)
            ApplyHelpColumns();
    }

    /// <summary>
    /// Column 0 always takes the remaining space. Column 2 gets the fixed help width and minimum
    /// while the panel is visible, and Auto with no minimum when hidden, so it collapses.
    /// </summary>
    private void ApplyHelpColumns()
    {
        bool visible = helpPanel.IsVisible;
        editorHost.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
        editorHost.ColumnDefinitions[2].Width = visible
            ? new GridLength(HelpPanelWidth)
            : GridLength.Auto;
        editorHost.ColumnDefinitions[2].MinWidth = visible ? HelpPanelMinWidth : 0;
    }

    /// <summary>
    /// Returns null for an empty document, a caret inside a comment, or a blank first word. Both
    /// offsets are clamped so the line lookup and the in-line index stay in range.
    /// </summary>
    internal string? FirstWordAtCaret()
    {
        if (editor.Document == null || editor.Document.TextLength == 0)
            return null;

        int caret = Math.Clamp(editor.CaretOffset, 0, editor.Document.TextLength);
        DocumentLine line = editor.Document.GetLineByOffset(caret);
        string lineText = editor.Document.GetText(line.Offset, line.Length);
        int offsetInLine = Math.Clamp(caret - line.Offset, 0, lineText.Length);

        if (PelreniaCodeCompletionContextHelper.IsCaretInComment(lineText, offsetInLine))
            return null;

        string word = PelreniaCodeCompletionContextHelper.GetCurrentLineFirstWord(lineText, offsetInLine);
        return string.IsNullOrWhiteSpace(word) ? null : word;
    }

    private void TextArea_TextEntering(object? sender, TextInputEventArgs e)
    {
        if (!CompletionIsOpen || string.IsNullOrEmpty(e.Text))
            return;

        // A non-identifier character such as a space or punctuation commits the current completion
        // before the character is inserted, when what was typed since the list's start begins the
        // selected item and the character does not go on with it ("a" is no start of Calculation, "1"
        // none of Kalpha1(Cr), "sample." goes on in sample.xye, a quote with nothing typed puts in no
        // file); a value typed in full, and an element symbol where an atom may stand ("Si" in a Cell
        // paragraph), which names no class, stay as typed.
        if (PelreniaCodeCompletionContextHelper.IsIdentifierChar(e.Text[0]))
            return;
        // The typed text runs from the list's start to the caret, and an unselected list counts as
        // an empty item.
        var popup = _completionPopup!;
        string typed = editor.Document.GetText(popup.StartOffset, editor.CaretOffset - popup.StartOffset);
        string item = popup.SelectedItem?.Text ?? "";
        var block = PelreniaCodeCompletionContextHelper.GetBlockContext(editor.Document.Text, editor.CaretOffset);
        // Example: the list starts at 20 and the caret is at 23 after "Cal", with Calculation
        // selected. A typed space makes "Cal " no prefix of the item, so the item is committed. A
        // typed "c" after "Calculation" typed in full in value mode closes the list instead. The
        // last three tests close the list when the first word matches no entry yet is valid for
        // the block.
        if (typed.Length == 0 || !item.StartsWith(typed, StringComparison.OrdinalIgnoreCase)
            || item.StartsWith(typed + e.Text, StringComparison.OrdinalIgnoreCase) || popup.IsValue0 && item.Length == typed.Length
            || PelreniaCodeCompletionContextHelper.TryGetFirstWordContext(editor.Document.Text, editor.CaretOffset, out var ctx)
            && PelreniaCompletionPresenter.FindEntry(_completionItems, ctx.Prefix, block) is null
            && PelreniaCompletionPresenter.IsFirstWordValidInContext(ctx.Prefix, _completionItems, block))
            CloseCompletionWindow();
        else
            _completionPopup!.RequestComplete(e);
    }

    /// <summary>
    /// After a character is typed: an identifier character opens or refilters the keyword list
    /// (a value list filters itself on the caret move), and on a DataFile line the filename list
    /// follows the token being typed.
    /// </summary>
    private void TextArea_TextEntered(object? sender, TextInputEventArgs e)
    {
        // In value mode a typed character is left to the caret-move filter.
        if (string.IsNullOrEmpty(e.Text) || CompletionIsValue0)
            return;

        if (PelreniaCodeCompletionContextHelper.IsIdentifierChar(e.Text[0]))
            ShowOrUpdateCompletion();
        // Runs for every non-empty input, not only identifier characters, so the file list can
        // follow characters such as dots.
        TryShowDataFileCompletionWhileTyping();
    }

    /// <summary>
    /// With no view model yet, completion and the tooltip default to enabled.
    /// </summary>
    private bool CodeCompletionEnabled => vm == null || vm.IsShowCodeCompletion;

    private bool DeclarationTooltipEnabled => vm == null || vm.IsShowDeclarationTooltip;

    private bool CompletionIsOpen => _completionPopup is { IsOpen: true };

    /// <summary>
    /// True only when the popup is open as a value list, not as the keyword list.
    /// </summary>
    private bool CompletionIsValue0 => _completionPopup is { IsOpen: true, IsValue0: true };

    private PelreniaCompletionPopup EnsureCompletionPopup()
    {
        // The popup is created once and reused. Completed is subscribed only here, so the handler
        // is never attached twice.
        if (_completionPopup == null)
        {
            _completionPopup = new PelreniaCompletionPopup(editor);
            _completionPopup.Completed += OnCompletionCompleted;
        }

        return _completionPopup;
    }

    private void OnCompletionCompleted(object? sender, bool wasValue0)
    {
        // After a value is picked, the tooltip is not reopened, since that could open a value list
        // for the same line again.
        if (wasValue0)
            return;

        // Posted at Input priority so the completed text is in the document first. Focus and popup
        // state are checked again when the post runs.
        Dispatcher.UIThread.Post(() =>
        {
            if (!CompletionIsOpen && editor.TextArea.IsFocused)
                UpdateDeclarationTooltip();
        }, DispatcherPriority.Input);
    }

    private PelreniaCompletionPopup ShowCompletionPopup(int startOffset, int endOffset,
        IEnumerable<ICompletionData> items, bool isValue0)
    {
        // The tooltip is hidden so it never shows at the same time as a list.
        HideDeclarationTooltip();

        PelreniaCompletionPopup popup = EnsureCompletionPopup();
        bool isDark = ActualThemeVariant == ThemeVariant.Dark
                      || Application.Current?.ActualThemeVariant == ThemeVariant.Dark;
        // The theme is read again on each show, so a theme switch applies to the next list.
        popup.ApplyTheme(isDark);
        popup.IsValue0 = isValue0;
        popup.Show(items, startOffset, endOffset);
        return popup;
    }

    private void ShowOrUpdateCompletion()
    {
        if (editor.Document == null)
            return;

        if (!CodeCompletionEnabled)
        {
            CloseCompletionWindow();
            return;
        }

        try
        {
            var block = PelreniaCodeCompletionContextHelper.GetBlockContext(editor.Document.Text, editor.CaretOffset);
            if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordContext(
                    editor.Document.Text, editor.CaretOffset, out var ctx))
            {
                CloseCompletionWindow();
                return;
            }

            // The list closes when no item starts with the prefix (ignoring case), instead of
            // showing empty.
            if (!_completionItems.Any(c => c.Text.StartsWith(ctx.Prefix, StringComparison.OrdinalIgnoreCase)))
            {
                CloseCompletionWindow();
                return;
            }

            // A keyword list already open for the same word start is kept: its end is extended and
            // the selection refiltered. A different start means a new word, so the old list is
            // closed and replaced. An open value list is also replaced by the keyword list.
            if (CompletionIsOpen && !CompletionIsValue0)
            {
                if (_completionPopup!.StartOffset == ctx.StartOffset)
                {
                    _completionPopup.EndOffset = ctx.EndOffset;
                    SelectCompletion(ctx.Prefix, block);
                    return;
                }

                CloseCompletionWindow();
            }

            ShowCompletionPopup(ctx.StartOffset, ctx.EndOffset, GetCompletionItems(block), false);
            SelectCompletion(ctx.Prefix, block);
        }
        catch (Exception)
        {
            // Any failure while reading the context just closes the list.
            CloseCompletionWindow();
        }
    }

    private void UpdateCompletionSelection()
    {
        if (!CompletionIsOpen || editor.Document == null)
            return;

        // Value lists filter by raw text from their start and skip the first-word context.
        if (CompletionIsValue0)
        {
            UpdateValue0Filter();
            return;
        }

        if (!CodeCompletionEnabled)
        {
            CloseCompletionWindow();
            return;
        }

        try
        {
            // Leaving the word the list was opened for, such as moving to another word, closes the
            // keyword list.
            if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordContext(
                    editor.Document.Text, editor.TextArea.Caret.Offset, out var ctx)
                || ctx.StartOffset != _completionPopup!.StartOffset)
            {
                CloseCompletionWindow();
                return;
            }

            var block = PelreniaCodeCompletionContextHelper.GetBlockContext(
                editor.Document.Text, editor.TextArea.Caret.Offset);
            _completionPopup.EndOffset = ctx.EndOffset;
            SelectCompletion(ctx.Prefix, block);
        }
        catch (Exception)
        {
            CloseCompletionWindow();
        }
    }

    private void UpdateValue0Filter()
    {
        if (!CompletionIsValue0 || editor.Document == null)
            return;

        try
        {
            int caret = editor.CaretOffset;
            var popup = _completionPopup!;
            // Moving the caret before the list's start closes it.
            if (caret < popup.StartOffset)
            {
                CloseCompletionWindow();
                return;
            }

            popup.EndOffset = caret;
            // Example: a list starting at 40 with the caret at 42 after typing "Cu" filters by
            // "Cu". The list closes when SelectByPrefix finds no match.
            string prefix = editor.Document.GetText(popup.StartOffset, caret - popup.StartOffset);
            if (!popup.SelectByPrefix(prefix))
                CloseCompletionWindow();
        }
        catch (Exception)
        {
            CloseCompletionWindow();
        }
    }

    private void CloseCompletionWindow()
    {
        _completionPopup?.Hide();
    }

    private PelreniaCompletionData? ResolveCurrentLineEntry(out int currentLine)
    {
        // The current line is assigned before any early return, so callers always get it, even
        // when no entry is found.
        currentLine = editor.TextArea.Caret.Line;
        if (editor.Document == null)
            return null;

        if (PelreniaCodeCompletionContextHelper.IsCaretInComment(editor.Document.Text, editor.CaretOffset))
            return null;

        string word = PelreniaCodeCompletionContextHelper.GetCurrentLineFirstWord(
            editor.Document.Text, editor.CaretOffset);
        if (string.IsNullOrEmpty(word))
            return null;

        var block = PelreniaCodeCompletionContextHelper.GetBlockContext(
            editor.Document.Text, editor.CaretOffset);
        // Entries are looked up by the line's first word within the enclosing block, so the same
        // word can resolve differently per block.
        return PelreniaCompletionPresenter.FindEntry(_completionItems, word, block);
    }

    private void UpdateDeclarationTooltip()
    {
        // The tooltip needs the setting on, no open list, a document and editor focus.
        if (!DeclarationTooltipEnabled || CompletionIsOpen || editor.Document == null || !editor.TextArea.IsFocused)
        {
            HideDeclarationTooltip();
            return;
        }

        try
        {
            PelreniaCompletionData? entry = ResolveCurrentLineEntry(out int currentLine);
            if (entry == null)
            {
                HideDeclarationTooltip();
                return;
            }

            // Suppression is checked after the entry lookup and blocks value lists as well as the
            // tooltip.
            if (_declarationTooltipSuppressed)
            {
                HideDeclarationTooltip();
                return;
            }

            if (PelreniaEntryHelper.IsDataFileEntry(entry.Text))
            {
                // With no data file names, control falls through to the later cases and to the
                // plain tooltip.
                var dataFiles = vm?.GetExperimentalDataFileNames() ?? Array.Empty<string>();
                if (dataFiles.Count > 0)
                {
                    HideDeclarationTooltip();
                    TryShowDataFileCompletion(entry, dataFiles, currentLine);
                    return;
                }
            }

            // The cases below run in order, and the first one that shows a list returns. The plain
            // tooltip appears only when none applies.
            if (PelreniaEntryHelper.IsPolynomialOrChebyshevEntry(entry.Text))
            {
                var peakRefFiles = PelreniaCodeCompletionContextHelper.GetParentBlockReferencedFileNames(
                    editor.Document.Text,
                    editor.CaretOffset,
                    out string? peakParentEntry);

                // Requires a parent ExperimentalData block that references files and a minimum
                // intensity found for them. The label is then offered as the only value, described
                // by the entry's declaration.
                if (PelreniaEntryHelper.IsExperimentalDataEntry(peakParentEntry)
                    && peakRefFiles.Count > 0
                    && vm != null
                    && vm.TryGetMinimumIntensityForDataFiles(peakRefFiles, out double minIntensity))
                {
                    HideDeclarationTooltip();
                    string intensityLabel = PelreniaRadiationHelper.FormatIntensity(minIntensity);
                    var peakCompletionItems = new ICompletionData[]
                    {
                        new PelreniaValueCompletionData(intensityLabel, intensityLabel, onCompleted: null,
                            descriptionContentFactory: () => entry.DeclarationContent)
                    };
                    TryShowValueLikeCompletion(entry, peakCompletionItems, currentLine);
                    return;
                }
            }

            if (PelreniaEntryHelper.IsRadiationEntry(entry.Text))
            {
                HideDeclarationTooltip();
                TryShowRadiationCompletion(entry, currentLine);
                return;
            }

            // The 2θ form is tried before the general monochromator case, and both need a dominant
            // radiation wavelength in the document.
            if (PelreniaEntryHelper.IsMonochromatorTwoThetaEntry(entry.Text)
                && _radiationHelper.TryGetDominantRadiationWavelength(editor.Document.Text, editor.CaretOffset, out double wl2Theta))
            {
                var monochromatorTwoThetaItems = BuildMonochromatorCompletionItems(
                    entry, wl2Theta, MonochromatorCompletionValueKind.TwoThetaDegrees);
                // An empty item set falls through to the next case instead of opening an empty
                // list.
                if (monochromatorTwoThetaItems.Length > 0)
                {
                    HideDeclarationTooltip();
                    TryShowValueLikeCompletion(entry, monochromatorTwoThetaItems, currentLine);
                    return;
                }
            }

            if (PelreniaEntryHelper.IsMonochromatorEntry(entry.Text)
                && _radiationHelper.TryGetDominantRadiationWavelength(editor.Document.Text, editor.CaretOffset, out double wl))
            {
                var monochromatorItems = BuildMonochromatorCompletionItems(
                    entry, wl, MonochromatorCompletionValueKind.CosineTwoTheta);
                if (monochromatorItems.Length > 0)
                {
                    HideDeclarationTooltip();
                    TryShowValueLikeCompletion(entry, monochromatorItems, currentLine);
                    return;
                }
            }

            var value0Options = PelreniaCompletionPresenter.GetValue0OptionsWithDeclarations(entry.ClassInfo);
            if (value0Options.Count > 0)
            {
                HideDeclarationTooltip();
                TryShowValue0Completion(entry, value0Options, currentLine);
                return;
            }

            // The key joins line and entry, for example "12|Cell". An already open tooltip with
            // the same key is left as is instead of being rebuilt.
            string tooltipKey = $"{currentLine}|{entry.Text}";
            if (_declarationTooltip is { IsOpen: true } && _declarationTooltipKey == tooltipKey)
                return;

            ShowDeclarationTooltip(entry, tooltipKey);
        }
        catch (Exception)
        {
            HideDeclarationTooltip();
        }
    }

    /// <summary>
    /// Only closes an open tooltip, never opens one. Moving within the same entry line keeps it
    /// open, while moving to another line or a line without an entry (null key) closes it.
    /// </summary>
    private void UpdateDeclarationTooltipOnCaretMove()
    {
        var tooltip = _declarationTooltip;
        if (tooltip is not { IsOpen: true })
            return;

        if (editor.Document == null || !editor.TextArea.IsFocused)
        {
            HideDeclarationTooltip();
            return;
        }

        try
        {
            var entry = ResolveCurrentLineEntry(out int currentLine);
            string? key = entry != null
                ? $"{currentLine}|{entry.Text}"
                : null;

            if (key != _declarationTooltipKey)
                HideDeclarationTooltip();
        }
        catch (Exception)
        {
            HideDeclarationTooltip();
        }
    }

    private void TryShowValue0Completion(PelreniaCompletionData entry,
        IReadOnlyList<(string Value, DeclarationInfo? Declaration)> options, int currentLine)
    {
        if (options.Count == 0)
            return;

        var items = options.Select<(string Value, DeclarationInfo? Declaration), ICompletionData>(pair =>
        {
            // Each pair's declaration is copied to a local, so each item's description factory
            // uses its own declaration, built only when requested.
            var declaration = pair.Declaration;
            return new PelreniaValueCompletionData(pair.Value, pair.Value, onCompleted: null,
                descriptionContentFactory: () => PelreniaCompletionData.CreateDeclarationContent(declaration));
        }).ToArray();

        TryShowValueLikeCompletion(entry, items, currentLine);
    }

    private void TryShowDataFileCompletion(PelreniaCompletionData entry,
        IReadOnlyList<string> fileNames, int currentLine)
    {
        if (fileNames.Count == 0)
            return;

        // Files already named on the current line are left out, and no list opens when every file
        // is excluded.
        var filtered = ExcludeFilesOnCurrentLine(fileNames);
        if (filtered.Count == 0)
            return;

        var items = BuildDataFileItems(filtered, entry);
        TryShowValueLikeCompletion(entry, items, currentLine);
    }
}
