using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Rendering;
using Pelrenia.Basic;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Wiring for a Pelrenia source editor: editor options, text area setup, the completion
/// entries and the block-guide, engine-error and agent-edit renderers.
/// </summary>
internal static class PelreniaEditorSetup
{
   /// <summary>All declared Pelrenia classes as completion entries, ordered by text.</summary>
   internal static readonly PelreniaCompletionData[] CompletionItems =
      ClassList.Classes
         .Select(info => new PelreniaCompletionData(info))
         .OrderBy(item => item.Text, StringComparer.OrdinalIgnoreCase)
         .ToArray();

   /// <summary>
   /// Tabs are kept as typed rather than turned into spaces.
   /// </summary>
   internal static TextEditorOptions CreateOptions() => new()
   {
      ConvertTabsToSpaces = false,
      EnableTextDragDrop = true,
      HighlightCurrentLine = true,
      HideCursorWhileTyping = true,
      AllowScrollBelowDocument = true
   };

   /// <summary>
   /// Wires the standard text-area features (gray whitespace marks, custom selection layer,
   /// right-click caret move) and installs the block-guide background renderer.
   /// </summary>
   internal static PelreniaBlockGuideRenderer ConfigureTextArea(
      TextEditor editor, Func<int> caretLine, Func<bool> showGuides, Func<bool> showBackground)
   {
      // Right-click moves the caret first, so context actions work on the clicked position.
      editor.TextArea.RightClickMovesCaret = true;
      editor.TextArea.TextView.NonPrintableCharacterBrush =
         new ImmutableSolidColorBrush(Colors.Gray);
      // A selection layer replaces the default selection layer.
      editor.TextArea.TextView.InsertLayer(
         new PelreniaSelectionLayer(editor.TextArea),
         KnownLayer.Selection,
         LayerInsertionPosition.Replace);
      // The delegates are stored, so caret line and visibility toggles are read when the renderer
      // draws, not when it is made.
      var guideRenderer = new PelreniaBlockGuideRenderer(caretLine, showGuides, showBackground);
      editor.TextArea.TextView.BackgroundRenderers.Add(guideRenderer);
      return guideRenderer;
   }

   internal static PelreniaEngineErrorRenderer AddEngineErrorRenderer(TextEditor editor)
   {
      // Each added renderer is returned so the caller can feed it data and remove it later.
      var renderer = new PelreniaEngineErrorRenderer(editor.TextArea.TextView);
      editor.TextArea.TextView.BackgroundRenderers.Add(renderer);
      return renderer;
   }

   internal static PelreniaAgentEditRenderer AddAgentEditRenderer(TextEditor editor)
   {
      var renderer = new PelreniaAgentEditRenderer(editor.TextArea.TextView);
      editor.TextArea.TextView.BackgroundRenderers.Add(renderer);
      return renderer;
   }
}
