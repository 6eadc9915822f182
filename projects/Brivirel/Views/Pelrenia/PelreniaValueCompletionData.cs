/*
 * A completion entry for an AvaloniaEdit completion popup that shows one label but can insert a
 * different string. Complete replaces the completion segment, adding a leading space when the
 * character before it is not whitespace, then runs an optional callback. The list row and the
 * description are both built on demand each time they are read.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;

namespace Brivirel.Views.Pelrenia;

internal sealed class PelreniaValueCompletionData : ICompletionData
{
	private const double CompletionItemFontSize = 11.0;
	private readonly string _insertionText;
	private readonly Action? _onCompleted;
	private readonly bool _allowLeadingSpace;
	private readonly Func<Control?>? _descriptionContentFactory;

	/// <summary>
	/// The one-argument form shows and inserts the same string, with no callback, leading space
	/// allowed and no description.
	/// </summary>
	public PelreniaValueCompletionData(string value)
		: this(value, value, null)
	{
	}

	public PelreniaValueCompletionData(
		string text,
		string insertionText,
		Action? onCompleted = null,
		bool allowLeadingSpace = true,
		Func<Control?>? descriptionContentFactory = null)
	{
		ArgumentException.ThrowIfNullOrEmpty(text);
		ArgumentException.ThrowIfNullOrEmpty(insertionText);

		Text = text;
		_insertionText = insertionText;
		_onCompleted = onCompleted;
		_allowLeadingSpace = allowLeadingSpace;
		_descriptionContentFactory = descriptionContentFactory;
	}

	public string Text { get; }

	/// <summary>
	/// Each read creates a new TextBlock, so no control instance is shared between rows.
	/// </summary>
	public object Content => CreateContent(Text);

	public object? Description => _descriptionContentFactory?.Invoke();

	public IImage? Image => null;

	public double Priority => 0.0;

	public void Complete(
		TextArea textArea,
		ISegment completionSegment,
		EventArgs insertionRequestEventArgs)
	{
		int offset = completionSegment.Offset;
		// For example, if the character before the segment is 'x', "on" is inserted as " on"; at
		// offset 0 or after a space, tab or newline, nothing is added.
		bool shouldPrefixWithSpace =
			_allowLeadingSpace &&
			offset > 0 &&
			!char.IsWhiteSpace(textArea.Document.GetCharAt(offset - 1));

		string insertionText = shouldPrefixWithSpace
			? " " + _insertionText
			: _insertionText;

		textArea.Document.Replace(completionSegment, insertionText);
		// The callback runs only after the document has already been changed.
		_onCompleted?.Invoke();
	}

	private static TextBlock CreateContent(string text)
	{
		TextBlock textBlock = new()
		{
			Text = text,
			FontSize = CompletionItemFontSize,
			Margin = new Thickness(0),
			Padding = new Thickness(0)
		};

		// At the popup list the text color follows the active application theme.
		if (Application.Current is { } app &&
			app.TryFindResource("Brivirel.Brush.Text", Application.Current.ActualThemeVariant, out object? brushObj) &&
			brushObj is IBrush brush)
		{
			// If the resource is missing or is not a brush, the TextBlock keeps its default
			// foreground.
			textBlock.Foreground = brush;
		}

		return textBlock;
	}
}
