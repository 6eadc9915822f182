using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BaseLibrary.DependencyInjection;
using EvroMex;
using Brivirel.Services;
using Brivirel.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Brivirel.CustomControls;

/// <summary>
/// Adds copy actions and a Ctrl+C binding to Avalonia's <see cref="TreeDataGrid"/>.
/// Enabled by setting <c>TreeDataGridCopy.IsCopyEnabled="True"</c> in XAML.
/// </summary>
public static class TreeDataGridCopy
{
	/// <summary>
	/// Menu item text that copies the whole table.
	/// </summary>
	public const string CopyTableHeader = "Copy table";

	/// <summary>
	/// Menu item text that copies the single cell chosen by the last pointer press.
	/// </summary>
	public const string CopyCellHeader = "Copy cell";

	/// <summary>
	/// Tooltip shown on a disabled <see cref="CopyCellHeader"/> item.
	/// </summary>
	public const string CopyCellUnavailableTip = "Right-click a cell to copy it.";

	/// <summary>
	/// Set to <c>True</c> on the grid in XAML to enable context-menu items, the Ctrl+C hotkey
	/// and pointer tracking that powers the cell item.
	/// </summary>
	public static readonly AttachedProperty<bool> IsCopyEnabledProperty =
		AvaloniaProperty.RegisterAttached<TreeDataGrid, bool>(
			"IsCopyEnabled",
			typeof(TreeDataGridCopy));

	/// <summary>
	/// Optional clipboard override. Unset resolves one from <see cref="Locator.ConstantContainer"/>.
	/// </summary>
	public static readonly AttachedProperty<ICopyTextClipboard> ClipboardProperty =
		AvaloniaProperty.RegisterAttached<TreeDataGrid, ICopyTextClipboard>(
			"Clipboard",
			typeof(TreeDataGridCopy));

	// Cell under the last pointer press.
	private static readonly AttachedProperty<CellAddress> LastCellProperty =
		AvaloniaProperty.RegisterAttached<TreeDataGrid, CellAddress>(
			"LastCell",
			typeof(TreeDataGridCopy));

	// Items added to the context menu, so they can be removed again.
	private static readonly AttachedProperty<AddedItems> AddedItemsProperty =
		AvaloniaProperty.RegisterAttached<TreeDataGrid, AddedItems>(
			"AddedItems",
			typeof(TreeDataGridCopy));

	/// <summary>
	/// Wires class-wide change handlers once, so every TreeDataGrid reacts to the attached
	/// properties without per-instance setup.
	/// </summary>
	static TreeDataGridCopy()
	{
		// Only a literal true enables copying; a cleared or false value runs the same path and
		// just removes what was added.
		IsCopyEnabledProperty.Changed.AddClassHandler<TreeDataGrid>(
			(grid, e) => OnIsCopyEnabledChanged(grid, e.NewValue is true));

		// A ContextMenu may be assigned after IsCopyEnabled, so the items are also added when it changes.
		Control.ContextMenuProperty.Changed.AddClassHandler<TreeDataGrid>(
			(grid, _) =>
			{
				// Re-adding on a menu swap also detaches the items and Opening handler from the
				// old menu through RemoveItems.
				if (GetIsCopyEnabled(grid))
					AddItems(grid);
			});
	}

	/// <summary>
	/// Getter for the <see cref="IsCopyEnabledProperty"/> attached property.
	/// </summary>
	public static bool GetIsCopyEnabled(TreeDataGrid grid) =>
		grid.GetValue(IsCopyEnabledProperty);

	/// <summary>
	/// Setter for the <see cref="IsCopyEnabledProperty"/> attached property.
	/// </summary>
	public static void SetIsCopyEnabled(TreeDataGrid grid, bool value) =>
		grid.SetValue(IsCopyEnabledProperty, value);

	/// <summary>
	/// Getter for the <see cref="ClipboardProperty"/> attached property.
	/// </summary>
	public static ICopyTextClipboard GetClipboard(TreeDataGrid grid) =>
		grid.GetValue(ClipboardProperty);

	/// <summary>
	/// Setter for the <see cref="ClipboardProperty"/> attached property.
	/// </summary>
	public static void SetClipboard(TreeDataGrid grid, ICopyTextClipboard value) =>
		grid.SetValue(ClipboardProperty, value);

