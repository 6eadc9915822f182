/*
 * Turns a finished refinement result into report data: titled tables, one section per phase, one
 * section per pattern, and the charts to draw. Build is the entry point. It filters the
 * experimentals once and passes that list to every table builder, so the summary, phase and
 * pattern parts all count the same experimentals in the same order. Phase and pattern sections are
 * built first because the chart filter needs the pattern labels. Missing collections are mostly
 * read as empty and missing numbers as NaN or empty cells, while a null input or null results
 * throw at once. The public static helpers hold no state and can be called on their own.
 */
using System.Globalization;

using BaseLibrary.Numbers;

using Pelrenia.Analysis;
using Pelrenia.Math.Nodes;
using Pelrenia.Results;

namespace Pelrenia.Reporting;

/// <summary>
/// The default builder.
/// </summary>
public sealed class ResultsReportDataBuilder : IResultsReportDataBuilder
{
	/// <summary>
	/// Below this relative spread two values are taken for one.
	/// </summary>
	public const double SameValueTolerance = 1e-09;

	/// <inheritdoc />
	public ResultsReportData Build(ResultsReportInput input)
	{
		// Only the input and its Results are required. Every other member of the input may be
		// null, and each is replaced by an empty list or a null value further down.
		ArgumentNullException.ThrowIfNull(input);
		ResultsMain results = input.Results ?? throw new ArgumentException("The input has no results.", nameof(input));
		// Null experimentals are dropped here, once. Chart arrays are later paired with positions
		// in this filtered list, not with positions in Experimentals.
		List<ResultsExperimental> experimentals = [.. (results.Experimentals ?? []).Where(e => e is not null)];
		// The robust-ESD method name is only passed on when the flag is set, so a stale method
		// name on non-robust results never reaches the report.
		bool robust = results.HasRobustEsd;

		// Phase sections follow experimental order, then phase order within each experimental.
		// This is the same nesting BuildPhases uses, so section order matches the rows of the
		// Phases table.
		List<PhaseReport> phases = [];

		foreach (ResultsExperimental experimental in experimentals)
			foreach (ResultsPhase phase in experimental.Phases ?? [])
				if (phase is not null) phases.Add(BuildPhase(experimental, phase));

		// Patterns are built before the return because KeepCharts needs their labels to decide
		// which charts survive.
		List<PatternReport> patterns = BuildPatterns(input, experimentals);

		// The refined-parameter count passed here uses the same rule as the "Refined parameters"
		// summary row, so the two numbers agree.
		return new ResultsReportData(input.WorkName, input.GeneratedAt, input.Versions ?? [],
			BuildExperimentalDescriptions(input.Chart, experimentals), BuildSummary(input, results, experimentals),
			BuildSerialCorrelation(experimentals), BuildVariables(results), BuildPhases(experimentals), phases, patterns, BuildCorrelations(results),
			BuildPlausibility(input.Analysis), BuildRestraints(results), input.SoftwareCitations ?? [],
			input.Analysis?.Diverged == true, input.Analysis?.Termination, input.Analysis?.Cycles,
			results.Variables?.Count(v => v is not null && v.Fit) ?? 0, robust, robust ? results.RobustEsdMethod : null,
			KeepCharts(input.Charts, patterns));
	}

	// A chart that draws pattern series is kept only where its pattern has a section of its own.
	private static List<ReportChart> KeepCharts(IReadOnlyList<ReportChart> charts, List<PatternReport> patterns)
	{
		// A chart is kept when none of its series comes from a pattern, or when some pattern
		// section has a label equal to the chart's experimental. When there is no chart data,
		// BuildPatterns returns no sections, so every chart with pattern series is dropped.
		List<ReportChart> kept = [];

		foreach (ReportChart chart in charts ?? [])
			if (chart is not null && (!chart.Series.Any(s => s.Source == ReportSeriesSource.Pattern) ||
				patterns.Any(p => p.Label == chart.Experimental)))
				kept.Add(chart);

		return kept;
	}

	private static List<ExperimentalDescription> BuildExperimentalDescriptions(PelreniaChartData chart,
		List<ResultsExperimental> experimentals)
	{
		// One description per filtered experimental, in the same order. Index i is also the index
		// into chart.X.
		List<ExperimentalDescription> result = [];

		for (int i = 0; i < experimentals.Count; i++)
		{
			ResultsExperimental e = experimentals[i];
			// From, to and step start as NaN so that the first non-empty row sets them. Without
			// chart data they stay NaN and the description has no range.
			double from = double.NaN, to = double.NaN, step = double.NaN;
			int points = 0;

			// The chart may hold fewer experimentals than the results, or a null entry. In both
			// cases the experimental keeps its NaN range.
			if (chart is not null && i < chart.X.Length && chart.X[i] is { } x)
				foreach (double[] row in x)
				{
					if (row is null || row.Length == 0) continue;

					// Points are summed over every non-empty row. From and to are the minimum and
					// maximum over all rows together.
					points += row.Length;
					from = double.IsNaN(from) ? row.Min() : double.Min(from, row.Min());
					to = double.IsNaN(to) ? row.Max() : double.Max(to, row.Max());
					// Step comes only from the first row with two or more points, as the span
					// divided by the gaps. For example, a row of 10, 10.02 and 10.04 gives (10.04
					// − 10) / 2 = 0.02.
					if (double.IsNaN(step) && row.Length > 1) step = (row[^1] - row[0]) / (row.Length - 1);
				}

			// With no usable chart points, the count falls back to the experimental's
			// serial-correlation point count.
			if (points == 0) points = e.SerialPoints;

			result.Add(new ExperimentalDescription(e.Label, RadiationNames(e.Radiations), Names(e.Profiles), points,
				from, to, step));
		}

		return result;
	}

