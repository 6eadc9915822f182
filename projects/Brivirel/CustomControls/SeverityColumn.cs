using System;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.Models.Results;

namespace Brivirel.CustomControls;

/// <summary>
/// A results-table column that shows a row's severity as a coloured mark: "!" for an error, "?"
/// for a caution, "✓" for a success, "i" for information and nothing for none. The mark's name is
/// its tooltip, so the column can be read without the colours.
/// </summary>
public static class SeverityColumn
{
    public static TemplateColumn<T> Create<T>(object? header, Func<T, SeverityLevel> level) where T : class =>
        new(header, new FuncDataTemplate<T>((row, _) => Mark(row is null ? SeverityLevel.None : level(row))), GridLength.Auto);

    internal static Control Mark(SeverityLevel level)
    {
        var (glyph, brushKey, name) = level switch
        {
            SeverityLevel.Error => ("!", "Brivirel.Brush.Error", "Error"),
            SeverityLevel.Caution => ("?", "Brivirel.Brush.Caution", "Caution"),
            SeverityLevel.Success => ("✓", "Brivirel.Brush.Success", "Success"),
            SeverityLevel.Info => ("i", "Brivirel.Brush.Info", "Information"),
            _ => ("", null, null),
        };
        var mark = new TextBlock
        {
            Text = glyph,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        if (brushKey is not null)
        {
            mark.Bind(TextBlock.ForegroundProperty, mark.GetResourceObservable(brushKey));
            ToolTip.SetTip(mark, name);
        }
        return mark;
    }
}