	/// <summary>
	/// Tab separated text of the whole table: headers followed by all rows.
	/// Each cell uses <see cref="ICopyTextColumn.CopyText"/> when the column implements the
	/// interface, otherwise the formatted visible value.
	/// </summary>
	public static string TableText(TreeDataGrid grid)
	{
		ArgumentNullException.ThrowIfNull(grid);

		ITreeDataGridSource? source = grid.Source;
		if (source is null)
			return string.Empty;

		// Headers come first, so the output always has one header line even when there are no
		// rows.
		List<string> headers = source.Columns.Select(c => HeaderText(c.Header)).ToList();

		// Each row holds exactly one string per column, in column order, matching the header list.
		List<IReadOnlyList<string>> rows = new(source.Rows.Count);
		for (int row = 0; row < source.Rows.Count; row++)
		{
			string[] cells = new string[source.Columns.Count];

			for (int column = 0; column < source.Columns.Count; column++)
				cells[column] = CellText(source, column, row);

			rows.Add(cells);
		}

		return TabSeparatedTable.Build(headers, rows);
	}

	/// <summary>
	/// Text of the cell at the given zero-based column and row index, realized for the copy
	/// only. Use <see cref="CopyCellAsync"/> for the cell under the last pointer press.
	/// </summary>
	public static string CellText(TreeDataGrid grid, int columnIndex, int rowIndex)
	{
		ArgumentNullException.ThrowIfNull(grid);

		ITreeDataGridSource? source = grid.Source;
		if (source is null)
			return string.Empty;

		// A single cell is escaped the same way as table cells, so pasted text keeps tab-separated
		// rules.
		return TabSeparatedTable.Cell(CellText(source, columnIndex, rowIndex));
	}

	/// <summary>
	/// Copies <see cref="TableText"/> to the clipboard set in <see cref="ClipboardProperty"/>, or to
	/// the one in <see cref="Locator.ConstantContainer"/> when unset. Does nothing for an empty table.
	/// </summary>
	public static Task CopyTableAsync(TreeDataGrid grid) =>
		CopyAsync(grid, TableText(grid));

	/// <summary>
	/// Copies the cell last pressed within the grid. Does nothing when no cell press was recorded
	/// or the clipboard is unavailable.
	/// </summary>
	public static Task CopyCellAsync(TreeDataGrid grid)
	{
		ArgumentNullException.ThrowIfNull(grid);

		CellAddress? last = grid.GetValue(LastCellProperty);

		// No recorded press means nothing is copied; a stale address past the current bounds
		// yields empty text and so also copies nothing.
		return last is null ? Task.CompletedTask : CopyAsync(grid, CellText(grid, last.Column, last.Row));
	}

	/// <summary>
	/// Remembers the cell pressed by the user. Also callable directly by hosts that track
	/// pressed cells themselves.
	/// </summary>
	public static void SetLastCell(TreeDataGrid grid, int columnIndex, int rowIndex) =>
		grid.SetValue(LastCellProperty, new CellAddress(columnIndex, rowIndex));

	private sealed record CellAddress(int Column, int Row);

	private sealed record AddedItems(ContextMenu Menu, Control[] Items, CancelEventHandler Opening);

	/// <summary>
	/// Copies a string to the clipboard set in <see cref="ClipboardProperty"/>, or to the one in
	/// <see cref="Locator.ConstantContainer"/> when unset; nothing is copied for null or empty text.
	/// </summary>
	private static async Task CopyAsync(TreeDataGrid grid, string text)
	{
		// An explicit per-grid clipboard wins over the container one.
		ICopyTextClipboard? clipboard = GetClipboard(grid) ??
			Locator.ConstantContainer.Resolve<ICopyTextClipboard>();

		// Empty text is skipped, so copying an empty grid leaves the clipboard unchanged.
		if (clipboard is null || string.IsNullOrEmpty(text))
			return;

		await clipboard.CopyToClipBoard(text);
	}

