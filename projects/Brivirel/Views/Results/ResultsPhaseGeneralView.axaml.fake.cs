/*
 * Builds two parts of a results view for crystalline phases in code: a row of four right-aligned
 * values and a header with a severity marker beside a wrapping description. Both static methods
 * return a new Grid whose bindings set no source. Values therefore appear only once the control
 * inherits a DataContext that exposes the bound paths. The value row's columns carry shared size
 * group names so that rows built separately can line up, which needs an ancestor with
 * Grid.IsSharedSizeScope set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.CustomControls;

namespace Brivirel.Views.Results
{
    public partial class ResultsPhaseGeneralView : UserControl
    {
        // Row with the phase values, columns shared across rows by size group.
        private static Control BuildPhaseValuesRow()
        {
            var grid = new Grid();
            // An Auto width in a shared group makes each column as wide as its widest cell across
            // all grids in the same scope. For example, areas of "5.2" and "12.75" in two rows
            // both get the width of "12.75".
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "slice" });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "sliceX" });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "sliceVolume" });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "sliceMass" });

            var areaText = new TextBlock();
            grid.Children.Add(areaText);
            Grid.SetColumn(areaText, 0);
            areaText.Bind(TextBlock.TextProperty, new Binding("CrystallinePhasePropertyPercentualAreaViewModel.Value"));
            areaText.TextAlignment = TextAlignment.Right;
            // The right margin of 16 separates this column from the next one.
            areaText.Margin = new Thickness(0, 0, 16, 0);

            var volumeText = new TextBlock();
            grid.Children.Add(volumeText);
            Grid.SetColumn(volumeText, 1);
            volumeText.Bind(TextBlock.TextProperty, new Binding("CrystallinePhasePropertyPercentualVolumeViewModel.Value"));
            volumeText.TextAlignment = TextAlignment.Right;
            volumeText.Margin = new Thickness(0, 0, 16, 0);

            var grainSizeText = new TextBlock();
            grid.Children.Add(grainSizeText);
            Grid.SetColumn(grainSizeText, 2);
            grainSizeText.Bind(TextBlock.TextProperty, new Binding("GrainSizeBestFitPhasePropertyViewModel.Value"));
            grainSizeText.TextAlignment = TextAlignment.Right;
            grainSizeText.Margin = new Thickness(0, 0, 16, 0);

            var chiSquareText = new TextBlock();
            grid.Children.Add(chiSquareText);
            Grid.SetColumn(chiSquareText, 3);
            chiSquareText.Bind(TextBlock.TextProperty, new Binding("GrainSizeBestFitPhaseChiSquareViewModel.Value"));
            // The chi-square text gets no right margin because no column follows it.
            chiSquareText.TextAlignment = TextAlignment.Right;

            return grid;
        }

        // Phase header with severity marker, name, strategy and quantitative notes.
        private static Control BuildPhaseHeader()
        {
            var grid = new Grid();
            var columns = new ColumnDefinitions();
            columns.Capacity = 2;
            columns.Add(new ColumnDefinition(GridLength.Auto));
            // The star column takes the width left after the marker, so the description wraps
            // inside that space rather than widening the grid.
            columns.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
            // The whole collection is assigned at once, replacing the grid's default empty column
            // definitions.
            grid.ColumnDefinitions = columns;
            grid.Margin = new Thickness(8, 4, 8, 4);

            var severityIndicator = new SeverityIndicator();
            // With no Grid.SetColumn call, the indicator stays in column 0, the Auto column sized
            // to the marker.
            grid.Children.Add(severityIndicator);
            severityIndicator.Bind(SeverityIndicator.LevelProperty, new Binding("Severity"));
            severityIndicator.VerticalAlignment = VerticalAlignment.Top;
            severityIndicator.Margin = new Thickness(0, 0, 8, 0);

            var descriptionText = new TextBlock();
            grid.Children.Add(descriptionText);
            Grid.SetColumn(descriptionText, 1);
            descriptionText.TextWrapping = TextWrapping.Wrap;

            var phaseNameRun = new Run();
            phaseNameRun.Bind(Run.TextProperty, new Binding("PhaseFullName.Value"));
            descriptionText.Inlines!.Add(phaseNameRun);
            // Literal spaces separate the runs. If a bound value is empty, its spaces still
            // remain, so two spaces can end up next to each other.
            descriptionText.Inlines.Add(" ");

            var strategyRun = new Run();
            strategyRun.Bind(Run.TextProperty, new Binding("EvaluationStrategy"));
            descriptionText.Inlines.Add(strategyRun);
            descriptionText.Inlines.Add(" ");

            var quantitativeRun = new Run();
            quantitativeRun.Bind(Run.TextProperty, new Binding("QuantitativePhaseInformation.Value"));
            // Only the quantitative note is italic, which sets it apart from the name and the
            // strategy.
            quantitativeRun.FontStyle = FontStyle.Italic;
            descriptionText.Inlines.Add(quantitativeRun);

            return grid;
        }
    }
}
