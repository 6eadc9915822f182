/*
 * Builds a grid row of six text cells for one gain-region row item, each bound to one string
 * property of that item through a compiled-binding path. Each column joins a named shared size
 * group, so matching columns can line up across separate rows.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace Brivirel.Views.Results;

public partial class ResultsGainMapView : UserControl
{
    private static Control BuildGainMapRow(IServiceProvider serviceProvider)
    {
        var row = new Grid();
        foreach (var group in new[] { "region", "points", "simple", "complex", "gain", "fraction" })
        {
            // Each column joins the group of the same index, so matching cells in other rows can
            // share one width when an ancestor enables shared size scope.
            row.ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = group });
        }

        // Only the region cell is centred; AddCell returns the TextBlock, which allows this.
        AddCell(row, 0, Cell("Region", r => r.Region), serviceProvider).HorizontalAlignment = HorizontalAlignment.Center;
        AddCell(row, 1, Cell("PointsText", r => r.PointsText), serviceProvider);
        AddCell(row, 2, Cell("MeanResidualSimpleText", r => r.MeanResidualSimpleText), serviceProvider);
        AddCell(row, 3, Cell("MeanResidualComplexText", r => r.MeanResidualComplexText), serviceProvider);
        AddCell(row, 4, Cell("GainText", r => r.GainText), serviceProvider);
        AddCell(row, 5, Cell("GainFractionText", r => r.GainFractionText), serviceProvider);
        return row;
    }

    // The row's text properties, read through the compiled-binding path like the generated accessors were.
    private static IPropertyInfo Cell(string name, Func<Brivirel.ViewModels.Results.GainRegionRow, string> read) =>
        new ClrPropertyInfo(name, o => read((Brivirel.ViewModels.Results.GainRegionRow)o), null, typeof(string));

    private static TextBlock AddCell(Grid row, int column, IPropertyInfo property, IServiceProvider serviceProvider)
    {
        var cell = new TextBlock();
        row.Children.Add(cell);
        Grid.SetColumn(cell, column);
        cell.Classes.Add("cell");
        // The one-segment path reads the row item's property through the INotifyPropertyChanged
        // accessor, so the text follows change notifications.
        var binding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
            .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
            .Build());
        cell.Bind(TextBlock.TextProperty, binding);
        return cell;
    }
}