	private static void OnIsCopyEnabledChanged(TreeDataGrid grid, bool enabled)
	{
		// The key binding is on the grid only so it doesn't steal hotkeys from the rest of the window.
		grid.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
		// Handlers and items are removed first so toggling the property repeatedly never registers
		// them twice.
		grid.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
		RemoveItems(grid);

		if (!enabled)
			return;

		// handledEventsToo lets Ctrl+C work even when the grid itself already handled the key.
		grid.AddHandler(InputElement.KeyDownEvent, OnKeyDown, handledEventsToo: true);
		grid.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed,
			RoutingStrategies.Tunnel, handledEventsToo: true);
		AddItems(grid);
	}

	private static void AddItems(TreeDataGrid grid)
	{
		// Clearing earlier items first keeps the menu from collecting duplicate copy entries.
		RemoveItems(grid);

		// Assigning a menu raises the ContextMenu change handler, which adds the items.
		if (grid.ContextMenu is null)
		{
			grid.ContextMenu = new ContextMenu();
			// Returning here avoids adding the items twice; the ContextMenu change handler
			// performs the add on the new menu.
			return;
		}

		ContextMenu menu = grid.ContextMenu;

		List<Control> items = new();

		// A separator is added only when the menu already has entries, so a fresh menu does not
		// start with one.
		if (menu.Items.Count > 0)
			items.Add(new Separator());

		MenuItem copyTable = new()
		{
			Header = CopyTableHeader,
			InputGesture = new KeyGesture(Key.C, KeyModifiers.Control)
		};

		copyTable.Click += (_, _) => SafeCopy(() => CopyTableAsync(grid));

		MenuItem copyCell = new() { Header = CopyCellHeader };

		copyCell.Click += (_, _) => SafeCopy(() => CopyCellAsync(grid));

		items.Add(copyTable);
		items.Add(copyCell);

		foreach (Control item in items)
			menu.Items.Add(item);

		// The cell item is refreshed on every opening because a press may have happened since the
		// menu was built.
		CancelEventHandler opening = (_, _) => UpdateCopyCell(grid, copyCell);

		menu.Opening += opening;
		UpdateCopyCell(grid, copyCell);

		// The menu, items and handler are stored so RemoveItems can undo exactly this addition.
		grid.SetValue(AddedItemsProperty, new AddedItems(menu, items.ToArray(), opening));
	}

	private static void UpdateCopyCell(TreeDataGrid grid, MenuItem copyCell)
	{
		bool enabled = grid.GetValue(LastCellProperty) is not null;

		copyCell.IsEnabled = enabled;
		ToolTip.SetTip(copyCell, enabled ? null : CopyCellUnavailableTip);
	}

	private static void RemoveItems(TreeDataGrid grid)
	{
		AddedItems? added = grid.GetValue(AddedItemsProperty);

		if (added is null)
			return;

		foreach (Control item in added.Items)
			added.Menu.Items.Remove(item);

		// Unsubscribing keeps the old menu from holding the grid and the item alive.
		added.Menu.Opening -= added.Opening;

		grid.SetValue(AddedItemsProperty, null);
	}

	private static void OnKeyDown(object? sender, KeyEventArgs e)
	{
		if (sender is not TreeDataGrid grid)
			return;

		// Exact modifier match: Ctrl+Shift+C or Ctrl+Alt+C are ignored.
		if (e.Key != Key.C || e.KeyModifiers != KeyModifiers.Control)
			return;

		e.Handled = true;

		SafeCopy(() => CopyTableAsync(grid));
	}

	// Tunnels, so the press is seen even when the grid handles it. The pressed cell is the one
	// under the pointer, not the selected one.
	private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if (sender is not TreeDataGrid grid)
			return;

		// Presses outside a cell, such as on headers, leave the last recorded cell untouched.
		if (e.Source is Visual visual &&
			visual.FindAncestorOfType<Avalonia.Controls.Primitives.TreeDataGridCell>(true)
				is { ColumnIndex: >= 0, RowIndex: >= 0 } cell)
		{
			SetLastCell(grid, cell.ColumnIndex, cell.RowIndex);
		}
	}

	/// <summary>
	/// Callers do not await this task, so any exception would otherwise go unobserved.
	/// </summary>
	private static async Task SafeCopy(Func<Task> copy)
	{
		try
		{
			await copy();
		}
		catch
		{
			// User gesture failed; keep the UI alive without reporting an app exception.
		}
	}

	/// <summary>
	/// Text of one realized cell. <see cref="ICopyTextColumn"/> wins over the formatted value,
	/// so data columns can copy a domain value while showing a formatted string.
	/// </summary>
	private static string CellText(ITreeDataGridSource source, int columnIndex, int rowIndex)
	{
		// Out-of-range indices give an empty string instead of throwing.
		if (columnIndex < 0 || columnIndex >= source.Columns.Count ||
			rowIndex < 0 || rowIndex >= source.Rows.Count)
		{
			return string.Empty;
		}

		IColumn column = source.Columns[columnIndex];
		// The cell is realized only for this read and always unrealized in finally, even if
		// CopyText throws.
		ICell realized = source.Rows.RealizeCell(column, columnIndex, rowIndex);

		try
		{
			if (column is ICopyTextColumn copyable)
				return copyable.CopyText(realized.Value);

			// A template cell has no text value to copy.
			if (realized is TemplateCell)
				return string.Empty;

			// Invariant culture keeps copied numbers and dates independent of the user's locale.
			return Convert.ToString(realized.Value, CultureInfo.InvariantCulture) ?? string.Empty;
		}
		finally
		{
			source.Rows.UnrealizeCell(realized, columnIndex, rowIndex);
		}
	}

	private static string HeaderText(object? header) => header switch
	{
		ColumnHeaderInfo info => info.Title,
		string text => text,
		null => string.Empty,
		
		// ToString of an arbitrary header is rarely meaningful, but it is still better than nothing.
		_ => Convert.ToString(header, CultureInfo.InvariantCulture) ?? string.Empty
	};
}