	/// <summary>
	/// Null objects and blank names are skipped, so the list can be shorter than the objects it
	/// came from.
	/// </summary>
	private static List<string> Names(List<ResultsObjectsGeneral> objects) =>
		(objects ?? []).Where(o => o is not null).Select(o => o.Name).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();

	/// <summary>
	/// The radiation by its own name, or by its wavelength where no name was given.
	/// </summary>
	public static List<string> RadiationNames(List<ResultsObjectsGeneral> radiations)
	{
		// Each radiation gives at most one entry. One with a blank name and no finite lambda gives
		// none, so the result can be shorter than the input.
		List<string> names = [];

		foreach (ResultsObjectsGeneral radiation in radiations ?? [])
		{
			if (radiation is null) continue;

			// A name that only repeats the object class is not taken as the radiation's own name.
			// It goes on to the wavelength test instead.
			if (!string.Equals(radiation.Name, radiation.ObjectClass, StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(radiation.Name))
			{
				names.Add(radiation.Name);
				continue;
			}

			// The cast to a nullable tuple lets FirstOrDefault return null when no parameter name
			// starts with "lambda". A null ParametersNumber gives null as well, and both fall
			// through.
			if (radiation.ParametersNumber?.Cast<(int Index, string Name, NumberESD Value)?>()
				.FirstOrDefault(p => p.Value.Name.StartsWith("lambda", StringComparison.OrdinalIgnoreCase)) is { } lambda && double.IsFinite(lambda.Value.Value))
			{
				// The wavelength is written with up to six decimals in invariant culture, so
				// 1.5406 becomes "1.5406 Å" and 1.54 stays "1.54".
				names.Add(lambda.Value.Value.ToString("0.######", CultureInfo.InvariantCulture) + " Å");
				continue;
			}

			// Last resort: the name is used even when it equals the object class, as long as it is
			// not blank.
			if (!string.IsNullOrWhiteSpace(radiation.Name)) names.Add(radiation.Name);
		}

		return names;
	}

	/// <summary>
	/// How a phase was refined: Rietveld where its cell has atoms, Pawley where it has a cell alone, individual peaks otherwise.
	/// </summary>
	public static string Method(ResultsPhase phase) => phase.Cell is { } cell
		? cell.Atoms is { Count: > 0 } ? "Rietveld" : "Pawley"
		: "individual peaks";

	/// <summary>
	/// Rows come in a fixed order: work and time, one row per version, counts, then fit statistics.
	/// </summary>
	private static ReportTable BuildSummary(ResultsReportInput input, ResultsMain results, List<ResultsExperimental> experimentals)
	{
		List<IReadOnlyList<ReportCell>> rows =
		[
			Row("Work", ReportCell.FromText(input.WorkName)),
			Row("Generated", ReportCell.FromText(input.GeneratedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)))
		];

		foreach (string version in input.Versions ?? [])
			rows.Add(Row("Version", ReportCell.FromText(version)));

		// Only non-null phases of the filtered experimentals are counted, the same set that gets
		// phase sections.
		int phases = experimentals.Sum(e => e.Phases?.Count(p => p is not null) ?? 0);
		int parameters = results.Variables?.Count(v => v is not null && v.Fit) ?? 0;

		rows.Add(Row("Experimentals", ReportCell.FromInteger(experimentals.Count)));
		rows.Add(Row("Phases", ReportCell.FromInteger(phases)));
		rows.Add(Row("Refined parameters", ReportCell.FromInteger(parameters)));
		rows.Add(Row("Data points", ReportCell.FromInteger(results.TotalPoints)));
		rows.Add(Row("χ²", ReportCell.FromNumber(results.Chi2, "F5")));

		// The pattern-only χ² is shown only when restraints exist and it is finite. Without
		// restraints it would repeat χ².
		if (results.RestraintCount > 0 && double.IsFinite(results.Chi2Pattern))
			rows.Add(Row("χ² of the pattern (without restraints)", ReportCell.FromNumber(results.Chi2Pattern, "F5")));

		// The R values are fractions, not percentages, and get seven decimals.
		rows.Add(Row("Rwp (fraction)", ReportCell.FromNumber(results.Rwp, "F7")));
		rows.Add(Row("Rp (fraction)", ReportCell.FromNumber(results.Rp, "F7")));
		rows.Add(Row("Rexp (fraction)", ReportCell.FromNumber(results.RExp, "F7")));
		rows.Add(Row("r²", ReportCell.FromNumber(results.r2, "F5")));

		// GoF = √(χ²).
		rows.Add(Row("GoF", ReportCell.FromNumber(Gof(results.Chi2), "F5")));

		return new ReportTable("Summary", [
			new ReportColumn("Quantity", null, ReportColumnKind.Text),
			new ReportColumn("Value", null, ReportColumnKind.Number)
		], rows);
	}

