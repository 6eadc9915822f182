using System.Collections.Generic;
using System.Text;

namespace Brivirel.CustomControls;

/// <summary>
/// Text of a table for pasting into a spreadsheet: cells split by tabs, rows by line breaks,
/// the header row first and no line break after the last row.
/// </summary>
public static class TabSeparatedTable
{
	public static string Build(IReadOnlyList<string> headers, IReadOnlyList<IReadOnlyList<string>> rows)
	{
		var text = new StringBuilder();
		AppendRow(text, headers);
		foreach (var row in rows)
		{
			text.Append(Environment.NewLine);
			AppendRow(text, row);
		}
		return text.ToString();
	}

	/// <summary>
	/// A tab or line break inside a cell would start another cell or row when pasted, so each
	/// becomes a space.
	/// </summary>
	public static string Cell(string? text)
	{
		if (string.IsNullOrEmpty(text)) return string.Empty;
		var cell = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') continue;
			cell.Append(c is '\t' or '\r' or '\n' ? ' ' : c);
		}
		return cell.ToString();
	}

	private static void AppendRow(StringBuilder text, IReadOnlyList<string> cells)
	{
		for (int i = 0; i < cells.Count; i++)
		{
			if (i > 0) text.Append('\t');
			text.Append(Cell(cells[i]));
		}
	}
}
