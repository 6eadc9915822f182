namespace Pelrenia.Reporting;

/// <summary>
/// Resolves the numeric data behind a chart series.
/// </summary>
public static class ReportChartData
{
    /// <summary>
    /// The raw table a series draws from: built-in data for a built-in series, or
    /// another experimental's result rows for a cross-experimental series.
    /// Returns <c>null</c> if the referenced experimental has no data.
    /// </summary>
    public static ReportTable SourceTable(ResultsReportData data, ReportChart chart, ReportChartSeries series)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(series);

        if (series.Source == ReportSeriesSource.ChartData)
        {
            return chart.Data;
        }

        // Cross-experimental lookup takes the first pattern whose label matches exactly; a later
        // duplicate label is never reached.
        foreach (PatternReport pattern in data.Patterns)
        {
            if (pattern.Label == chart.Experimental)
            {
                return pattern.Points;
            }
        }
        // No matching pattern gives null, which Resolve and ResolveLabels turn into empty arrays.
        return null;
    }

    /// <summary>
    /// How many rows to plot: all of the source's rows, capped by
    /// <see cref="ReportChartSeries.RowCount"/> when one is set.
    /// </summary>
    public static int RowCount(ReportTable table, ReportChartSeries series)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(series);

        int full = table.Rows.Count;
        // With no cap set, the cap equals the full row count.
        int cap = series.RowCount ?? full;
        // Clamping keeps a negative cap at zero rows and an oversized cap at the table size, e.g.
        // cap 50 on 12 rows plots 12.
        return System.Math.Clamp(cap, 0, full);
    }

    /// <summary>
    /// Resolves a series to its (X, Y) value arrays. Non-numeric cells and cells of a
    /// missing column are NaN.
    /// </summary>
    public static (double[] X, double[] Y) Resolve(ResultsReportData data, ReportChart chart, ReportChartSeries series)
    {
        ReportTable table = SourceTable(data, chart, series);
        if (table == null)
        {
            return ([], []);
        }

        // X and Y use the same row count, so both arrays always match in length.
        int count = RowCount(table, series);
        var x = new double[count];
        var y = new double[count];
        for (int row = 0; row < count; row++)
        {
            x[row] = NumberAt(table, row, series.XColumn);
            y[row] = NumberAt(table, row, series.YColumn);
        }
        return (x, y);
    }

    /// <summary>
    /// A series' display strings at the same plotted point as its numeric values: the text of
    /// its X column, or an empty string when it has none. Resolved per series, so series of
    /// different lengths each carry their own labels.
    /// </summary>
    public static string[] ResolveLabels(ResultsReportData data, ReportChart chart, ReportChartSeries series)
    {
        ReportTable table = SourceTable(data, chart, series);
        if (table == null)
        {
            return [];
        }

        int count = RowCount(table, series);
        var labels = new string[count];
        for (int row = 0; row < count; row++)
        {
            IReadOnlyList<ReportCell> cells = table.Rows[row];
            // An out-of-range X column gives an empty label rather than throwing, mirroring
            // NumberAt returning NaN.
            labels[row] = series.XColumn >= 0 && series.XColumn < cells.Count
                ? cells[series.XColumn].DisplayText
                : string.Empty;
        }
        return labels;
    }

    private static double NumberAt(ReportTable table, int row, int column)
    {
        IReadOnlyList<ReportCell> cells = table.Rows[row];
        if (column < 0 || column >= cells.Count)
        {
            return double.NaN;
        }

        ReportCell cell = cells[column];
        // Only the three numeric kinds count; text or other cells become NaN so the point keeps
        // its position.
        return cell.Kind is ReportCellKind.Integer or ReportCellKind.Number or ReportCellKind.Esd
            ? cell.Number
            : double.NaN;
    }
}
