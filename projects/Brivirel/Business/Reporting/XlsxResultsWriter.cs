/*
 * Turns a results report into an .xlsx package in two passes. Plan first decides the sheets, the
 * tables each one holds and where each chart goes, and it places each chart on at most one sheet.
 * Write then lays out every sheet through BuildWorksheet, which records in a shared layout map
 * where each table's header, data rows and value columns landed. AddCharts runs only after all
 * sheets exist, because Range turns a chart series into absolute cell formulas by looking up its
 * source table in that map, and that table may sit on another sheet. A StyleRegistry collects one
 * number format per decimal count while cells are written, and its stylesheet is built last so
 * that it holds all of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Pelrenia.Reporting;

using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Brivirel.Business.Reporting
{
    /// <summary>
    /// Writes a results report as a formula-capable spreadsheet: the tables become sheets with
    /// number cells, correction esd is a column beside its value, and every data-backed chart is an
    /// embedded <c>c:chart</c> whose series cite sheet cells rather than baking the numbers in.
    /// </summary>
    public sealed class XlsxResultsWriter : IResultsWorkbookWriter
    {
        /// <summary>
        /// Serves as both the title of the software-citation table and the header of its single
        /// text column.
        /// </summary>
        public const string SoftwareTitle = "Software";
        /// <summary>
        /// Appended to a dataset label to name the sheet that collects that dataset's remaining
        /// charts.
        /// </summary>
        public const string ChartsSuffix = " - Charts";

        /// <summary>
        /// Bounds, in character widths, on the column width BuildWorksheet derives from a column's
        /// longest text plus two.
        /// </summary>
        private const double MinWidth = 8;
        private const double MaxWidth = 60;
        /// <summary>
        /// The longest chart title kept in a sheet name; ShortTitle cuts the title to this many
        /// characters and then drops trailing spaces.
        /// </summary>
        private const int MaxChartTitleInSheetName = 18;

        /// <summary>Chart sizes in EMUs, 914400 to the inch: a scatter chart is 6 by 3.5 inches, one with equal axes is square.</summary>
        private const long ScatterWidth = 5486400L;
        private const long ScatterHeight = 3200400L;

        /// <summary>
        /// A pie chart is 4.5 by 3.5 inches.
        /// </summary>
        private const long PieWidth = 4114800L;
        private const long PieHeight = 3200400L;

        /// <summary>
        /// 4.5 inches a side, used for charts that ask for equal axes.
        /// </summary>
        private const long SquareSide = 4114800L;

        /// <summary>A Calibri row, as Excel sizes it by default.</summary>
        private const long RowHeight = 190500L;

        /// <summary>
        /// One builder per chart kind; AddCharts skips a chart whose kind has no entry here, so
        /// that chart gets no drawing.
        /// </summary>
        private readonly Dictionary<ReportChartKind, IXlsxChartBuilder> builders = new Dictionary<ReportChartKind, IXlsxChartBuilder>();

        /// <summary>A writer carrying the shipped chart kinds.</summary>
        public XlsxResultsWriter() : this(new IXlsxChartBuilder[] { new XlsxScatterChartBuilder(), new XlsxPieChartBuilder() })
        {
        }

        /// <summary>
        /// Any set of builders is accepted; a chart kind with no builder in the set simply produces
        /// no chart.
        /// </summary>
        public XlsxResultsWriter(IEnumerable<IXlsxChartBuilder> chartBuilders)
        {
            ArgumentNullException.ThrowIfNull(chartBuilders);
            foreach (IXlsxChartBuilder builder in chartBuilders)
            {
                // A later builder for the same kind replaces the earlier one.
                builders[builder.Kind] = builder;
            }
        }

        /// <summary>
        /// Builds the whole package into output, and the package is completed when the
        /// SpreadsheetDocument is disposed at the end of the using block.
        /// </summary>
        public void Write(ResultsReportData data, Stream output)
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(output);

            // The plan is computed up front, so sheet names and sheet order are fixed before any
            // part is created.
            IReadOnlyList<SheetPlan> plans = Plan(data);
            // Shared by every sheet, so each decimal count seen anywhere gets exactly one cell
            // format.
            StyleRegistry styles = new StyleRegistry();

            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Create(output, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = spreadsheet.AddWorkbookPart();
                workbookPart.Workbook = new();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                // Collected across all sheets and appended after the loop, so the workbook holds
                // at most one DefinedNames element.
                DefinedNames filters = new DefinedNames();
                // The filtered range a table spans on its sheet, so a driving chart can cite the
                // exact rows the filter leaves visible.
                Dictionary<ReportTable, XlsxTableLayout> written = new Dictionary<ReportTable, XlsxTableLayout>(ReferenceEqualityComparer.Instance);
                // Charts may cite tables on any sheet, so they are drawn once every sheet is laid out.
                var drawn = new List<(SheetPlan Plan, WorksheetPart Part)>();
                // Sheet ids are one-based and follow plan order; the filter name's LocalSheetId is
                // the zero-based position, hence sheetId - 1.
                uint sheetId = 1;

                foreach (SheetPlan plan in plans)
                {
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    // BuildWorksheet also fills written with each table's layout and hands back
                    // the filter range of a single-table sheet, or null for any other sheet.
                    worksheetPart.Worksheet = BuildWorksheet(plan, data.HasCorrectedEsd, styles, written, out string? filterRange);
                    drawn.Add((plan, worksheetPart));

                    sheets.Append(new Sheet
                    {
                        Id = workbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId,
                        Name = plan.Name,
                    });

                    // Example: a sheet named Phase A's with range $A$1:$C$6 gives 'Phase
                    // A''s'!$A$1:$C$6, scoped to that sheet by its zero-based position.
                    if (filterRange != null)
                    {
                        // A ranged filter is defined on the name Excel reads back into AutoFilter.Range;
                        // it is workbook state, so it enters the Workbook once every sheet is known.
                        filters.Append(new DefinedName("'" + plan.Name.Replace("'", "''", StringComparison.Ordinal) + "'!" + filterRange)
                        {
                            Name = "_xlnm._FilterDatabase",
                            LocalSheetId = sheetId - 1,
                            Hidden = true,
                        });
                    }

                    sheetId++;
                }

                // When no sheet has a filter, the DefinedNames element is left out entirely rather
                // than written empty.
                if (filters.HasChildren)
                {
                    workbookPart.Workbook.Append(filters);
                }

                // AddCharts returns at once for a plan with no charts, so only sheets that carry
                // charts gain a drawing part.
                foreach ((SheetPlan plan, WorksheetPart worksheetPart) in drawn)
                {
                    AddCharts(data, plan, worksheetPart, written);
                }

                // Built after every worksheet, because cells register their decimal counts as they
                // are written; building it earlier would miss formats that later cells refer to.
                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = styles.Build();

                spreadsheet.PackageProperties.Title = "Refinement results: " + data.WorkName;
                spreadsheet.PackageProperties.Subject = "Results of a powder diffraction refinement";
                // The creation time is taken as UTC from the report's generation timestamp.
                spreadsheet.PackageProperties.Created = data.GeneratedAt.UtcDateTime;
            }
        }

        /// <summary>The workbook an export would write: one sheet per summary, inputs, phase and pattern band, and per-table chart sheets.</summary>
        public static IReadOnlyList<SheetPlan> Plan(ResultsReportData data)
        {
            ArgumentNullException.ThrowIfNull(data);

            SheetNames names = new SheetNames();
            List<SheetPlan> plans = new List<SheetPlan>();
            // A null chart list is treated as an empty one.
            IReadOnlyList<ReportChart> charts = data.Charts ?? Array.Empty<ReportChart>();
            // Compares by reference, so two charts that look equal are still tracked separately;
            // placed.Add returning false is what keeps a chart off a second sheet.
            HashSet<ReportChart> placed = new HashSet<ReportChart>(ReferenceEqualityComparer.Instance);

            // The summary sheet stacks the summary table first, followed by serial correlation and
            // software citations when each has content.
            List<ReportTable> summary = new List<ReportTable> { data.Summary };

            if (!data.SerialCorrelation.IsEmpty)
            {
                summary.Add(data.SerialCorrelation);
            }

            if (data.SoftwareCitations.Count > 0)
            {
                // Citations become a one-column text table with one row per citation string.
                summary.Add(new ReportTable(SoftwareTitle, new[] { new ReportColumn(SoftwareTitle, string.Empty, ReportColumnKind.Text) }, data.SoftwareCitations.Select(s => (IReadOnlyList<ReportCell>)new[] { ReportCell.FromText(s) }).ToList()));
            }

            plans.Add(new SheetPlan(names.Add("Summary"), summary));
            plans.Add(new SheetPlan(names.Add("Variables"), new[] { data.Variables }));
            plans.Add(new SheetPlan(names.Add("Phases"), new[] { data.Phases }));

            foreach (PhaseReport phase in data.PhaseDetails)
            {
                // Atoms join the cell table only when present, so a phase with no atoms gets a
                // single-table sheet with a frozen header and filter.
                List<ReportTable> cell = new List<ReportTable> { phase.CellAndAtoms };

                if (!phase.Atoms.IsEmpty)
                {
                    cell.Add(phase.Atoms);
                }

                plans.Add(new SheetPlan(names.Add(phase.Label, " - Cell and atoms"), cell));
                // Reflections always get a sheet, even when that table is empty.
                plans.Add(new SheetPlan(names.Add(phase.Label, " - Reflections"), new[] { phase.Reflections }));

                if (!phase.Microstructure.IsEmpty)
                {
                    plans.Add(new SheetPlan(names.Add(phase.Label, " - Microstructure"), new[] { phase.Microstructure }));
                }

                // Distances, angles and valences share one sheet in that order, keeping only the
                // non-empty tables; the sheet is skipped when all three are empty.
                List<ReportTable> bonds = new[] { phase.BondDistances, phase.BondAngles, phase.BondValences }.Where(t => !t.IsEmpty).ToList();

                if (bonds.Count > 0)
                {
                    plans.Add(new SheetPlan(names.Add(phase.Label, " - Bonds"), bonds));
                }

                // A chart placed beside a phase follows that phase's sheets.
                foreach (ReportChart chart in charts)
                {
                    // A phase chart must match both the dataset label and the phase label and must
                    // have data columns; placed.Add is tested last, so a chart that fails the
                    // match is not marked as placed.
                    if (chart.Placement == ReportChartPlacement.Phase && chart.Experimental == phase.ExperimentalLabel && chart.Phase == phase.Label && HasColumns(chart) && placed.Add(chart))
                    {
                        plans.Add(ChartSheet(names.Add(phase.Label, " - " + ShortTitle(chart.Title)), chart));
                    }
                }
            }

            // Every pattern's points go on one sheet in pattern order, so a pattern's index in
            // Patterns is also its table index on that sheet.
            if (data.Patterns.Count > 0)
            {
                List<ReportTable> points = data.Patterns.Select(p => p.Points).ToList();
                List<SheetChartPlan> together = new List<SheetChartPlan>();

                // A chart placed with its pattern rides the pattern band, with its own table beside
                // the points when it has one.
                foreach (ReportChart chart in charts)
                {
                    if (chart.Placement == ReportChartPlacement.Fit)
                    {
                        // A fit chart whose dataset label names no pattern gets -1 and stays
                        // unplaced, which leaves it for the per-dataset chart sheets below if it
                        // has columns.
                        int index = IndexOfPattern(data, chart.Experimental);

                        if (index >= 0 && placed.Add(chart))
                        {
                            // Beside is set to the chart's own table only when that table has
                            // columns; BuildWorksheet then writes it to the right of the matching
                            // points table.
                            together.Add(new SheetChartPlan(chart, index, Beside: chart.Data.Columns.Count > 0 ? chart.Data : null));
                        }
                    }
                }

                plans.Add(new SheetPlan(names.Add("Pattern"), points, together.Count > 0 ? together : null));
            }

            // Dataset labels are visited in the order they first appear and are compared
            // ordinally.
            foreach (string experimental in charts.Select(c => c.Experimental).Distinct(StringComparer.Ordinal).ToList())
            {
                // Phase charts are excluded here and get their own sheets further down.
                List<ReportChart> own = charts.Where(c => c.Experimental == experimental && c.Placement != ReportChartPlacement.Phase && HasColumns(c) && !placed.Contains(c)).ToList();

                if (own.Count != 0)
                {
                    own.ForEach(c => placed.Add(c));
                    // Each chart's own table becomes one table on this sheet, and SheetChartPlan
                    // index i ties chart i to table i.
                    plans.Add(new SheetPlan(names.Add(experimental, ChartsSuffix), own.Select(c => c.Data).ToList(), own.Select((c, i) => new SheetChartPlan(c, i)).ToList()));
                }
            }

            // Phase charts that matched no reported phase get one sheet each, named after their
            // phase or, when Phase is null, after their dataset.
            foreach (ReportChart chart in charts)
            {
                if (chart.Placement == ReportChartPlacement.Phase && HasColumns(chart) && placed.Add(chart))
                {
                    plans.Add(ChartSheet(names.Add(chart.Phase ?? chart.Experimental, " - " + ShortTitle(chart.Title)), chart));
                }
            }

            // The closing sheets are always present, and the restraints sheet is added only when
            // that table is non-empty.
            plans.Add(new SheetPlan(names.Add("Correlations"), new[] { data.Correlations }));
            plans.Add(new SheetPlan(names.Add("Plausibility"), new[] { data.Plausibility }));

            if (!data.Restraints.IsEmpty)
            {
                plans.Add(new SheetPlan(names.Add("Restraints"), new[] { data.Restraints }));
            }

            return plans;
        }

        /// <summary>The banner row over one column: its name, then its correction esd when the analysis has one.</summary>
        public static IReadOnlyList<string> SheetHeaders(ReportColumn column, bool hasCorrectedEsd)
        {
            ArgumentNullException.ThrowIfNull(column);

            if (column.Kind != ReportColumnKind.Esd)
            {
                return new[] { column.HeaderWithUnit };
            }

            // Example: an esd column with header a and unit Å gives the value header, then "a esd
            // / Å" and, with corrected esd, "a corrected esd / Å"; with no unit the suffix is
            // dropped.
            string unit = string.IsNullOrEmpty(column.Unit) ? string.Empty : " / " + column.Unit;

            return hasCorrectedEsd
                ? new[] { column.HeaderWithUnit, column.Header + " esd" + unit, column.Header + " corrected esd" + unit }
                : new[] { column.HeaderWithUnit, column.Header + " esd" + unit };
        }

        /// <summary>
        /// The decimal places the value in an esd text such as <c>20.678(6)</c> shows before its
        /// parenthetical: three there, none for a value with no decimal point, and <c>null</c> for
        /// empty, exponential or digitless text.
        /// </summary>
        public static int? DecimalsOfEsdText(string? text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // The value ends at the first round or square bracket, and text without either bracket
            // is read whole.
            int bracket = text.IndexOfAny(['(', '[']);
            ReadOnlySpan<char> digits = (bracket < 0 ? text : text[..bracket]).AsSpan().Trim();

            // Any E or e rules out exponent notation, so 1.2E-3(4) gives null; the text must also
            // contain at least one digit.
            if (digits.IsEmpty || digits.IndexOfAny('E', 'e') >= 0 || !digits.ContainsAnyInRange('0', '9'))
            {
                return null;
            }

            int point = digits.IndexOf('.');

            if (point < 0)
            {
                // Example: -5(2) has no decimal point and gives 0.
                return 0;
            }

            int integral = 0;

            // Counts digits after the point up to the first non-digit: 20.678(6) gives 3, and
            // 12.(3) gives 0.
            for (int i = point + 1; i < digits.Length && char.IsAsciiDigit(digits[i]); i++)
            {
                integral++;
            }

            return integral;
        }

        /// <summary>
        /// The decimal places a number format such as <c>F4</c> or <c>N2</c> displays, or
        /// <c>null</c> for one with no place count to read off, where the value prints as the
        /// spreadsheet's number format gives it.
        /// </summary>
        public static int? DecimalsOfFormat(string? format) => string.IsNullOrEmpty(format) || format.Length < 2 || format[0] is not ('F' or 'N' or 'f' or 'n') || !int.TryParse(format.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out int decimals) ? (int?)null : decimals;

        /// <summary>
        /// Writes the sheet's tables top to bottom from row 1. Each table gets an optional title
        /// row, a header row, an optional note row and its data rows, and a multi-table sheet
        /// leaves one blank row after each table. The layout of every table is recorded in written
        /// for the chart pass.
        /// </summary>
        private static Worksheet BuildWorksheet(SheetPlan sheet, bool hasCorrectedEsd, StyleRegistry styles, Dictionary<ReportTable, XlsxTableLayout> written, out string? filterRange)
        {
            filterRange = null;

            SheetData data = new SheetData();
            List<double> widths = new List<double>();
            // A single-table sheet gets no title row but does get a frozen header and an
            // autofilter; stacked tables get titles and gaps instead.
            bool alone = sheet.Tables.Count == 1;
            uint row = 1;

            for (int t = 0; t < sheet.Tables.Count; t++)
            {
                ReportTable table = sheet.Tables[t];
                // The first chart plan that points at this table and has a Beside table supplies a
                // second table, written on the same rows to its right.
                ReportTable? driver = sheet.Charts?.FirstOrDefault(c => c.TableIndex == t && c.Beside != null)?.Beside;

                if (!alone)
                {
                    Row title = new Row { RowIndex = row };
                    title.Append(TextCell(0, row, table.Title, 1U));
                    data.Append(title);
                    row++;
                }

                uint headerRow = row;
                Row header = new Row { RowIndex = row };
                IReadOnlyList<int> starts = AppendHeaders(header, table, 0, row, hasCorrectedEsd, widths, out int width);
                int width0 = width;
                // One empty column separates the two tables: a table that fills columns A to C
                // puts the side table from column E.
                int start = width0 + 1;
                IReadOnlyList<int>? startsOfDriver = driver == null ? (IReadOnlyList<int>?)null : AppendHeaders(header, driver, start, row, hasCorrectedEsd, widths, out _);
                data.Append(header);
                row++;

                // The note stands in for an empty table's rows and sits right under its header.
                if (table.IsEmpty && !string.IsNullOrEmpty(table.Note))
                {
                    Row note = new Row { RowIndex = row };
                    note.Append(TextCell(0, row, table.Note!));
                    data.Append(note);
                    row++;
                }

                uint firstDataRow = row;
                // Rows run to the length of the longer table, and the shorter table simply leaves
                // its cells out in the extra rows.
                int rows = Math.Max(table.Rows.Count, driver == null ? 0 : driver.Rows.Count);

                for (int r = 0; r < rows; r++)
                {
                    Row excel = new Row { RowIndex = row };

                    if (r < table.Rows.Count)
                    {
                        AppendRow(excel, table, table.Rows[r], 0, row, hasCorrectedEsd, styles, widths);
                    }

                    if (driver != null && r < driver.Rows.Count)
                    {
                        AppendRow(excel, driver, driver.Rows[r], start, row, hasCorrectedEsd, styles, widths);
                    }

                    data.Append(excel);
                    row++;
                }

                // TryAdd keeps the first layout when the same table instance is written more than
                // once, so charts cite the place where it first appeared.
                written.TryAdd(table, new XlsxTableLayout(sheet.Name, (int)headerRow, (int)firstDataRow, starts, table.Rows.Count, width0));

                if (driver != null && startsOfDriver != null)
                {
                    // The last argument here is one past the side table's final sheet column,
                    // which matches what width0 is for the main table.
                    written.TryAdd(driver, new XlsxTableLayout(sheet.Name, (int)headerRow, (int)firstDataRow, startsOfDriver, driver.Rows.Count, start + SheetWidth(driver, hasCorrectedEsd)));
                }

                // Example: header row 1 with 5 data rows over three columns gives $A$1:$C$6; an
                // empty table without a note gives only its header row, $A$1:$C$1, through the
                // Math.Max.
                if (alone && width0 > 0)
                {
                    // A filter's buttons belong to one header row, so it is defined on the table with no
                    // title above it; Excel reads that range into the button row it draws.
                    filterRange = "$A$" + headerRow + ":$" + ColumnName(width0 - 1) + "$" + Math.Max(headerRow, firstDataRow + (uint)table.Rows.Count - 1);
                }

                if (!alone)
                {
                    // Leaves one blank row before the next table's title.
                    row++;
                }
            }

            Worksheet worksheet = new Worksheet();

            if (alone)
            {
                // Freezes row 1, the header of the lone table, so it stays visible while
                // scrolling.
                worksheet.Append(new SheetViews(new SheetView(new Pane { VerticalSplit = 1, TopLeftCell = "A2", ActivePane = PaneValues.BottomLeft, State = PaneStateValues.Frozen }, new Selection { Pane = PaneValues.BottomLeft }) { WorkbookViewId = 0 }));
            }

            if (widths.Count > 0)
            {
                Columns columns = new Columns();

                for (int c = 0; c < widths.Count; c++)
                {
                    // Example: a longest entry of 12 characters gives width 14; a 2-character
                    // column is raised to 8, and a 100-character column is capped at 60.
                    double width = Math.Clamp(widths[c] + 2, MinWidth, MaxWidth);
                    columns.Append(new Column { Min = (uint)(c + 1), Max = (uint)(c + 1), Width = width, CustomWidth = true });
                }

                worksheet.Append(columns);
            }

            // Children are appended in the order the worksheet schema fixes: views, then columns,
            // data and filter; AddCharts later adds the drawing reference after all of them.
            worksheet.Append(data);

            if (filterRange != null)
            {
                // The sheet's filter takes the same range without dollar signs, while the defined
                // name keeps the absolute form.
                worksheet.Append(new AutoFilter { Reference = filterRange.Replace("$", string.Empty, StringComparison.Ordinal) });
            }

            return worksheet;
        }

        /// <summary>
        /// Writes a table's bold header cells starting at sheet column start. It returns, for each
        /// report column, the zero-based sheet column of its first cell, and end is set to one past
        /// the last column written. Range later uses those starts to find the value column of a
        /// series.
        /// </summary>
        private static IReadOnlyList<int> AppendHeaders(Row header, ReportTable table, int start, uint row, bool hasCorrectedEsd, List<double> widths, out int end)
        {
            int[] starts = new int[table.Columns.Count];
            int column = start;

            for (int c = 0; c < table.Columns.Count; c++)
            {
                starts[c] = column;

                foreach (string part in SheetHeaders(table.Columns[c], hasCorrectedEsd))
                {
                    header.Append(TextCell(column, row, part, 1U));
                    Widen(widths, column, part.Length);
                    column++;
                }
            }

            end = column;
            return starts;
        }

        private static void AppendRow(Row r, ReportTable table, IReadOnlyList<ReportCell> cells, int start, uint row, bool hasCorrectedEsd, StyleRegistry styles, List<double> widths)
        {
            int column = start;

            for (int c = 0; c < table.Columns.Count; c++)
            {
                // A row shorter than the column list is padded with empty cells, and the column
                // position still advances by each span so that later cells stay under their
                // headers.
                ReportCell value = c < cells.Count ? cells[c] : ReportCell.Empty;
                int span = SpanOf(table.Columns[c], hasCorrectedEsd);

                AppendCells(r, column, row, value, span, hasCorrectedEsd, styles, widths);
                column += span;
            }
        }

        /// <summary>The sheet columns a report column occupies: correction esd only when the analysis has any.</summary>
        private static int SpanOf(ReportColumn column, bool hasCorrectedEsd)
        {
            if (column.Kind != ReportColumnKind.Esd)
            {
                return 1;
            }

            return hasCorrectedEsd ? 3 : 2;
        }

        /// <summary>
        /// The number of sheet columns a table occupies, the same count AppendHeaders advances by.
        /// </summary>
        private static int SheetWidth(ReportTable table, bool hasCorrectedEsd) => table.Columns.Sum(c => SpanOf(c, hasCorrectedEsd));

        private static bool HasColumns(ReportChart chart) => chart.Data.Columns.Count > 0;

        /// <summary>The chart's own name clipped to a sheet-name budget, for sheets holding one chart each.</summary>
        private static string ShortTitle(string title)
        {
            // Example: a title cleaned to "Size-strain analysis", which is 20 characters, is cut
            // to its first 18, giving "Size-strain analys".
            string clean = SheetNames.Clean(title).Trim();

            return clean.Length <= MaxChartTitleInSheetName ? clean : clean[..MaxChartTitleInSheetName].TrimEnd();
        }

        /// <summary>
        /// Returns the index of the first pattern whose label equals the dataset label, or -1 when
        /// none matches.
        /// </summary>
        private static int IndexOfPattern(ResultsReportData data, string experimental)
        {
            for (int i = 0; i < data.Patterns.Count; i++)
            {
                if (data.Patterns[i].Label == experimental)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a sheet that holds only the chart's own table, with the chart tied to table 0.
        /// </summary>
        private static SheetPlan ChartSheet(string name, ReportChart chart)
        {
            return new SheetPlan(name, new[] { chart.Data }, new[] { new SheetChartPlan(chart, 0) });
        }

        private void AddCharts(ResultsReportData data, SheetPlan sheet, WorksheetPart worksheetPart, Dictionary<ReportTable, XlsxTableLayout> written)
        {
            if (sheet.Charts == null || sheet.Charts.Count == 0)
            {
                return;
            }

            // The drawing part is created for the first chart that passes the checks, so a sheet
            // whose charts are all skipped gets no drawing part.
            DrawingsPart? drawingPart = null;
            Xdr.WorksheetDrawing? drawing = null;
            uint anchorId = 1;
            long nextRow = 0;

            foreach (SheetChartPlan plan in sheet.Charts)
            {
                // Skips a chart that has no builder for its kind, a table index outside the sheet,
                // or a table that was never laid out.
                if (!builders.TryGetValue(plan.Chart.Kind, out IXlsxChartBuilder? builder) || plan.TableIndex < 0 || plan.TableIndex >= sheet.Tables.Count || !written.TryGetValue(sheet.Tables[plan.TableIndex], out XlsxTableLayout? layout))
                {
                    continue;
                }

                // A chart with its own table beside lands to the right of that table, clear of it.
                XlsxTableLayout below = plan.Beside != null && written.TryGetValue(plan.Beside, out XlsxTableLayout? belowLayout) ? belowLayout : layout;

                if (drawingPart == null)
                {
                    drawingPart = worksheetPart.AddNewPart<DrawingsPart>();
                    drawing = new Xdr.WorksheetDrawing();
                    drawingPart.WorksheetDrawing = drawing;
                }

                ChartPart chartPart = drawingPart.AddNewPart<ChartPart>();
                ReportChart chart = plan.Chart;
                // The builder receives a callback that resolves each series to cell formulas
                // through Range and the shared layout map.
                builder.Build(chartPart, chart, series => Range(data, chart, series, written));

                (long width, long height) = Size(chart);
                // The anchor column is zero-based while EndColumn is one past the table, so adding
                // 1 leaves one empty column before the chart.
                long column = below.EndColumn + 1;
                // HeaderRow is one-based and anchor rows are zero-based, so the first chart's top
                // lines up with the header row; each later chart starts below the previous one.
                long row = Math.Max(layout.HeaderRow - 1, nextRow);

                // Rounds the chart height up to whole rows and adds one spare row: 3200400 /
                // 190500 is 16.8, so the chart takes 17 rows and the next one starts 18 rows
                // lower.
                nextRow = row + (height + RowHeight - 1) / RowHeight + 1;
                // Drawing ids run 1, 2, 3 and so on within this sheet's drawing.
                drawing!.Append(Anchor(column, row, width, height, anchorId++, drawingPart.GetIdOfPart(chartPart)));
            }

            if (drawingPart != null)
            {
                // Saved explicitly, then linked from the worksheet by relationship id; the Drawing
                // element lands after the data and filter already appended.
                drawingPart.WorksheetDrawing!.Save();
                worksheetPart.Worksheet.Append(new Drawing { Id = worksheetPart.GetIdOfPart(drawingPart) });
            }
        }

        /// <summary>
        /// A series' references as formulas over its table's cells, or <c>null</c> when the table was
        /// not laid out or the series does not fit it, in which case the point lists stand.
        /// </summary>
        internal static XlsxSeriesRange? Range(ResultsReportData data, ReportChart chart, ReportChartSeries series, IReadOnlyDictionary<ReportTable, XlsxTableLayout> written)
        {
            // Working out a series' source table is left to ReportChartData, and only tables that
            // BuildWorksheet recorded can be cited.
            ReportTable? source = ReportChartData.SourceTable(data, chart, series);

            if (source == null || !written.TryGetValue(source, out XlsxTableLayout? layout))
            {
                return null;
            }

            int rows = ReportChartData.RowCount(source, series);

            // Both column indices must fall within the layout's column list, whose entries are the
            // first sheet column of each report column, so an esd column cites its value cells and
            // not its esd cells.
            if (rows == 0 || series.XColumn < 0 || series.XColumn >= layout.ColumnIndex.Count || series.YColumn < 0 || series.YColumn >= layout.ColumnIndex.Count)
            {
                return null;
            }

            (double[] x, double[] y) = ReportChartData.Resolve(data, chart, series);
            // Only pie charts need category labels; every other kind gets an empty array.
            string[] labels = chart.Kind == ReportChartKind.Pie ? ReportChartData.ResolveLabels(data, chart, series) : Array.Empty<string>();

            // Both formulas share the same first data row and row count, so X and Y cover exactly
            // the same rows.
            return new XlsxSeriesRange(Formula(layout, layout.ColumnIndex[series.XColumn], rows), Formula(layout, layout.ColumnIndex[series.YColumn], rows), x, y, labels);
        }

        /// <summary>An absolute range over rows already written, built in the invariant culture because a comma decimal separator would be read as another cell.</summary>
        private static string Formula(XlsxTableLayout layout, int column, int rows)
        {
            string letter = ColumnName(column);
            int first = layout.FirstDataRow;
            // Example: sheet Phase A's, column index 2, first data row 3 and 10 rows give 'Phase
            // A''s'!$C$3:$C$12.
            int last = first + rows - 1;

            return "'" + layout.Sheet.Replace("'", "''", StringComparison.Ordinal) + "'!$" + letter + "$" + first.ToString(CultureInfo.InvariantCulture) + ":$" + letter + "$" + last.ToString(CultureInfo.InvariantCulture);
        }

        private static (long Width, long Height) Size(ReportChart chart)
        {
            if (chart.Kind == ReportChartKind.Pie)
            {
                return (PieWidth, PieHeight);
            }

            // Pie is checked first, so EqualAxes never changes a pie chart's size.
            return chart.EqualAxes ? (SquareSide, SquareSide) : (ScatterWidth, ScatterHeight);
        }

        /// <summary>
        /// A one-cell anchor fixes the chart's top-left cell and gives its size directly in EMUs,
        /// so resizing rows or columns moves the chart without stretching it.
        /// </summary>
        private static Xdr.OneCellAnchor Anchor(long column, long row, long cx, long cy, uint id, string chartRelationship)
        {
            // The frame's own transform is left at zero because placement comes from the anchor's
            // marker and extent.
            Xdr.GraphicFrame frame = new Xdr.GraphicFrame(
                new Xdr.NonVisualGraphicFrameProperties(new Xdr.NonVisualDrawingProperties { Id = id, Name = "Chart " + id.ToString(CultureInfo.InvariantCulture) },
                    new Xdr.NonVisualGraphicFrameDrawingProperties()),
                new Xdr.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                new A.Graphic(new A.GraphicData(new C.ChartReference { Id = chartRelationship }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" }))
            {
                Macro = string.Empty,
            };

            return new Xdr.OneCellAnchor(
                new Xdr.FromMarker(
                    new Xdr.ColumnId(column.ToString(CultureInfo.InvariantCulture)),
                    new Xdr.ColumnOffset("0"),
                    new Xdr.RowId(row.ToString(CultureInfo.InvariantCulture)),
                    new Xdr.RowOffset("0")),
                new Xdr.Extent { Cx = cx, Cy = cy },
                frame,
                new Xdr.ClientData());
        }

        private static void AppendCells(Row r, int column, uint row, ReportCell value, int span, bool hasCorrectedEsd, StyleRegistry styles, List<double> widths)
        {
            switch (value.Kind)
            {
                // An empty cell writes nothing, so the sheet has no cell at that reference.
                case ReportCellKind.Empty:
                    break;

                case ReportCellKind.Text:
                    r.Append(TextCell(column, row, value.Text ?? string.Empty));
                    Widen(widths, column, (value.Text ?? string.Empty).Length);
                    break;

                case ReportCellKind.Number:
                    // Example: Format F4 maps to a four-place style whose code is 0.0000, while a
                    // format with no place count uses the default style.
                    r.Append(NumberCell(column, row, value.Number, styles.ForDecimals(DecimalsOfFormat(value.Format))));
                    Widen(widths, column, value.DisplayText.Length);
                    break;

                case ReportCellKind.Integer:
                    // Integers always use the built-in 0 format, whatever their format string
                    // says.
                    r.Append(NumberCell(column, row, value.Number, StyleRegistry.Integer));
                    Widen(widths, column, value.DisplayText.Length);
                    break;

                case ReportCellKind.Esd:
                    {
                        // Carry the same precision the parenthetical reports: round-shortest drops a
                        // trailing zero that the digits on both sides of it make significant, so the
                        // cell value alone can show less precision than its esd column.
                        uint style = styles.ForDecimals(DecimalsOfEsdText(value.Esd.NumberText));
                        r.Append(NumberCell(column, row, value.Number, style));
                        Widen(widths, column, value.DisplayText.Length);

                        // The esd and corrected esd cells reuse the value's style, and a zero,
                        // negative or non-finite esd leaves its cell out.
                        if (span >= 2 && HasEsd(value.Esd.ESD))
                        {
                            r.Append(NumberCell(column + 1, row, value.Esd.ESD, style));
                            Widen(widths, column + 1, value.DisplayText.Length);
                        }

                        if (span >= 3 && hasCorrectedEsd && HasEsd(value.Esd.ESDCorrected))
                        {
                            r.Append(NumberCell(column + 2, row, value.Esd.ESDCorrected, style));
                            Widen(widths, column + 2, value.DisplayText.Length);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// False for NaN, the infinities, zero and negative values.
        /// </summary>
        private static bool HasEsd(double esd) => double.IsFinite(esd) && esd > 0;

        /// <summary>
        /// Pads the list with zeros up to column and then keeps the longest length seen; widths are
        /// counted in characters.
        /// </summary>
        private static void Widen(List<double> widths, int column, int length)
        {
            while (widths.Count <= column)
            {
                widths.Add(0);
            }

            widths[column] = Math.Max(widths[column], length);
        }

        /// <summary>
        /// Inline strings keep the text in the cell itself, so no shared-string part is written,
        /// and preserved space keeps leading and trailing blanks. Without a style the cell carries
        /// no StyleIndex and shows with cell format 0.
        /// </summary>
        private static Cell TextCell(int column, uint row, string text, uint? style = null)
        {
            Cell cell = new Cell
            {
                CellReference = ColumnName(column) + row.ToString(CultureInfo.InvariantCulture),
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(XmlSafe(text)) { Space = SpaceProcessingModeValues.Preserve }),
            };

            if (style.HasValue)
            {
                cell.StyleIndex = style.Value;
            }

            return cell;
        }

        /// <summary>
        /// "R" in the invariant culture gives round-trip text with a period as the decimal
        /// separator, so the stored text reads back as the same double.
        /// </summary>
        private static Cell NumberCell(int column, uint row, double value, uint style)
        {
            return new Cell
            {
                CellReference = ColumnName(column) + row.ToString(CultureInfo.InvariantCulture),
                DataType = CellValues.Number,
                CellValue = new CellValue(value.ToString("R", CultureInfo.InvariantCulture)),
                StyleIndex = style,
            };
        }

        public static string ColumnName(int index)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(index);

            // Bijective base-26, so a hundreds of columns wide table still spells a name.
            Span<char> letters = stackalloc char[4];
            int length = letters.Length;

            // Example: index 27 starts with value 28; (28 - 1) % 26 = 1 writes B, then value 1
            // writes A, giving AB. Likewise, index 25 is Z, 26 is AA and 702 is AAA.
            for (int value = index + 1; value > 0; value = (value - 1) / 26)
            {
                int modulo = (value - 1) % 26;
                // Letters fill from the right end of the buffer, and the slice from length onward
                // is the finished name.
                letters[--length] = (char)('A' + modulo);
            }

            return new string(letters[length..]);
        }

        /// <summary>XML carries neither NUL nor the other unprintable control characters; tab, newline and return are the three that survive.</summary>
        private static string XmlSafe(string text)
        {
            // The scan returns the input unchanged unless a disallowed character turns up; only
            // then is a filtered copy built.
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];

                if (ch < ' ' && ch is not ('\t' or '\n' or '\r'))
                {
                    return new string(text.Where(ch => ch >= ' ' || ch is '\t' or '\n' or '\r').ToArray());
                }
            }

            return text;
        }

        /// <summary>
        /// Cell formats: plain, bold and integer, then one custom number format per decimal count the
        /// numbers carry, shared by every cell showing that many places.
        /// </summary>
        private sealed class StyleRegistry
        {
            /// <summary>
            /// Fixed indexes into the first three cell formats Build writes, in this same order.
            /// </summary>
            public const uint Default = 0;
            public const uint Bold = 1;
            public const uint Integer = 2;

            /// <summary>Excel keeps fifteen significant digits, so more places show nothing further.</summary>
            private const int MaxDecimals = 15;

            /// <summary>
            /// Maps each decimal count to its style index and keeps the first-use order of those
            /// counts; a count's style index is 3 plus its position in order.
            /// </summary>
            private readonly Dictionary<int, uint> byDecimals = new Dictionary<int, uint>();
            private readonly List<int> order = new List<int>();

            /// <summary>The style of a number displayed with the given decimal places.</summary>
            public uint ForDecimals(int? decimals)
            {
                if (decimals is null)
                {
                    return Default;
                }

                // Zero or negative places use the integer style.
                if (decimals <= 0)
                {
                    return Integer;
                }

                // Example: a count of 20 places is held to 15.
                int places = Math.Min(decimals.Value, MaxDecimals);

                if (!byDecimals.TryGetValue(places, out uint style))
                {
                    // Example: the first count seen, say 4, becomes style 3, and a later count of
                    // 2 becomes style 4.
                    style = (uint)(3 + order.Count);
                    byDecimals[places] = style;
                    order.Add(places);
                }

                return style;
            }

            public Stylesheet Build()
            {
                Stylesheet stylesheet = new Stylesheet();

                if (order.Count > 0)
                {
                    // One custom number format per registered count, such as 0.0000 for four
                    // places.
                    NumberingFormats formats = new NumberingFormats { Count = (uint)order.Count };

                    foreach (int decimals in order)
                    {
                        formats.Append(new NumberingFormat { NumberFormatId = FormatId(decimals), FormatCode = "0." + new string('0', decimals) });
                    }

                    stylesheet.Append(formats);
                }

                stylesheet.Append(new Fonts(new OpenXmlElement[] { new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" }), new Font(new Bold(), new FontSize { Val = 11 }, new FontName { Val = "Calibri" }) }) { Count = 2 });
                // The first two fills are the pair spreadsheet applications expect: none, then
                // gray125.
                stylesheet.Append(new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })) { Count = 2 });
                stylesheet.Append(new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 });
                stylesheet.Append(new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 });

                // This order must match Default, Bold and Integer; built-in number format 1 is the
                // plain integer format 0.
                CellFormats formats2 = new CellFormats(
                    new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
                    new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 0, BorderId = 0, FormatId = 0, ApplyFont = true },
                    new CellFormat { NumberFormatId = 1, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyNumberFormat = true });

                // Appended in first-use order, so each format sits at index 3 plus its position,
                // which is the index ForDecimals handed out.
                foreach (int decimals in order)
                {
                    formats2.Append(new CellFormat { NumberFormatId = FormatId(decimals), FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyNumberFormat = true });
                }

                formats2.Count = (uint)formats2.ChildElements.Count;
                stylesheet.Append(formats2);
                stylesheet.Append(new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });

                return stylesheet;
            }

            /// <summary>
            /// Ids 0 to 163 are reserved for built-in formats, so one place maps to 164 and fifteen
            /// places to 178.
            /// </summary>
            private static uint FormatId(int decimals) => (uint)(163 + decimals);
        }
    }
}