	/// <summary>
	/// The goodness of fit: the square root of χ². <see langword="NaN"/> where χ² is not finite or is negative.
	/// </summary>
	public static double Gof(double chi2) => double.IsFinite(chi2) && chi2 >= 0 ? double.Sqrt(chi2) : double.NaN;

	private static ReportTable BuildSerialCorrelation(List<ResultsExperimental> experimentals)
	{
		List<IReadOnlyList<ReportCell>> rows = [];

		// An experimental gets a row only if it has serial points or a finite Durbin-Watson value.
		// The table is returned even with no rows.
		foreach (ResultsExperimental experimental in experimentals)
			if (experimental.SerialPoints > 0 || double.IsFinite(experimental.DurbinWatson))
				rows.Add([
					ReportCell.FromText(experimental.Label),
					ReportCell.FromNumber(experimental.DurbinWatson, "F4"),
					ReportCell.FromNumber(experimental.SerialRho, "F4"),
					ReportCell.FromNumber(experimental.SerialFactor, "F4"),
					ReportCell.FromInteger(experimental.SerialPoints)
				]);

		return new ReportTable("Serial correlation of the residual", [
			new ReportColumn("Experimental", null, ReportColumnKind.Text),
			new ReportColumn("Durbin-Watson", null, ReportColumnKind.Number),
			new ReportColumn("ρ", null, ReportColumnKind.Number),
			new ReportColumn("Factor", null, ReportColumnKind.Number),
			new ReportColumn("Points", null, ReportColumnKind.Integer)
		], rows);
	}

	private static ReportTable BuildVariables(ResultsMain results)
	{
		List<IReadOnlyList<ReportCell>> rows = [];

		// Every non-null variable is listed, refined or not. A line number of zero or less becomes
		// an empty cell.
		foreach (ResultsVariable variable in results.Variables ?? [])
			if (variable is not null)
				rows.Add([
					ReportCell.FromText(variable.DisplayIdentifier),
					ReportCell.FromEsd(variable.Value),
					ReportCell.FromText(variable.Fit ? "yes" : "no"),
					ReportCell.FromInteger(variable.Line > 0 ? variable.Line : null),
					ReportCell.FromText(variable.Attribution)
				]);

		return new ReportTable("Variables", [
			new ReportColumn("Identifier", null, ReportColumnKind.Text),
			new ReportColumn("Value", null, ReportColumnKind.Esd),
			new ReportColumn("Refined", null, ReportColumnKind.Text),
			new ReportColumn("Line", null, ReportColumnKind.Integer),
			new ReportColumn("Equation", null, ReportColumnKind.Text)
		], rows);
	}

