namespace Brivirel.Business.Reporting;

/// <summary>
/// Where a table was written on a sheet: its header and first data rows, the column each of its
/// columns starts at, its row count and the column one past its last.
/// </summary>
internal sealed record XlsxTableLayout(string Sheet, int HeaderRow, int FirstDataRow, IReadOnlyList<int> ColumnIndex, int RowCount, int EndColumn);

/// <summary>
/// A chart series' cell references as formulas, with the values and labels cached beside them.
/// </summary>
public sealed record XlsxSeriesRange(string XFormula, string YFormula, IReadOnlyList<double> X, IReadOnlyList<double> Y, IReadOnlyList<string> Labels);
