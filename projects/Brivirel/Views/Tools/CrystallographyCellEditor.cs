/*
 * Adds Pelrenia editing to a text editor. The constructor applies shared editor options, creates a
 * keyword completion popup and subscribes to typing and key events. Attach, Detach and ApplyTheme
 * handle TextMate highlighting separately. Highlighting is installed only when Attach is called
 * and is removed by Detach. The registry is kept after Detach, so a later Attach reuses it.
 * Identifier characters open or refilter the popup, other characters and Enter or Tab commit the
 * selection, and navigation keys are intercepted only while the popup is open.
 */
using AvaloniaEdit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Brivirel.Services;
using Brivirel.Views.Pelrenia;
using TextMate;
using TextMate.Models;
using TextMateSharp.Registry;
using RegistryOptions = TextMate.Models.RegistryOptions;

namespace Brivirel.Views.Tools
{
    /// <summary>
    /// Pelrenia editing behaviour (syntax highlighting, caret line, completion popup)
    /// used by the crystallography text cell editor.
    /// </summary>
    internal sealed partial class CrystallographyCellEditor
    {
        private readonly AvaloniaEdit.TextEditor editor;
        private readonly PelreniaCompletionPopup popup;
        private RegistryOptions registry;
        private AvaloniaEdit.TextMate.TextMate.Installation textMate;
        /// <summary>
        /// ApplyTheme updates this even when highlighting is off, so a later Attach picks up the
        /// current theme.
        /// </summary>
        private bool isDark;

        public CrystallographyCellEditor(AvaloniaEdit.TextEditor editor, bool isDark)
        {
            this.editor = editor ?? throw new System.ArgumentNullException(nameof(editor));
            this.isDark = isDark;

            editor.Options = PelreniaEditorSetup.CreateOptions();
            PelreniaEditorSetup.ConfigureTextArea(editor, () => editor.TextArea.Caret.Line, () => true, () => false);

            popup = new PelreniaCompletionPopup(editor);

            editor.TextArea.TextEntered += OnTextEntered;
            editor.TextArea.TextEntering += OnTextEntering;
            // With tunnel routing, this handler sees keys before the text area's own handling; it
            // also runs when an ancestor has already marked the event handled.
            editor.TextArea.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel, handledEventsToo: true);
        }

        internal bool IsHighlightInstalled => textMate != null;

        public void Attach()
        {
            // Repeated calls do nothing while an installation exists.
            if (textMate != null)
                return;

            try
            {
                registry ??= new RegistryOptions(isDark ? ThemeName.Dark : ThemeName.Light);

                textMate = AvaloniaEdit.TextMate.TextMate.InstallTextMate(editor, registry);
                textMate.SetTheme(registry.LoadTheme(isDark ? ThemeName.Dark : ThemeName.Light));
                // Any failure in these lookups, such as no language registered for ".sin", falls
                // through to the catch below.
                textMate.SetGrammar(registry.GetScopeByLanguageId(registry.GetLanguageByExtension(".sin").Id));
            }
            catch (System.Exception)
            {
                // A failed install leaves the editor plain, disposes any partial installation, and
                // makes IsHighlightInstalled report false.
                textMate?.Dispose();
                textMate = null;
            }
        }

        public void Detach()
        {
            textMate?.Dispose();
            textMate = null;
        }

        public void ApplyTheme(bool isDark)
        {
            this.isDark = isDark;
            try
            {
                // Before the first Attach, only the flag is stored and the theme is applied when
                // highlighting is installed.
                if (registry != null)
                    textMate?.SetTheme(registry.LoadTheme(isDark ? ThemeName.Dark : ThemeName.Light));
            }
            catch (System.Exception)
            {
            }
        }

        private void OnTextEntered(object? sender, TextInputEventArgs e)
        {
            // An identifier character opens the keyword popup for the word being typed, or
            // refilters the open one; the popup closes when no keyword starts with the word.
            if (string.IsNullOrEmpty(e.Text) || editor.Document == null
                || !PelreniaCodeCompletionContextHelper.IsIdentifierChar(e.Text[0]))
                return;

            string text = editor.Document.Text;
            if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordContext(text, editor.CaretOffset, out var ctx)
                || !System.Linq.Enumerable.Any(PelreniaEditorSetup.CompletionItems,
                    c => c.Text.StartsWith(ctx.Prefix, System.StringComparison.OrdinalIgnoreCase)))
            {
                popup.Hide();
                return;
            }

            // The list is rebuilt only for a new word. For example, after "se" is typed, typing
            // "l" keeps the same StartOffset, so the popup stays open, EndOffset moves one place
            // right and the selection refilters to "sel".
            if (!popup.IsOpen || popup.StartOffset != ctx.StartOffset)
                popup.Show(PelreniaCompletionPresenter.OrderItems(PelreniaEditorSetup.CompletionItems,
                    PelreniaCodeCompletionContextHelper.GetBlockContext(text, editor.CaretOffset)), ctx.StartOffset, ctx.EndOffset);
            popup.EndOffset = ctx.EndOffset;
            popup.SelectByPrefix(ctx.Prefix);
        }

        private void OnTextEntering(object sender, TextInputEventArgs e)
        {
            // Complete the selection when a non-identifier character (space, operator, paren) is typed.
            if (popup.IsOpen && !string.IsNullOrEmpty(e.Text) &&
                !PelreniaCodeCompletionContextHelper.IsIdentifierChar(e.Text[0]))
            {
                // TextEntering fires before the character is inserted, so the completion lands
                // before the typed space or operator.
                popup.RequestComplete(e);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!popup.IsOpen)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    popup.SelectPrevious();
                    break;
                case Key.Down:
                    popup.SelectNext();
                    break;
                case Key.PageUp:
                    popup.SelectPageUp();
                    break;
                case Key.PageDown:
                    popup.SelectPageDown();
                    break;
                case Key.Enter:
                case Key.Tab:
                    popup.RequestComplete(e);
                    break;
                case Key.Escape:
                    popup.Hide();
                    break;
                default:
                    // Other keys are left unhandled so that normal typing reaches the editor.
                    return;
            }

            // Marking the key handled stops the text area from also moving the caret or inserting
            // a newline or tab.
            e.Handled = true;
        }
    }
}