	/// <summary>
	/// Gives one row per non-null phase, in the same order as the phase sections built in Build.
	/// </summary>
	private static ReportTable BuildPhases(List<ResultsExperimental> experimentals)
	{
		List<IReadOnlyList<ReportCell>> rows = [];

		// The per-reflection values are folded to one range per phase: the full tables are in the phase's own section.
		foreach (ResultsExperimental experimental in experimentals)
			foreach (ResultsPhase phase in experimental.Phases ?? [])
			{
				// After null phases are skipped, size is read from the model size with the
				// apparent size as fallback, and strain from the RMS strain with the maximum
				// strain as fallback.
				if (phase is null) continue;

				(double sizeMin, double sizeMax) = Range(phase.Reflections, r => r.Size, r => r.ApparentSize);
				(double strainMin, double strainMax) = Range(phase.Reflections, r => r.StrainRMS, r => r.StrainMax);
				ResultsCell cell = phase.Cell;

				// Without a cell, GII is NaN and the seven cell parameters are empty cells. The
				// row keeps its full width.
				rows.Add([
					ReportCell.FromText(experimental.Label),
					ReportCell.FromText(phase.Label),
					ReportCell.FromEsd(phase.Percentage),
					ReportCell.FromNumber(phase.RBragg, "F5"),
					ReportCell.FromNumber(phase.RF, "F5"),
					ReportCell.FromNumber(cell?.GlobalInstabilityIndex ?? double.NaN, "F3"),
					ReportCell.FromNumber(sizeMin, "G4"),
					ReportCell.FromNumber(sizeMax, "G4"),
					ReportCell.FromNumber(strainMin, "G4"),
					ReportCell.FromNumber(strainMax, "G4"),
					Esd(cell?.A),
					Esd(cell?.B),
					Esd(cell?.C),
					Esd(cell?.Alpha),
					Esd(cell?.Beta),
					Esd(cell?.Gamma),
					Esd(cell?.Volume)
				]);
			}

		return new ReportTable("Phases", [
			new ReportColumn("Experimental", null, ReportColumnKind.Text),
			new ReportColumn("Phase", null, ReportColumnKind.Text),
			new ReportColumn("Amount", "%", ReportColumnKind.Esd),
			new ReportColumn("R-Bragg (fraction)", null, ReportColumnKind.Number),
			new ReportColumn("R-F (fraction)", null, ReportColumnKind.Number),
			new ReportColumn("GII", "v.u.", ReportColumnKind.Number),
			new ReportColumn("Size min", "Å", ReportColumnKind.Number),
			new ReportColumn("Size max", "Å", ReportColumnKind.Number),
			new ReportColumn("Strain min", null, ReportColumnKind.Number),
			new ReportColumn("Strain max", null, ReportColumnKind.Number),
			new ReportColumn("a", "Å", ReportColumnKind.Esd),
			new ReportColumn("b", "Å", ReportColumnKind.Esd),
			new ReportColumn("c", "Å", ReportColumnKind.Esd),
			new ReportColumn("α", "°", ReportColumnKind.Esd),
			new ReportColumn("β", "°", ReportColumnKind.Esd),
			new ReportColumn("γ", "°", ReportColumnKind.Esd),
			new ReportColumn("V", "Å³", ReportColumnKind.Esd)
		], rows, "Size and strain: one value when every reflection has the same (isotropic model), minimum and maximum over the " +
			"reflections otherwise; never a mean. Size is the model size, or the apparent size where the model has none.");
	}

	/// <summary>
	/// The spread of a per-reflection value over the whole set. The main column is preferred per reflection, with the other as a fallback: each
	/// model carries its own. One value where every usable reflection gave the same one, minimum and maximum where they did not; never a mean,
	/// since a mean of per-reflection sizes is not the size of anything.
	/// </summary>
	public static (double Min, double Max) Range(IEnumerable<ResultsReflection> reflections, Func<ResultsReflection, NumberESD> main,
		Func<ResultsReflection, NumberESD> fallback)
	{
		// The extremes start at infinity so that the first usable value sets both.
		double min = double.PositiveInfinity, max = double.NegativeInfinity;

		foreach (ResultsReflection reflection in reflections ?? [])
		{
			if (reflection is null) continue;

			// Each reflection gives its main value if usable, else its fallback, else NaN. A zero
			// in the main column therefore falls through to the fallback.
			double value = Usable(main(reflection)) ?? Usable(fallback(reflection)) ?? double.NaN;

			if (!double.IsFinite(value)) continue;

			min = double.Min(min, value);
			max = double.Max(max, value);
		}

		// If no reflection gave a finite value, min is still infinite and both halves are NaN.
		if (!double.IsFinite(min)) return (double.NaN, double.NaN);

		// The spread is tested against 1e-9 times the larger of 1 and |max|. For example, 100 and
		// 100.00000005 differ by 5e-8, which is below 1e-7, so the result is (100, 100). Small
		// values use the absolute floor of 1e-9.
		return max - min <= SameValueTolerance * double.Max(1, double.Abs(max)) ? (min, min) : (min, max);
	}

	/// <summary>
	/// An unset, non-finite or zero <see cref="NumberESD"/> is not usable.
	/// </summary>
	private static double? Usable(NumberESD n) => n.HasValue && double.IsFinite(n.Value) && n.Value != 0 ? n.Value : null;

	/// <summary>
	/// A missing value becomes an empty cell rather than an ESD cell built from a default number.
	/// </summary>
	private static ReportCell Esd(NumberESD? n) => n.HasValue ? ReportCell.FromEsd(n.Value) : ReportCell.Empty;

