/*
 * Provides the editor view's code-built content-presenter and diagnostic templates, handles
 * single-character requests from the view model, and pastes clipboard text into either the text
 * area or the search panel. The renderer turns diagnostics into text segments bound to one
 * document, clears them when the view's document changes, and underlines with a wavy line only the
 * segments that overlap the visible lines. FindAt and Draw both refuse segments built for a
 * document other than the one currently shown. SetDiagnostics reads the view's current document,
 * so it only produces markers once a document is attached.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Folding;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Rendering;
using BaseLibrary.Text;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Pelrenia;
using Pelrenia.Basic;
using AvaloniaEdit.Highlighting;

namespace Brivirel.Views.Pelrenia;

/// <summary>
///     Control wrapper over the Pelrenia AvaloniaEdit editor.
/// </summary>
public partial class PelreniaEditorView : UserControlViewModelInterface<PelreniaEditorViewModel>
{
    /// <summary>
    /// Each presenter property follows the templated parent through a TemplateBinding, so padding,
    /// brushes, content and corner radius set on the control reach the presenter.
    /// </summary>
    private static readonly FuncControlTemplate ContentPresenterTemplate = new(BuildContentPresenter);

    /// <summary>
    /// The data and name-scope arguments are ignored, and every item gets a fresh panel whose
    /// bindings resolve against that item as DataContext.
    /// </summary>
    private static readonly FuncDataTemplate<object> DiagnosticTemplate = new((_, _) => BuildDiagnosticPanel());

    private static Control BuildContentPresenter(TemplatedControl owner, INameScope scope)
    {
        var presenter = new ContentPresenter
        {
            Name = "PART_ContentPresenter",
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            RecognizesAccessKey = true,
        };
        presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        presenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        presenter.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        // The presenter is registered under the same name it carries so that template part lookups
        // by that name find it.
        scope.Register("PART_ContentPresenter", presenter);
        return presenter;
    }

    private static Control BuildDiagnosticPanel()
    {
        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        // The title row collapses when Title is null, leaving only the message for untitled
        // diagnostics.
        title.Bind(Visual.IsVisibleProperty, new Binding("Title") { Converter = ObjectConverters.IsNotNull });
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        // The message uses a selectable block so its text can be selected and copied.
        var message = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        };
        message.Bind(TextBlock.TextProperty, new Binding("Message"));

        return new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 12),
            Spacing = 4,
            Children = { title, message },
        };
    }

    /// <summary>
    /// The base handler gets the first chance, and any non-null result is returned without reaching
    /// the switch. Every local case returns null, and unknown type codes are ignored.
    /// </summary>
    private async Task<object?> OnRequestFromViewModelAsync(char type, object parameters)
    {
        object? result = await base.InteractionInvoke(type, parameters);
        if (result != null)
        {
            return result;
        }

        switch (type)
        {
            case 'O':
                // Parameters that are not a boxed int are ignored without error.
                if (parameters is int offset)
                {
                    offSetInVMChanged(offset);
                }

                break;
            case 'T':
                if (parameters is int theme)
                {
                    ChangeThemeEditor(theme);
                }

                break;
            case 'S':
                // This is a direct unboxing cast, so parameters that are not a boxed (int, int)
                // tuple throw InvalidCastException.
                SelectionVMToView(((int, int))parameters);
                break;
            case 'F':
                // Focus moves only when the request is true, the editor is enabled and the text
                // area does not already hold focus.
                if (parameters is bool focus && focus && editor.IsEnabled && !editor.TextArea.IsFocused)
                {
                    // The text area does not take focus while the search panel holds keyboard
                    // focus.
                    if (editor.SearchPanel == null || !editor.SearchPanel.IsKeyboardFocusWithin)
                    {
                        editor.TextArea.Focus();
                    }
                }

                break;
        }

        return null;
    }

    /// <summary>
    /// The paste goes to the text area when it is focused, otherwise to the search panel when it
    /// holds keyboard focus, and otherwise nothing happens.
    /// </summary>
    private async Task PasteFromClipboardAsync()
    {
        if (editor.TextArea.IsFocused)
        {
            // When editing is locked the paste is dropped. A missing view model counts as
            // unlocked.
            if (vm?.IsEditingLocked ?? false)
            {
                return;
            }

            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard == null)
            {
                return;
            }

            string? text = await clipboard.TryGetTextAsync();
            if (text == null)
            {
                return;
            }

            // Line endings are normalized before any identifier checks, so those checks see the
            // corrected text.
            text = TextExtensions.VerifyAndCorrectEndLineOS(text);
            // The document text is captured before the insertion and serves as the reference for
            // the identifier checks on the pasted text.
            string documentText = editor.Document.Text;
            if (pelreniaTextServices.NeedVerifyIdentifiersFromClipBoard(text))
            {
                text = pelreniaTextServices.ClearFirstLineNeedVerifyIdentifiers(text);
                text = pelreniaTextServices.VerifyUniqueIdentifiersAndUpdate(documentText, text, null);
            }

            // The text is inserted through the text area's input path, as typed input would be,
            // rather than by editing the document directly.
            editor.TextArea.PerformTextInput(text);
        }
        else if (editor.SearchPanel?.IsKeyboardFocusWithin ?? false)
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard == null)
            {
                return;
            }

            string? pattern = await clipboard.TryGetTextAsync();
            if (pattern == null)
            {
                return;
            }

            // The search pattern is replaced wholesale with the raw clipboard text, without
            // line-ending normalization.
            editor.SearchPanel.SearchPattern = pattern;
        }
    }
}

/// <summary>
/// Paints a squiggly (wavy) underline under every line of an editor diagnostic.
/// Each diagnostic is anchored at its 1-based line.
/// </summary>
internal sealed class PelreniaEngineErrorRenderer : IBackgroundRenderer
{
    /// <summary>
    /// Each wave period is 4 px wide, and the crests rise 2 px above the rect's bottom edge.
    /// </summary>
    private const double WaveDx = 4.0;
    private const double WaveDy = 2.0;

    private readonly TextView _textView;
    private TextSegmentCollection<DiagnosticSegment>? _segments;
    /// <summary>
    /// Records the document the segments were built for, so FindAt and Draw can reject stale
    /// segments after a document swap.
    /// </summary>
    private TextDocument? _segmentsDocument;

    public PelreniaEngineErrorRenderer(TextView textView)
    {
        ArgumentNullException.ThrowIfNull(textView);
        _textView = textView;
        // Segment offsets refer to the old document, so they are discarded as soon as the view
        // switches documents.
        _textView.DocumentChanged += (_, _) => Clear();
    }

    public KnownLayer Layer => KnownLayer.Text;

    internal int Count => _segments?.Count ?? 0;

    /// <summary>
    /// Replaces the current markers with one squiggle segment per diagnostic line.
    /// Diagnostics whose line no longer fits the document are dropped; an empty list clears the renderer.
    /// </summary>
    public void SetDiagnostics(IReadOnlyList<EditorDiagnostic> diagnostics)
    {
        var document = _textView.Document;
        // Markers are reset first, so a null document or a null or empty list leaves no segments,
        // and the layer is still invalidated to erase old squiggles.
        _segments = null;
        _segmentsDocument = null;
        if (document != null && diagnostics != null && diagnostics.Count > 0)
        {
            var text = document.Text;
            // Because the collection is constructed with the document, it shifts segment offsets
            // as the document is edited, so markers keep following their text.
            var segments = new TextSegmentCollection<DiagnosticSegment>(document);
            foreach (var diagnostic in diagnostics)
            {
                if (diagnostic.Line is not { } oneBasedLine || oneBasedLine > document.LineCount)
                {
                    continue;
                }

                var (start, length) = EditorLineSpan.Of(text, oneBasedLine);
                // Zero-length spans are skipped because they would produce no visible underline.
                if (length > 0)
                {
                    segments.Add(new DiagnosticSegment(diagnostic) { StartOffset = start, Length = length });
                }
            }

            // An all-skipped list keeps _segments null, so Count reports 0 and Draw returns early.
            if (segments.Count > 0)
            {
                _segments = segments;
                _segmentsDocument = document;
            }
        }

        _textView.InvalidateLayer(Layer);
    }

    public EditorDiagnostic? FindAt(int offset)
    {
        if (_segments is null || !ReferenceEquals(_segmentsDocument, _textView.Document))
        {
            return null;
        }

        // Returns the first diagnostic whose segment contains the offset, which is the
        // collection's enumeration order when segments overlap.
        foreach (var segment in _segments.FindSegmentsContaining(offset))
        {
            return segment.Diagnostic;
        }

        return null;
    }

    private void Clear()
    {
        _segments = null;
        _segmentsDocument = null;
    }

    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (textView == null || drawingContext == null || textView.Document == null)
        {
            return;
        }

        // No drawing is done while the visual lines are being rebuilt.
        if (!textView.VisualLinesValid)
        {
            return;
        }

        if (_segments is null || _segments.Count == 0 || !ReferenceEquals(_segmentsDocument, textView.Document))
        {
            return;
        }

        if (textView.VisualLines.Count == 0)
        {
            return;
        }

        // The query range runs from the first visible line's start to the last visible line's end.
        // For example, offsets 120 to 480 query overlaps at offset 120 with length 360.
        int viewStart = textView.VisualLines[0].FirstDocumentLine.Offset;
        var lastLine = textView.VisualLines[^1].LastDocumentLine;
        int viewEnd = lastLine.EndOffset;
        // The brush is looked up on every draw for the current theme variant. A missing resource,
        // or one that is not a brush, means nothing is drawn.
        if (!textView.TryFindResource("Brivirel.Brush.Error", textView.ActualThemeVariant, out var errorResource) ||
            errorResource is not IBrush errorBrush)
        {
            return;
        }

        var pen = new Pen(errorBrush, 1.0);
        foreach (var segment in _segments.FindOverlappingSegments(viewStart, viewEnd - viewStart))
        {
            if (segment.Length <= 0)
            {
                continue;
            }

            // A segment can yield several rects, one for each visual line when the line wraps.
            foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, segment))
            {
                DrawWavyUnderline(drawingContext, pen, rect);
            }
        }
    }

    /// <summary>
    /// Zigzags along the rect's bottom, rising to a crest halfway through each step and returning
    /// to the baseline, with both points clamped to the right edge. For a 10 px rect starting at
    /// x=0, steps begin at 0, 4 and 8, and the last crest lands at 10 and drops straight down to
    /// 10.
    /// </summary>
    private static void DrawWavyUnderline(DrawingContext drawingContext, Pen pen, Rect rect)
    {
        double y = rect.Bottom;
        double right = rect.Right;
        var flat = new StreamGeometry();
        using (var context = flat.Open())
        {
            // The figure is unfilled and is left open by EndFigure(false), so only the stroke is
            // drawn.
            context.BeginFigure(new Point(rect.Left, y), false);
            for (double x = rect.Left; x < right; x += WaveDx)
            {
                double midX = Math.Min(x + (WaveDx / 2.0), right);
                double endX = Math.Min(x + WaveDx, right);
                context.LineTo(new Point(midX, y - WaveDy), isStroked: true);
                context.LineTo(new Point(endX, y), isStroked: true);
            }

            context.EndFigure(false);
        }

        drawingContext.DrawGeometry(null, pen, flat);
    }

    /// <summary>
    /// Carries its diagnostic so that offset lookups in FindAt can return the diagnostic directly.
    /// </summary>
    internal sealed class DiagnosticSegment : TextSegment
    {
        public DiagnosticSegment(EditorDiagnostic diagnostic)
        {
            Diagnostic = diagnostic;
        }

        public EditorDiagnostic Diagnostic { get; }
    }
}
