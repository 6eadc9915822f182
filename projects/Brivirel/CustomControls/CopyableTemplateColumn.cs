using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using System;

namespace Brivirel.CustomControls;

/// <summary>
/// A <see cref="TemplateColumn{TModel}"/> whose copy text comes from a selector, giving hosts
/// with an explicit column type the <see cref="ICopyTextColumn"/> path beside
/// <see cref="TextColumn{TModel,TValue}"/>.
/// </summary>
public sealed class CopyableTemplateColumn<TModel> : TemplateColumn<TModel>, ICopyTextColumn
	where TModel : class
{
	private readonly Func<TModel, string> copyText;

	public CopyableTemplateColumn(
		object? header,
		IDataTemplate? cellTemplate,
		Func<TModel, string> copyText)
		: base(header, cellTemplate)
	{
		ArgumentNullException.ThrowIfNull(copyText);

		this.copyText = copyText;
	}

	/// <summary>
	/// Any value that is not a TModel copies as empty text rather than throwing.
	/// </summary>
	public string CopyText(object? cellValue)
	{
		if (cellValue is not TModel model)
			return string.Empty;

		// A selector returning null is treated as empty so the table builder never sees null.
		return copyText(model) ?? string.Empty;
	}
}