	/// <summary>
	/// Builds seven tables for one phase, in the order PhaseReport takes them. Each table is built
	/// even when it has no rows.
	/// </summary>
	private static PhaseReport BuildPhase(ResultsExperimental experimental, ResultsPhase phase)
	{
		ResultsCell cell = phase.Cell;
		List<IReadOnlyList<ReportCell>> cellRows = [];

		// The space group, lattice, cell parameters and density need a cell. Amount, scale and Z
		// below are added either way.
		if (cell is not null)
		{
			cellRows.Add(Row("Space group (Hermann-Mauguin)", ReportCell.FromText(cell.SGHM)));
			// A space group number of zero or less is shown as an empty cell, not as 0.
			cellRows.Add(Row("Space group number", ReportCell.FromInteger(cell.SGNum > 0 ? cell.SGNum : null)));
			cellRows.Add(Row("Lattice", ReportCell.FromText(cell.Lattice)));
			cellRows.Add(Row("a / Å", Esd(cell.A)));
			cellRows.Add(Row("b / Å", Esd(cell.B)));
			cellRows.Add(Row("c / Å", Esd(cell.C)));
			cellRows.Add(Row("α / °", Esd(cell.Alpha)));
			cellRows.Add(Row("β / °", Esd(cell.Beta)));
			cellRows.Add(Row("γ / °", Esd(cell.Gamma)));
			cellRows.Add(Row("V / Å³", Esd(cell.Volume)));
			cellRows.Add(Row("Density / g cm⁻³", Esd(cell.Density)));
		}

		cellRows.Add(Row("Amount / %", Esd(phase.Percentage)));
		cellRows.Add(Row("Scale", Esd(phase.Scale)));
		// A Z of zero or less is shown as an empty cell.
		cellRows.Add(Row("Z", ReportCell.FromInteger(phase.Z > 0 ? phase.Z : null)));

		ReportTable cellTable = new(phase.Label + ": cell", [
			new ReportColumn("Quantity", null, ReportColumnKind.Text),
			new ReportColumn("Value", null, ReportColumnKind.Esd)
		], cellRows);

		List<IReadOnlyList<ReportCell>> atomRows = [];

		// Without a cell, or without atoms, the atoms table keeps its columns but has no rows.
		foreach (ResultsAtom atom in cell?.Atoms ?? [])
			if (atom is not null)
				atomRows.Add([
					ReportCell.FromText(atom.DisplayLabel),
					ReportCell.FromText(atom.Type),
					ReportCell.FromInteger(atom.Multiplicity),
					ReportCell.FromText(atom.Wyckoff != 0 ? atom.Wyckoff.ToString() : null),
					Esd(atom.X),
					Esd(atom.Y),
					Esd(atom.Z),
					Esd(atom.Occupation),
					Esd(atom.Uiso)
				]);

		ReportTable atomsTable = new(phase.Label + ": atoms", [
			new ReportColumn("Label", null, ReportColumnKind.Text),
			new ReportColumn("Type", null, ReportColumnKind.Text),
			new ReportColumn("Mult", null, ReportColumnKind.Integer),
			new ReportColumn("Wyckoff", null, ReportColumnKind.Text),
			new ReportColumn("x", null, ReportColumnKind.Esd),
			new ReportColumn("y", null, ReportColumnKind.Esd),
			new ReportColumn("z", null, ReportColumnKind.Esd),
			new ReportColumn("Occupation", null, ReportColumnKind.Esd),
			new ReportColumn("Uiso", "Å²", ReportColumnKind.Esd)
		], atomRows);

		// Null reflections are removed once, so the reflections and microstructure tables list the
		// same reflections in the same order.
		List<ResultsReflection> reflections = [.. (phase.Reflections ?? []).Where(r => r is not null)];

		List<IReadOnlyList<ReportCell>> reflectionRows = [];

		foreach (ResultsReflection reflection in reflections)
			reflectionRows.Add([
				ReportCell.FromInteger(reflection.H),
				ReportCell.FromInteger(reflection.K),
				ReportCell.FromInteger(reflection.L),
				ReportCell.FromInteger(reflection.Multiplicity),
				Esd(reflection.D),
				Esd(reflection.TwoTheta),
				Esd(reflection.Shift),
				Esd(reflection.ShiftPeak),
				Esd(reflection.F),
				Esd(reflection.F2),
				Esd(reflection.I),
				Esd(reflection.IRelative),
				ReportCell.FromNumber(reflection.IObs, "G6"),
				ReportCell.FromNumber(reflection.ICalcInRange, "G6"),
				Esd(reflection.ProfileTotal?.Fwhm)
			]);

		// The microstructure rows are filled only where a reflection carries a size or a strain.
		bool hasMicrostructure = reflections.Any(r => r.Size.HasValue || r.Strain.HasValue || r.ApparentSize.HasValue || r.StrainRMS.HasValue);

		// When no reflection has a size or strain value, the microstructure table keeps its
		// columns but has no rows.
		List<IReadOnlyList<ReportCell>> microstructureRows = [];
		if (hasMicrostructure)
			foreach (ResultsReflection reflection in reflections)
				microstructureRows.Add([
					ReportCell.FromInteger(reflection.H),
					ReportCell.FromInteger(reflection.K),
					ReportCell.FromInteger(reflection.L),
					Esd(reflection.TwoTheta),
					Esd(reflection.Size),
					Esd(reflection.ApparentSize),
					Esd(reflection.StrainRMS),
					Esd(reflection.StrainMax)
				]);

		ReportTable reflectionsTable = new(phase.Label + ": reflections", [
			new ReportColumn("h", null, ReportColumnKind.Integer),
			new ReportColumn("k", null, ReportColumnKind.Integer),
			new ReportColumn("l", null, ReportColumnKind.Integer),
			new ReportColumn("Mult", null, ReportColumnKind.Integer),
			new ReportColumn("d", "Å", ReportColumnKind.Esd),
			new ReportColumn("2θ", "°", ReportColumnKind.Esd),
			new ReportColumn("Shift", "°", ReportColumnKind.Esd),
			new ReportColumn("Total shift", "°", ReportColumnKind.Esd),
			new ReportColumn("|F|", null, ReportColumnKind.Esd),
			new ReportColumn("F²", null, ReportColumnKind.Esd),
			new ReportColumn("I", null, ReportColumnKind.Esd),
			new ReportColumn("I relative", null, ReportColumnKind.Esd),
			new ReportColumn("Iobs", null, ReportColumnKind.Number),
			new ReportColumn("Icalc", null, ReportColumnKind.Number),
			new ReportColumn("FWHM", "°", ReportColumnKind.Esd)
		], reflectionRows);

		ReportTable microstructureTable = new(phase.Label + ": microstructure", [
			new ReportColumn("h", null, ReportColumnKind.Integer),
			new ReportColumn("k", null, ReportColumnKind.Integer),
			new ReportColumn("l", null, ReportColumnKind.Integer),
			new ReportColumn("2θ", "°", ReportColumnKind.Esd),
			new ReportColumn("Size", "Å", ReportColumnKind.Esd),
			new ReportColumn("Apparent size", "Å", ReportColumnKind.Esd),
			new ReportColumn("Strain RMS", null, ReportColumnKind.Esd),
			new ReportColumn("Strain max", null, ReportColumnKind.Esd)
		], microstructureRows);

		List<IReadOnlyList<ReportCell>> distanceRows = [];

		// Distances are shown with four decimals, and their ESD is built by Measured from the raw
		// and corrected values.
		foreach (ResultsBondDistance distance in cell?.BondDistances ?? [])
			if (distance is not null)
				distanceRows.Add([
					ReportCell.FromText(distance.CentralLabel),
					ReportCell.FromText(distance.NeighborLabel),
					ReportCell.FromEsd(Measured(distance.Distance, distance.DistanceEsd, distance.DistanceEsdCorrected, "F4")),
					ReportCell.FromText(distance.Symmetry)
				]);

		ReportTable distancesTable = new(phase.Label + ": bond distances", [
			new ReportColumn("Central", null, ReportColumnKind.Text),
			new ReportColumn("Neighbor", null, ReportColumnKind.Text),
			new ReportColumn("Distance", "Å", ReportColumnKind.Esd),
			new ReportColumn("Symmetry", null, ReportColumnKind.Text)
		], distanceRows);

		List<IReadOnlyList<ReportCell>> angleRows = [];

		// Angles are shown with two decimals. The three labels are ordered neighbor, central,
		// neighbor, to match the columns.
		foreach (ResultsBondAngle angle in cell?.BondAngles ?? [])
			if (angle is not null)
				angleRows.Add([
					ReportCell.FromText(angle.Neighbor1Label),
					ReportCell.FromText(angle.CentralLabel),
					ReportCell.FromText(angle.Neighbor2Label),
					ReportCell.FromEsd(Measured(angle.Angle, angle.AngleEsd, angle.AngleEsdCorrected, "F2"))
				]);

		ReportTable anglesTable = new(phase.Label + ": bond angles", [
			new ReportColumn("Neighbor 1", null, ReportColumnKind.Text),
			new ReportColumn("Central", null, ReportColumnKind.Text),
			new ReportColumn("Neighbor 2", null, ReportColumnKind.Text),
			new ReportColumn("Angle", "°", ReportColumnKind.Esd)
		], angleRows);

		List<IReadOnlyList<ReportCell>> valenceRows = [];

		foreach (ResultsSiteValence valence in cell?.SiteValences ?? [])
			if (valence is not null)
				valenceRows.Add([
					ReportCell.FromText(string.Join(", ", valence.Labels)),
					ReportCell.FromText(valence.Ion),
					ReportCell.FromNumber(valence.Nox, "G4"),
					ReportCell.FromNumber(valence.BondValenceSum, "F3"),
					ReportCell.FromInteger(valence.CoordinationNumber > 0 ? valence.CoordinationNumber : null),
					ReportCell.FromNumber(valence.MeanDistance, "F4"),
					ReportCell.FromText(valence.Note)
				]);

		ReportTable valenceTable = new(phase.Label + ": bond valence sums", [
			new ReportColumn("Site", null, ReportColumnKind.Text),
			new ReportColumn("Ion", null, ReportColumnKind.Text),
			new ReportColumn("Nox", null, ReportColumnKind.Number),
			new ReportColumn("BVS", "v.u.", ReportColumnKind.Number),
			new ReportColumn("CN", null, ReportColumnKind.Integer),
			new ReportColumn("Mean d", "Å", ReportColumnKind.Number),
			new ReportColumn("Note", null, ReportColumnKind.Text)
		], valenceRows);

		// The method label comes from Method: Rietveld with atoms, Pawley with a cell alone,
		// individual peaks without a cell.
		return new PhaseReport(phase.Label, experimental.Label, Method(phase), Names(phase.ProfilesObjects),
			cellTable, atomsTable, reflectionsTable, microstructureTable, distancesTable, anglesTable, valenceTable);
	}

