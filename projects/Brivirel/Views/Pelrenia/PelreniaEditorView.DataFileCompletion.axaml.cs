using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Media;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Pelrenia;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Folding;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Indentation.CSharp;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelrenia.Basic;
using Brivirel.Services;
using Brivirel.CustomControls;

namespace Brivirel.Views.Pelrenia
{

	public partial class PelreniaEditorView : UserControlViewModelInterface<PelreniaEditorViewModel>
	{
		/// <summary>
		///     Builds completion items for DataFile filenames.
		///     If <paramref name="insideOpenQuote" /> is true, the quotes are already present on the left side
		///     (the caret is between two quotes), so the replacement is only the filename — otherwise the
		///     replacement is the filename wrapped in quotes so the user can type the name directly without
		///     typing the quotes themselves.
		/// </summary>
		private ICompletionData[] BuildDataFileItems(IReadOnlyList<string> fileNames, PelreniaCompletionData? entry = null, bool insideOpenQuote = false)
		{
			// Posting at Input priority defers the reopen until the accepted item's text is
			// inserted and the current popup has closed. Otherwise CompletionIsOpen would still be
			// true and the reopen would bail out.
			Action onCompleted = () =>
			{
				// Reopen the popup so the user can add another filename right away.
				Dispatcher.UIThread.Post(TryReopenDataFileCompletion, DispatcherPriority.Input);
			};

			// The declaration content is built lazily and only when an entry is known. With no
			// entry, the items carry no description.
			Func<Control>? descriptionFactory = entry is null ? null : () => entry.DeclarationContent;

			return fileNames
				.Select(name => (insideOpenQuote
					? new PelreniaValueCompletionData(name, name + "\"", onCompleted, allowLeadingSpace: false, descriptionContentFactory: descriptionFactory)
					: new PelreniaValueCompletionData(name, "\"" + name + "\"", onCompleted, allowLeadingSpace: true, descriptionContentFactory: descriptionFactory)) as ICompletionData)
				.ToArray();
		}

		/// <summary>
		///     Drops from <paramref name="fileNames" /> every filename already present between typed quotes
		///     on the same line as the caret.
		/// </summary>
		private IReadOnlyList<string> ExcludeFilesOnCurrentLine(IReadOnlyList<string> fileNames)
		{
			if (editor.Document is null) return fileNames;
			return _dataFileHelper.ExcludeFilesAlreadyOnLine(editor.Document.Text, editor.CaretOffset, fileNames);
		}

		/// <summary>
		///     Called on the UI thread after a DataFile completion item was accepted: reopens the
		///     popup right after the inserted filename so the user can pick another one (multiple DataFile
		///     entries per line), filtering out filenames already present on the same line. Does nothing
		///     if the line no longer holds a DataFile entry, the caret is not at a new filename position,
		///     or every filename is already on the line.
		/// </summary>
		private void TryReopenDataFileCompletion()
		{
			if (!CodeCompletionEnabled || editor.Document is null || !editor.TextArea.IsFocused || CompletionIsOpen)
				return;

			try
			{
				var entry = ResolveCurrentLineEntry(out _);
				if (entry is null || !PelreniaEntryHelper.IsDataFileEntry(entry.Text))
					return;

				var caretOffset = editor.CaretOffset;

				// insideOpenQuote decides whether the inserted text has to supply the opening
				// quote.
				if (!IsCaretAtNewFilePosition(caretOffset, out var insideOpenQuote))
					return;

				var fileNames = vm?.GetExperimentalDataFileNames() ?? Array.Empty<string>();
				if (fileNames.Count == 0)
					return;

				// Filenames already quoted on this line are dropped so the same file is not
				// offered twice.
				var effectiveFileNames = ExcludeFilesOnCurrentLine(fileNames);
				if (effectiveFileNames.Count == 0)
					return; // Every filename is already on the line.

				ShowDataFileCompletionWindow(caretOffset, BuildDataFileItems(effectiveFileNames, entry, insideOpenQuote));
			}
			catch (Exception)
			{
				// Completion is best-effort. Any failure while resolving the context just closes
				// the popup instead of disturbing typing.
				CloseCompletionWindow();
			}
		}

