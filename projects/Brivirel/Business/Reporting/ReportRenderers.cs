namespace Brivirel.Business.Reporting;

using System.Collections.Generic;

using Pelrenia.Reporting;

/// <summary>
/// A <see cref="ReportChart"/> placed on a sheet beside one of its tables.
/// </summary>
public sealed record SheetChartPlan(ReportChart Chart, int TableIndex, ReportTable Beside = null);

/// <summary>
/// A single sheet about to be written: its name, its tables and, optionally, its charts.
/// </summary>
public sealed record SheetPlan(string Name, IReadOnlyList<ReportTable> Tables, IReadOnlyList<SheetChartPlan> Charts = null);