	private static NumberESD Measured(double value, double esd, double corrected, string format)
	{
		// A non-finite value gives an unset NumberESD, which shows as an empty ESD cell.
		if (!double.IsFinite(value)) return new NumberESD();

		// A non-finite or non-positive ESD is stored as NaN. For example, 2.1034 with an ESD of
		// 0.0012 keeps its ESD, while an ESD of 0 becomes NaN.
		NumberESD result = new(value, double.IsFinite(esd) && esd > 0 ? esd : double.NaN, format, null);

		// The corrected ESD is added only when it is finite and positive. Otherwise the plain ESD
		// stands alone.
		if (double.IsFinite(corrected) && corrected > 0) result = result.WithCorrectedEsd(corrected);

		return result;
	}

	/// <summary>
	/// The diagram title of an experimental: its own label, the chart's label where it has none, a numbered one otherwise.
	/// </summary>
	/// <param name="chart">The serialized pattern values.</param>
	/// <param name="experimentals">The experimentals of the same stage.</param>
	/// <param name="e">The index of the experimental.</param>
	/// <returns>The label, the chart label, or a numbered one.</returns>
	public static string PatternLabel(PelreniaChartData chart, IReadOnlyList<ResultsExperimental> experimentals, int e)
	{
		// Both arguments must be non-null. Only the index may point past the end of either list.
		ArgumentNullException.ThrowIfNull(chart);
		ArgumentNullException.ThrowIfNull(experimentals);

		// An index past the end of the experimentals, or a blank label, moves on to the chart's
		// label at the same index.
		if (e < experimentals.Count && !string.IsNullOrWhiteSpace(experimentals[e].Label)) return experimentals[e].Label;

		if (e < chart.Labels.Count && !string.IsNullOrWhiteSpace(chart.Labels[e])) return chart.Labels[e];

		// The number is 1-based, so index 2 gives "Experimental 3".
		return "Experimental " + (e + 1).ToString(CultureInfo.InvariantCulture);
	}