		/// <summary>
		///     Returns true when the caret is at a position where a new filename can be typed,
		///     and tells whether the caret is already inside an open double-quoted literal.
		/// </summary>
		private bool IsCaretAtNewFilePosition(int caretOffset, out bool insideOpenQuote)
		{
			insideOpenQuote = false;
			if (editor.Document is null) return false;
			return _dataFileHelper.IsCaretAtNewFilePosition(editor.Document.Text, caretOffset, out insideOpenQuote);
		}

		/// <summary>
		///     Shows the DataFile completion popup with the given items (already filtered by
		///     the caller) at the caret. No-op when the list is empty.
		/// </summary>
		private void ShowDataFileCompletionWindow(int caretOffset, ICompletionData[] items)
		{
			if (items.Length == 0)
				return;

			ShowCompletionPopup(caretOffset, caretOffset, items, true);
		}

		/// <summary>
		///     Just after a character is typed, filters the DataFile filename list by the token right
		///     before the caret and shows the DataFile popup anchored at the token start. Covers the
		///     case of picking a filename on a line that already has the DataFile command, so the
		///     popup opens directly with the matching filenames.
		/// </summary>
		private void TryShowDataFileCompletionWhileTyping()
		{
			if (!CodeCompletionEnabled || editor.Document is null || !editor.TextArea.IsFocused || CompletionIsOpen)
				return;

			try
			{
				var entry = ResolveCurrentLineEntry(out _);
				if (entry is null || !PelreniaEntryHelper.IsDataFileEntry(entry.Text))
					return;

				var caretOffset = editor.CaretOffset;

				if (!PelreniaCodeCompletionContextHelper.TryGetCurrentLineValueTypingToken(editor.Document.Text, caretOffset, out var tokenStart, out var token, out var insideOpenQuote))
					return;

				var fileNames = vm?.GetExperimentalDataFileNames() ?? Array.Empty<string>();
				if (fileNames.Count == 0)
					return;

				var effectiveFileNames = ExcludeFilesOnCurrentLine(fileNames);

				// Only show the popup if the typed token matches at least one free filename; otherwise
				// stay quiet so random characters typed mid-line don't open the popup with an
				// irrelevant list.
				if (!effectiveFileNames.Any(name => name.Contains(token, StringComparison.OrdinalIgnoreCase)))
					return;

				var items = BuildDataFileItems(effectiveFileNames, entry, insideOpenQuote);
				// The popup replaces the range from tokenStart to the caret, so accepting an item
				// overwrites the partly typed token rather than appending after it.
				ShowCompletionPopup(tokenStart, caretOffset, items, true).SelectByPrefix(token);
			}
			catch (Exception)
			{
				CloseCompletionWindow();
			}
		}

		/// <summary>
		///     Opens the completion popup when the caret sits where a <see cref="PelreniaValueCompletionData" />
		///     item must be typed — at or after the end of the first word on the line, with nothing but
		///     whitespace between the end of that word and the end of the line
		///     (e.g. <c>"CubicCrystal "</c>). The popup is shown only once per line and entry.
		/// </summary>
		private void TryShowValueLikeCompletion(PelreniaCompletionData entry, ICompletionData[] items, int currentLine)
		{
			if (editor.Document is null || items.Length == 0)
				return;

			var text = editor.Document.Text;
			var caret = editor.CaretOffset;
			var line = editor.Document.GetLineByOffset(caret);
			var lineStart = line.Offset;
			var lineEnd = line.EndOffset;

			// First word on the current line (entry name typed at the start of the line).
			if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, lineStart, out _, out var firstWordEnd, out _))
				return;