	private static List<PatternReport> BuildPatterns(ResultsReportInput input, List<ResultsExperimental> experimentals)
	{
		List<PatternReport> patterns = [];
		PelreniaChartData chart = input.Chart;

		// Without chart data there are no pattern sections at all.
		if (chart is null) return patterns;

		// The number of sections follows chart.X, not the experimentals. Labels beyond the
		// experimentals come from PatternLabel's fallbacks.
		for (int e = 0; e < chart.X.Length; e++)
		{
			string label = PatternLabel(chart, experimentals, e);
			// The phase curves for this experimental are optional. When they are absent, count is
			// 0 and only the five fixed columns appear.
			double[][][] phases = input.PhaseCurves?.Phases is { } all && e < all.Length ? all[e] : null;
			string[] labels = input.PhaseCurves?.PhaseLabels is { } names && e < names.Length ? names[e] : null;
			int count = phases?.Length ?? 0;

			List<ReportColumn> columns =
			[
				new ReportColumn("2θ", "°", ReportColumnKind.Number),
				new ReportColumn("Observed", null, ReportColumnKind.Number),
				new ReportColumn("Calculated", null, ReportColumnKind.Number),
				new ReportColumn("Difference (observed − calculated)", null, ReportColumnKind.Number),
				new ReportColumn("Background", null, ReportColumnKind.Number)
			];

			// A phase column takes its label when one is present and non-empty, otherwise "Phase
			// n" counted from 1.
			for (int phase = 0; phase < count; phase++)
				columns.Add(new ReportColumn(labels is not null && phase < labels.Length && !string.IsNullOrEmpty(labels[phase]) ? labels[phase] : "Phase " + (phase + 1), null,
					ReportColumnKind.Number));

			List<IReadOnlyList<ReportCell>> rows = [];
			// Gives one row per point across all groups of this experimental, with g as the group
			// index and s as the point index within it.
			double[][] positions = chart.X[e] ?? [];

			for (int g = 0; g < positions.Length; g++)
				for (int s = 0; s < (positions[g]?.Length ?? 0); s++)
				{
					// The row width, five fixed cells plus one per phase, matches the column list
					// built above.
					ReportCell[] row = new ReportCell[5 + count];

					row[0] = ReportCell.FromNumber(positions[g][s], null);
					// At turns any missing or short observed, calculated, difference or background
					// series into NaN instead of throwing.
					row[1] = ReportCell.FromNumber(At(chart.Y, e, g, s), null);
					row[2] = ReportCell.FromNumber(At(chart.Yc, e, g, s), null);
					row[3] = ReportCell.FromNumber(At(chart.Re, e, g, s), null);
					row[4] = ReportCell.FromNumber(At(chart.Yb, e, g, s), null);

					for (int phase = 0; phase < count; phase++)
						row[5 + phase] = ReportCell.FromNumber(phases[phase] is { } pg && g < pg.Length && s < pg[g].Length ? pg[g][s] : double.NaN, null);

					rows.Add(row);
				}

			patterns.Add(new PatternReport(label, new ReportTable(label + ": pattern", columns, rows)));
		}

		return patterns;
	}

	/// <summary>
	/// Each level (experimental, group, point) is checked for null and for length before indexing.
	/// Any gap yields NaN.
	/// </summary>
	private static double At(double[][][] data, int e, int s, int j) =>
		data is not null && e < data.Length && data[e] is { } group && s < group.Length && group[s] is { } series && j < series.Length
			? series[j]
			: double.NaN;

	private static ReportTable BuildCorrelations(ResultsMain results)
	{
		List<IReadOnlyList<ReportCell>> rows = [];
		ResultsCorrelation correlation = results.Correlation;
		string notes = null;

		// Without correlation data, the table has neither rows nor notes.
		if (correlation is not null)
		{
			// Pairs are sorted by |ρ|, largest first, so −0.97 comes before 0.95.
			foreach (ResultsCorrelationPair pair in correlation.PairsAboveLimit.OrderByDescending(p => double.Abs(p.Rho)))
			{
				// An index outside the parameter list is shown as its number instead of a label.
				string first = pair.I >= 0 && pair.I < correlation.Parameters.Count ? correlation.Parameters[pair.I].Label : pair.I.ToString(CultureInfo.InvariantCulture);
				string second = pair.J >= 0 && pair.J < correlation.Parameters.Count ? correlation.Parameters[pair.J].Label : pair.J.ToString(CultureInfo.InvariantCulture);

				rows.Add([
					ReportCell.FromText(first),
					ReportCell.FromText(second),
					ReportCell.FromNumber(pair.Rho, "F4")
				]);
			}

			// The limit is printed with G4 in invariant culture, so the note reads the same on
			// every machine.
			notes = string.Create(CultureInfo.InvariantCulture,
				$"Pairs of refined parameters with |ρ| above {correlation.HighCorrelationLimit:G4}.");
		}

		return new ReportTable("High correlations", [
			new ReportColumn("Parameter 1", null, ReportColumnKind.Text),
			new ReportColumn("Parameter 2", null, ReportColumnKind.Text),
			new ReportColumn("ρ", null, ReportColumnKind.Number)
		], rows, notes);
	}

	private static ReportTable BuildPlausibility(ReportAnalysis analysis)
	{
		// A null analysis, or one without findings, gives no rows. Null findings are skipped.
		List<IReadOnlyList<ReportCell>> rows = [];

		// The table is kept even when empty.
		foreach (PlausibilityFinding finding in analysis?.Findings ?? [])
			if (finding is not null)
				rows.Add([
					ReportCell.FromText(finding.Severity),
					ReportCell.FromText(finding.Subject),
					ReportCell.FromText(finding.Message),
					ReportCell.FromText(finding.Hint)
				]);

		return new ReportTable("Plausibility", [
			new ReportColumn("Severity", null, ReportColumnKind.Text),
			new ReportColumn("Subject", null, ReportColumnKind.Text),
			new ReportColumn("Finding", null, ReportColumnKind.Text),
			new ReportColumn("What to do", null, ReportColumnKind.Text)
		], rows);
	}

	private static ReportTable BuildRestraints(ResultsMain results)
	{
		List<IReadOnlyList<ReportCell>> rows = [];

		// Each restraint value gets six significant digits and the ESD rules of Measured. A line
		// number of zero or less becomes an empty cell.
		foreach (ResultsRestraint restraint in results.Restraints)
			if (restraint is not null)
				rows.Add([
					ReportCell.FromText(restraint.Label),
					ReportCell.FromInteger(restraint.Line > 0 ? restraint.Line : null),
					ReportCell.FromText(restraint.Form),
					ReportCell.FromEsd(Measured(restraint.Value, restraint.ValueEsd, restraint.ValueEsdCorrected, "G6")),
					ReportCell.FromNumber(restraint.Target, "G6"),
					ReportCell.FromNumber(restraint.Sigma, "G4"),
					ReportCell.FromNumber(restraint.Residual, "G4"),
					ReportCell.FromNumber(restraint.Contribution, "G4")
				]);

		return new ReportTable("Restraints", [
			new ReportColumn("Label", null, ReportColumnKind.Text),
			new ReportColumn("Line", null, ReportColumnKind.Integer),
			new ReportColumn("Form", null, ReportColumnKind.Text),
			new ReportColumn("Value", null, ReportColumnKind.Esd),
			new ReportColumn("Target", null, ReportColumnKind.Number),
			new ReportColumn("σ", null, ReportColumnKind.Number),
			new ReportColumn("Residual", null, ReportColumnKind.Number),
			new ReportColumn("Contribution", null, ReportColumnKind.Number)
		], rows);
	}

	/// <summary>
	/// A two-cell row, a text label and a value, shared by the summary and cell tables.
	/// </summary>
	private static IReadOnlyList<ReportCell> Row(string quantity, ReportCell value) => [ReportCell.FromText(quantity), value];
}