			// Caret must be at (or past) the end of the first word.
			if (caret < firstWordEnd)
				return;

			// Nothing but whitespace between the end of the first word and the end of the line.
			for (var i = firstWordEnd; i < lineEnd; i++)
			{
				// Any non-whitespace character after the first word means a value is already
				// typed, so no auto-popup is shown.
				if (!pelreniaTextServices.ProcessTextServices.IsWhiteSpace(text[i]))
					return;
			}

			// Show the auto-popup only once for the same line and entry.
			var key = $"{currentLine}|{entry.Text}";
			// The key combines the line number and the entry text. The popup therefore opens
			// automatically once per line and entry, and later keystrokes on the same line do not
			// reopen it after the user dismisses it.
			if (_value0ShownKey == key)
				return;

			_value0ShownKey = key;
			ShowCompletionPopup(caret, caret, items, true);
		}

		/// <summary>
		///     Shows the themed declaration popup for an entry just below the caret line.
		///     The popup is detached from the tooltip machinery, so it has no open/close delays
		///     and does not take the keyboard focus.
		/// </summary>
		private void ShowDeclarationTooltip(PelreniaCompletionData entry, string key)
		{
			// Anchor = caret line, so the tooltip always shows below the current line (yellow balloon
			// width follows the declaration text instead of stretching to the editor width).
			var caretRect = editor.TextArea.Caret.CalculateCaretRectangle();
			var scroll = editor.TextArea.TextView.ScrollOffset;
			// The caret rectangle is in document coordinates. Subtracting the scroll offset
			// converts it to TextView coordinates for PlacementRect. The width is kept at least 1
			// so the anchor rectangle is never empty.
			var lineRect = new Rect(
				caretRect.X - scroll.X,
				caretRect.Y - scroll.Y,
				Math.Max(caretRect.Width, 1),
				caretRect.Height);

			// Only one declaration popup exists at a time. The previous one is closed and detached
			// before a new one is built.
			HideDeclarationTooltip();

			_declarationTooltip = new Popup
			{
				IsLightDismissEnabled = false,
				Focusable = false,
				PlacementTarget = editor.TextArea.TextView,
				Placement = PlacementMode.Bottom,
				PlacementRect = lineRect,
				Child = entry.DeclarationContent
			};

			// Give the popup a logical owner so it renders with the app's theme resources.
			((ISetLogicalParent) _declarationTooltip).SetParent(TopLevel.GetTopLevel(editor.TextArea));

			_declarationTooltipKey = key;
			_declarationTooltip.IsOpen = true;
		}

		/// <summary>
		///     Closes the themed declaration popup, if any.
		/// </summary>
		private void HideDeclarationTooltip()
		{
			// The fields are cleared before the popup is closed, so any handler that runs on close
			// sees no current popup.
			var popup = _declarationTooltip;
			_declarationTooltip = null;
			_declarationTooltipKey = null;

			if (popup is null)
				return;

			popup.IsOpen = false;
			// Detaching Child releases entry.DeclarationContent, so that same control can be
			// parented by the next popup.
			popup.Child = null;
			((ISetLogicalParent) popup).SetParent(null);
		}

		/// <summary>
		///     Hides the declaration popup and keeps it hidden until the hovered item changes, so moving
		///     the (still link-styled) pointer over the text does not reopen it.
		/// </summary>
		private void SuppressDeclarationTooltip()
		{
			_declarationTooltipSuppressed = true;
			HideDeclarationTooltip();
		}

		/// <summary>
		///     Gets the available completion entries, coherently ordered for the block the caret is in.
		/// </summary>
		private static IEnumerable<PelreniaCompletionData> GetCompletionItems(PelreniaBlockContext blockContext)
		{
			return PelreniaCompletionPresenter.OrderItems(_completionItems, blockContext);
		}

		/// <summary>
		///     Pre-selects, inside the (currently open) completion popup, the item that best matches the
		///     typed prefix in the current block context, so the user can simply continue typing or
		///     validate without re-navigating the list.
		/// </summary>
		private void SelectCompletion(string prefix, PelreniaBlockContext blockContext)
		{
			var popup = _completionPopup;
			if (popup == null || !popup.IsOpen)
				return;

			popup.SelectByPrefix(prefix);

			// Re-applied once more after the popup has refreshed its filtered list (deferred to Loaded
			// priority), so the best match in context wins over the plain prefix selection.
			Dispatcher.UIThread.Post(() =>
			{
				// The popup may have been closed or replaced before this deferred callback runs.
				// Acting only on the same open instance keeps a late callback from changing a
				// newer popup's selection.
				if (!ReferenceEquals(_completionPopup, popup) || !popup.IsOpen)
					return;

				try
				{
					// CurrentList holds only the items still visible after filtering, so the best
					// match is looked up among those, capped at 100.
					var data = popup.CurrentList.OfType<PelreniaCompletionData>().ToArray();
					var best = PelreniaCompletionPresenter.GetBestMatchInContext(data, prefix, blockContext, 100);
					if (best == null) return;

					popup.SelectedItem = best;
					popup.ScrollIntoView(best);
				}
				catch (Exception)
				{
					// Pre-selection is best-effort: a stale popup state must never be fatal, and the
					// editor keeps working through the default filtered list in that case.
				}
			}, DispatcherPriority.Loaded);
		}

		private void offSetInVMChanged(int offSet)
		{
			// Clamps the VM offset into [0, TextLength]: a negative offset or a missing document
			// gives 0, and an offset past the end snaps to the end. With TextLength 120, an offset
			// of 500 puts the caret at 120 and -3 puts it at 0.
			editor.TextArea.Caret.Offset = offSet < 0 || editor.Document is null ? 0 : offSet <= editor.Document.TextLength ? offSet : editor.Document.TextLength > 0 ? editor.Document.TextLength : 0;
		}

		private void SelectionViewToVM()
		{
			if (vm is null) return;

			// When nothing is selected, mark the VM selection as empty (unless it already is)
			if (editor.SelectionLength == 0)
			{
				// (-1, -1) is the "no selection" marker. The length component is what gets tested,
				// so an empty selection is written once and not on every caret move.
				if (!vm.SelectionToViewModel.HasValue || vm.SelectionToViewModel.Value.Item2 != -1)
					vm.SelectionToViewModel = (-1, -1);
				return;
			}

			var result = (editor.SelectionStart, editor.SelectionLength);
			vm.SelectionToViewModel = result;
		}

		private void SelectionVMToView((int, int) index)
		{
			if (editor is null || editor.Document is null) return;

			var (startIndex, lenght) = index;
			// Checking if the selection is inside the TextConent of Editor
			if (editor.Document.TextLength >= startIndex + lenght)
			{
				// Avoid updating editor if the Selection has not changed (it makes this component crash)
				if (editor.SelectionStart != startIndex || editor.SelectionLength != lenght)
					editor.Select(startIndex, lenght);
			}
		}

		private void TryShowRadiationCompletion(PelreniaCompletionData entry, int currentLine)
		{
			if (editor.Document is null) return;
			var items = BuildRadiationCompletionItems(entry);
			if (items.Length == 0) return;
			TryShowValueLikeCompletion(entry, items, currentLine);
			// Pre-selection only makes sense when TryShowValueLikeCompletion actually opened the
			// popup. It may have returned early because of the once-per-line key or the whitespace
			// check.
			if (_completionPopup is { IsOpen: true })
			{
				// Resolve the pre-selection target from the radiation entries the user has already
				// typed in the same block (if any), so every additional Radiation entry opens already
				// matching the source the user picked for the previous one.
				_radiationHelper.GetRadiationBlockInfo(editor.Document.Text, editor.CaretOffset, out var currentLine2, out var lastRadiation);

				var target = PelreniaRadiationHelper.ResolvePreSelectionTarget(currentLine2, lastRadiation);
				if (target == null) return;

				// Items are matched by label in the form "X(Y)", made from the two parts of the
				// resolved target and compared without regard to case. If no item carries that
				// label, the default selection stays.
				var expectedLabel = target.Value.Item1 + "(" + target.Value.Item2 + ")";
				var item = items.FirstOrDefault(item => string.Equals(item.Text, expectedLabel, StringComparison.OrdinalIgnoreCase));

				if (item is not null)
				{
					_completionPopup.SelectedItem = item;
					_completionPopup.ScrollIntoView(item);
				}
			}
		}

		private static ICompletionData[] BuildRadiationCompletionItems(PelreniaCompletionData entry)
		{
			Func<Control> declarationFactory = () => entry.DeclarationContent;

			// Items are ordered by K and then Anode, both as integers, so the list order stays
			// stable whatever the declaration order in RadiationList.
			return global::Pelrenia.Basic.RadiationList.Radiations
				.OrderBy(r => (int) r.K)
				.ThenBy(r => (int) r.Anode)
				.Select(r => new PelreniaRadiationCompletionData(r, declarationFactory))
				.ToArray();
		}

		private static ICompletionData[] BuildMonochromatorCompletionItems(PelreniaCompletionData entry, double lambda, MonochromatorCompletionValueKind valueKind)
		{
			Func<Control> declarationFactory = () => entry.DeclarationContent;
			// The capacity allows one extra slot for the leading "None" item.
			var items = new List<ICompletionData>(MonochromatorList.Monochromators.Length + 1)
			{
				new PelreniaValueCompletionData(
					"None",
					(valueKind == MonochromatorCompletionValueKind.CosineTwoTheta ? "1" : "0") + " // No monochromator",
					null,
					true,
					declarationFactory)
			};

			foreach (var value in MonochromatorCompletionValues.ForWavelength(lambda))
			{
				items.Add(new PelreniaMonochromatorCompletionData(
					value.Info,
					value.TwoTheta,
					value.CosTwoTheta,
					lambda,
					declarationFactory,
					valueKind));
			}

			return items.ToArray();
		}

		/// <summary>
		/// 		Returns the line number of the caret.
		/// </summary>
		private int GetCurrentLineNumber()
		{
			return editor.TextArea.Caret.Line;
		}

		/// <summary>
		///     Reads the block-guides display flag from the view-model. A missing view-model
		///     falls back to displaying the guides.
		/// </summary>
		private bool IsBlockGuidesShown()
		{
			return vm is null || vm.IsShowBlockGuides;
		}

		/// <summary>
		///     Reads the block-background display flag from the view-model. A missing view-model
		///     falls back to displaying the background.
		/// </summary>
		private bool IsBlockBackgroundShown()
		{
			return vm is null || vm.IsShowBlockBackground;
		}

		/// <summary>
		///     Applies the help side panel column widths once the layout is attached.
		/// </summary>
		private void OnHelpLayoutAttached(object? sender, VisualTreeAttachmentEventArgs e)
		{
			ApplyHelpColumns();
		}

		/// <summary>
		///     Sets the view-model focus flag when the editor gets the keyboard focus.
		/// </summary>
		private void OnEditorGotFocus(object? sender, FocusChangedEventArgs e)
		{
			if (vm is not null) vm.GotFocus = true;
		}

		/// <summary>
		///     Clears the view-model focus flag when the editor loses the keyboard focus, closes
		///     the popups and clears the position bar.
		/// </summary>
		private void OnEditorLostFocus(object? sender, FocusChangedEventArgs e)
		{
			if (vm is not null) vm.GotFocus = false;
			// The completion window is left-anchored to the caret: if the user moved the
			// focus away (e.g. to another UI control), the window would still follow the
			// last known caret position and keep showing on that control — close it now.
			CloseCompletionWindow();
			HideDeclarationTooltip();

			// Clears the position bar when the editor loses the keyboard focus.
			tbLine.Text = null;
			tbCol.Text = null;
		}

		/// <summary>
		///     Closes the declaration popup and the completion window.
		/// </summary>
		private void OnEditorHidden(object? sender, EventArgs e)
		{
			HideDeclarationTooltip();
			CloseCompletionWindow();
		}

		/// <summary>
		///     Pushes the editor selection to the view-model.
		/// </summary>
		private void OnEditorSelectionChanged(object? sender, EventArgs e)
		{
			SelectionViewToVM();
		}

		/// <summary>
		///     Opens the editor search panel when the toggle button is checked and closes it
		///     when unchecked.
		/// </summary>
		private void OnSearchToggleClick(object? sender, RoutedEventArgs e)
		{
			if (tbtSearch.IsChecked == true)
				editor.SearchPanel?.Open();
			else if (tbtSearch.IsChecked == false)
				editor.SearchPanel?.Close();
		}

		/// <summary>
		///     Keeps the toggle button state in sync with the editor search panel being shown
		///     or removed.
		/// </summary>
		private void OnEditorTemplateApplied(object? sender, TemplateAppliedEventArgs e)
		{
			// The toggle button follows the panel's real visibility, so closing the panel with its
			// own button or Escape also unchecks the toggle.
			editor.SearchPanel.DetachedFromVisualTree += (_, _) => tbtSearch.IsChecked = false;
			editor.SearchPanel.AttachedToVisualTree += (_, _) => tbtSearch.IsChecked = true;
		}

		/// <summary>
		///     Cuts the current selection to the clipboard (from the menu item).
		/// </summary>
		private void CutSelection()
		{
			editor.Cut();
		}

		/// <summary>
		///     Copies the current selection to the clipboard (from the menu item).
		/// </summary>
		private void CopySelection()
		{
			editor.Copy();
		}

		/// <summary>
		///     Pastes the clipboard content at the caret position (from the menu item).
		/// </summary>
		private async Task PasteClipboardAsync()
		{
			await PasteFromClipboardAsync();
		}

		/// <summary>
		///     Rebuilds the syntax-highlighting definition whenever the document is (re)bound
		///     to the editor.
		/// </summary>
		private void OnEditorPropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
		{
			// Matching on the property name catches every rebind of Document, including setting a
			// new document instance.
			if (e.Property.Name == nameof(editor.Document))
				UpadteSyntaxe();
		}

		/// <summary>
		///     Recomputes folding regions immediately, cancelling any pending debounced refresh.
		/// </summary>
		private void OnDocumentLoaded(object? sender, EventArgs e)
		{
			// A load replaces the whole text, so any pending debounced refresh is dropped and the
			// foldings are rebuilt at once.
			_foldingUpdateTimer.Stop();
			UpdateFoldings();
		}

		/// <summary>
		///     Debounces the folding refresh while the document is actively being edited, so
		///     the region tree and the margin are not rebuilt on every single keystroke.
		/// </summary>
		private void OnDocumentTextChanged(object? sender, EventArgs e)
		{
			if (_foldingManager is null) return;
			// Stopping and restarting the timer pushes the refresh back on every edit. It fires
			// only once typing pauses for the timer interval.
			_foldingUpdateTimer.Stop();
			_foldingUpdateTimer.Start();
		}

		/// <summary>
		///     Refreshes the declaration popup while the editor has the focus and no completion
		///     window is open.
		/// </summary>
		private void RefreshDeclarationTooltip()
		{
			// The declaration popup is not updated while the completion window is open, so the two
			// popups do not overlap.
			if (!CompletionIsOpen && editor.TextArea.IsFocused)
				UpdateDeclarationTooltip();
		}
	}
}
