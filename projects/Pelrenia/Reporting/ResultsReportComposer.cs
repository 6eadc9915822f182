/*
 * Builds a refinement results report from a ResultsReportData snapshot as a fixed sequence of
 * numbered sections (1 to 8, then appendix A), together with a header, a footer and document
 * metadata. Compose first formats the export date once and builds a FigurePlan, which assigns
 * every chart a placement and a single figure number. The summary sentence and the figure slots in
 * sections 2 and 3 both read from that one plan. The remaining helpers choose, reorder and trim
 * table columns by header text and turn empty tables into explanatory sentences.
 */
using System.Globalization;
namespace Pelrenia.Reporting;

public sealed class ResultsReportComposer : IResultsReportComposer
{
    public const int StrongestReflections = 20;
    public const int AppendixReflectionLimit = 500;
    public const string Title = "Refinement report";
    public const string DivergedWarning = "The refinement diverged: the values in this report are those of the starting point, not of a fit.";

    private static readonly string[] ReflectionColumns =
    { "h", "k", "l", "Mult", "d", "2\u03b8", "Shift", "Total shift", "|F|", "I relative", "FWHM" };

    public ReportDocument Compose(ResultsReportData data)
    {
        // Every section builder reads data without further null checks, so a null report is
        // rejected here before any section is built.
        ArgumentNullException.ThrowIfNull(data);

        // The date is formatted once with the invariant culture and then passed to both the
        // summary paragraph and the footer, so the two always show the same text. For example, a
        // generation time of 14:05 renders as "... 14:05" whatever the machine's locale.
        string date = data.GeneratedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        // The plan has to exist before any section is built, because the summary cites figure
        // numbers that sections 2 and 3 only place later.
        FigurePlan figures = FigurePlan.Of(data);

        // The section numbers are fixed strings inside each builder, and the summary text refers
        // to sections 2, 3 and 7 by number. Changing this order therefore also means changing
        // those strings.
        var sections = new List<ReportSection>
        {
            Summary(data, date, figures),
            Indicators(data, figures),
            Phases(data, figures),
            Reflections(data),
            Correlations(data),
            Restraints(data),
            Plausibility(data),
            References(data),
            Appendix(data),
        };

        // When no versions are listed, the creator falls back to the program name; otherwise the
        // versions are joined with ", ".
        var metadata = new ReportMetadata(
            Title: "Refinement report: " + data.WorkName,
            Author: null,
            Subject: "Results of a powder diffraction refinement",
            Created: data.GeneratedAt,
            Creator: data.Versions.Count > 0 ? string.Join(", ", data.Versions) : "Pelrenia");

        return new ReportDocument(
            new ReportHeader(data.WorkName, Title),
            new ReportFooter(date, data.Versions),
            sections,
            metadata);
    }

    // ----- 1. Summary ---------------------------------------------------------

    private static ReportSection Summary(ResultsReportData data, string date, FigurePlan figures)
    {
        var blocks = new List<ReportBlock>();

        // The divergence note comes first in the summary, so a reader sees it before any value
        // taken from the starting point.
        if (data.Diverged)
            blocks.Add(new ReportNote(ReportNoteSeverity.Error, DivergedWarning));

        int phases = data.PhaseDetails.Count;
        int experimentals = data.Experimentals.Count;
        // This returns an empty string when the summary table has no "Data points" row. In that
        // case the sentence below leaves out the "over N data points" clause.
        string points = SummaryValue(data, "Data points");

        // For example, with 1 Experimental, 2 phases, 14 refined parameters and "3001" points, the
        // text reads "1 Experimental and 2 phases were refined together, with 14 refined
        // parameters over 3001 data points." Any termination sentence is then appended after it.
        blocks.Add(new ReportParagraph(
            $"This report gives the results of the refinement of the work \"{data.WorkName}\", exported on {date}. "
            + $"{Count(experimentals, "Experimental", "Experimentals")} and {Count(phases, "phase", "phases")} "
            + $"were refined together, with {Count(data.RefinedParameters, "refined parameter", "refined parameters")}"
            + (points.Length > 0 ? " over " + points + " data points." : ".")
            + Termination(data)));

        // Each Experimental gets its own paragraph that lists only the phases whose
        // ExperimentalLabel equals its Label. A phase naming no listed Experimental is therefore
        // described nowhere in this section.
        foreach (ExperimentalDescription experimental in data.Experimentals)
            blocks.Add(new ReportParagraph(DescribeExperimental(experimental,
                data.PhaseDetails.Where(p => p.ExperimentalLabel == experimental.Label))));

        // Which notation sentence appears depends only on HasCorrectedEsd, so it must agree with
        // the way the tables' cells were actually formatted.
        blocks.Add(new ReportParagraph(data.HasCorrectedEsd
            ? "Values are shown as value(esd)[corrected esd]: the first is the least-squares esd, the second comes from the "
              + "robust (Newey-West HAC) covariance, which accounts for the serial correlation of the residual. Rounding "
              + "follows the first."
            : "Values are shown as value(esd), with the esd in units of the last digit."));

        blocks.Add(new ReportParagraph(
            "The difference curve is observed minus calculated, y \u2212 y_c. All R factors are fractions."));

        // The figures sentence is added only when the plan numbered at least one chart, because
        // Cite needs a number to work with.
        if (figures.Any)
            blocks.Add(new ReportParagraph(FiguresSentence(figures)));

        // Every row of the plausibility table counts as one finding, and section 7 shows the same
        // table.
        int findings = data.Plausibility.Rows.Count;
        if (findings > 0)
            blocks.Add(new ReportParagraph("The plausibility check reported "
                                           + Count(findings, "finding", "findings")
                                           + "; see section 7."));

        return new ReportSection("1", "Summary", blocks);
    }

    // "Figures 1 and 2 show the observed, calculated and difference patterns, in section 2; Figure 3 shows the
    // charts of the Experimentals and of the phases, in section 3." The numbers are the plan's, so the caption
    // and the sentence cannot drift apart.
    private static string FiguresSentence(FigurePlan figures)
    {
        var parts = new List<string>();
        // The fit charts are numbered first, starting at 1, so the citation for a plan with two of
        // them reads "Figures 1 and 2".
        if (figures.Fit.Count > 0)
            parts.Add(figures.Cite(figures.Fit) + " " + (figures.Fit.Count == 1 ? "shows" : "show")
                      + " the observed, calculated and difference (observed \u2212 calculated) patterns, in section 2");

        // Every chart that is not a fit chart gets a number directly after the fit charts, so this
        // set forms one unbroken range. For example, with fit charts 1 and 2 and four others, the
        // citation "Figures 3 to 6" is exact.
        var preliminary = figures.Experimental.Concat(figures.ByPhase.Values.SelectMany(l => l))
            .Concat(figures.OrphanPhase).ToList();
        if (preliminary.Count > 0)
            parts.Add(figures.Cite(preliminary) + " " + (preliminary.Count == 1 ? "shows" : "show")
                      + " the charts of the Experimentals and of the phases, in section 3");

        // The clauses are joined with a semicolon and closed with a full stop. The caller checks
        // figures.Any first, so at least one clause is always present.
        return string.Join("; ", parts) + ".";
    }

    private static string Termination(ResultsReportData data)
    {
        // An absent termination yields an empty string, so the summary sentence simply ends after
        // its data-point clause.
        if (data.Termination is null) return "";
        // Cycles is nullable. The "after N cycles" clause is added only when it has a value, for
        // example " after 12 cycles".
        string after = data.Cycles is { } cycles ? " after " + Count(cycles, "cycle", "cycles") : "";
        return " The run " + data.Termination + after + ".";
    }

    private static string DescribeExperimental(ExperimentalDescription e, IEnumerable<PhaseReport> phases)
    {
        var marks = new List<string>();
        // A zero or negative point count is left out instead of being printed as "0 points".
        if (e.Points > 0) marks.Add(e.Points.ToString(CultureInfo.InvariantCulture) + " points");
        // The range is printed only when both limits are finite. The step is added only when it is
        // finite and positive, for example "2θ from 5.000° to 80.000° (step 0.02°)".
        if (double.IsFinite(e.TwoThetaMin) && double.IsFinite(e.TwoThetaMax))
        {
            string range = $"2\u03b8 from {Fmt(e.TwoThetaMin, "F3")}\u00b0 to {Fmt(e.TwoThetaMax, "F3")}\u00b0";
            if (double.IsFinite(e.Step) && e.Step > 0) range += " (step " + Fmt(e.Step, "G4") + "\u00b0)";
            marks.Add(range);
        }
        if (e.Radiations.Count > 0) marks.Add("radiation " + string.Join(", ", e.Radiations));
        if (e.Profiles.Count > 0) marks.Add("instrument profile " + string.Join(", ", e.Profiles));

        // When no mark was collected, the sentence is just the quoted label followed by a full
        // stop.
        string sentence = "Experimental \"" + e.Label + "\"" +
                          (marks.Count > 0 ? ": " + string.Join("; ", marks) + "." : ".");

        foreach (PhaseReport phase in phases)
        {
            // The method "individual peaks" reads "as individual peaks". Any other method name
            // reads "by the X method", for example "by the Pawley method".
            string route = phase.Method == "individual peaks" ? "as individual peaks" : "by the " + phase.Method + " method";
            sentence += " Phase \"" + phase.Label + "\" was refined " + route;
            sentence += phase.Profiles.Count > 0 ? ", with the profile " + string.Join(", ", phase.Profiles) + "." : ".";
        }
        return sentence;
    }

    // ----- 2. Global indicators -----------------------------------------------

    private static ReportSection Indicators(ResultsReportData data, FigurePlan figures)
    {
        // The indicator table starts at the chi-square row.
        int gof = IndexOf(data.Summary, "\u03c7\u00b2");
        // ReportTable is copied with a with-expression, so the shared summary table stays whole
        // for SummaryValue. Rows above the chi-square row are left out of this table; if no
        // chi-square row exists, every row is kept.
        ReportTable indicators = data.Summary with
        {
            Title = "Agreement indicators",
            Rows = gof >= 0 ? data.Summary.Rows.Skip(gof).ToList() : data.Summary.Rows,
        };

        var blocks = new List<ReportBlock>
        {
            new ReportParagraph(
                "\u03c7\u00b2 is the reduced chi-square, \u03a3 w_i (y_i \u2212 y_c,i)\u00b2 / (N \u2212 P); with restraints it is "
                + "the total function minimized. Rwp = \u221a[\u03a3 w_i (y_i \u2212 y_c,i)\u00b2 / \u03a3 w_i y_i\u00b2], "
                + "Rp = \u03a3|y_i \u2212 y_c,i| / \u03a3|y_i| and Rexp = \u221a[(N \u2212 P) / \u03a3 w_i y_i\u00b2], the background not subtracted; "
                + "r\u00b2 is the coefficient of determination. GoF = \u221a\u03c7\u00b2 = Rwp/Rexp is listed last, as "
                + "secondary data. A high background lowers Rwp and Rp without the model being any better, and a low "
                + "Rwp alone does not prove a correct structure (Toby, 2006; McCusker et al., 1999)."),
            new ReportTableBlock(indicators),
        };

        // The Durbin-Watson explanation and its table appear only when the serial-correlation
        // table has rows.
        if (!data.SerialCorrelation.IsEmpty)
        {
            blocks.Add(new ReportParagraph(
                "The Durbin-Watson statistic d measures the serial correlation of the normalized residual between "
                + "neighbouring points (Durbin and Watson, 1950; Hill and Flack, 1987). Near 2, what is left after the fit "
                + "is counting noise; well below 2, the residual has structure, which points at the model rather than at "
                + "the parameters. \u03c1 = 1 \u2212 d/2 and the factor \u221a[(1 + \u03c1)/(1 \u2212 \u03c1)] are diagnostics only."));
            blocks.Add(new ReportTableBlock(data.SerialCorrelation));
        }

        // The main figure is the observed/calculated/difference pattern; without any chart, an empty slot
        // stands for it.
        if (!figures.Any)
            blocks.Add(new ReportFigureSlot("pattern",
                "Observed, calculated and difference (observed \u2212 calculated) patterns."));
        else
        {
            // Each fit chart carries the number the plan assigned to it, which is the same number
            // the summary sentence cites.
            foreach (ReportChart chart in figures.Fit)
                blocks.Add(figures.Slot(chart));
        }

        return new ReportSection("2", "Global indicators", blocks);
    }

    // ----- 3. Phases ----------------------------------------------------------

    private static ReportSection Phases(ResultsReportData data, FigurePlan figures)
    {
        var blocks = new List<ReportBlock>();

        // With no phase details the plan's ByPhase is empty, so only the experimental and orphan
        // charts can still need a place here.
        if (data.PhaseDetails.Count == 0)
        {
            blocks.Add(new ReportParagraph("The work has no phase."));
            // The charts still have a section to be in: every experimental chart first, then the phase
            // charts whose phase the report does not know.
            foreach (ReportChart chart in figures.Experimental.Concat(figures.OrphanPhase))
                blocks.Add(figures.Slot(chart));
            return new ReportSection("3", "Phases", blocks);
        }

        blocks.Add(new ReportParagraph(
            "The amount is the weight fraction of each phase among the crystalline phases of its Experimental "
            + "(Hill and Howard, 1987). R-Bragg and R-F are fractions."));
        // Only the listed headers that exist in data.Phases are kept, in the order of this list; a
        // header the table lacks is dropped without notice.
        blocks.Add(new ReportTableBlock(Select(data.Phases, "Phase amounts and agreement",
            new[] { "Experimental", "Phase", "Amount", "R-Bragg (fraction)", "R-F (fraction)", "Size min", "Size max",
                "Strain min", "Strain max" })));

        // The experimental charts, then for each phase its own tables followed by its charts.
        foreach (ReportChart chart in figures.Experimental)
            blocks.Add(figures.Slot(chart));

        foreach (PhaseReport phase in data.PhaseDetails)
        {
            // The subheading joins the phase label with its Experimental label, for example
            // "Quartz (run 1)", because two Experimentals can share a phase label.
            blocks.Add(new ReportParagraph(new[] { new ReportRun(phase.Label + " (" + phase.ExperimentalLabel + ")", Bold: true) })
            {
                Subheading = true,
            });
            // The cell table is always added. The atom, bond and valence tables are added only
            // when they have rows.
            blocks.Add(new ReportTableBlock(phase.CellAndAtoms));
            AddIfAny(blocks, phase.Atoms);
            AddIfAny(blocks, phase.BondDistances);
            AddIfAny(blocks, phase.BondAngles);
            AddIfAny(blocks, phase.BondValences);
            // ByPhase compares keys by reference, so the lookup succeeds only for the same
            // PhaseReport instance the plan was built from.
            if (figures.ByPhase.TryGetValue(phase, out List<ReportChart> phaseCharts))
                foreach (ReportChart chart in phaseCharts)
                    blocks.Add(figures.Slot(chart));
        }

        // Phase charts whose phase the report does not know, at the end of the phases section, each with its
        // number: a plot is never left out for want of a table it could not be put with.
        foreach (ReportChart chart in figures.OrphanPhase)
            blocks.Add(figures.Slot(chart));

        return new ReportSection("3", "Phases", blocks);
    }

    // ----- 4. Reflections -----------------------------------------------------

    private static ReportSection Reflections(ResultsReportData data)
    {
        var blocks = new List<ReportBlock>
        {
            new ReportParagraph(
                $"The {StrongestReflections} most intense reflections of each phase, by intensity. Shift is the shift declared for "
                + "the reflection (0 when none is declared); Total shift adds the zero and the displacement of the Experimental. "
                + "The full list is in Appendix A and in the spreadsheet export.")
        };

        foreach (PhaseReport phase in data.PhaseDetails)
        {
            ReportTable reflections = Select(phase.Reflections,
                $"{phase.Label} ({phase.ExperimentalLabel}): strongest reflections",
                ReflectionColumns);

            int intensity = IndexOfColumn(phase.Reflections, "I");
            // Non-finite intensities are treated as negative infinity, so they fall to the end.
            // OrderByDescending is stable, so rows with equal intensity keep their source order.
            IEnumerable<IReadOnlyList<ReportCell>> sorted = intensity >= 0
                ? phase.Reflections.Rows.OrderByDescending(r =>
                    double.IsFinite(r[intensity].Number) ? r[intensity].Number : double.NegativeInfinity)
                : phase.Reflections.Rows;

            // The rows are taken from the ordered list and cut to the selected columns.
            var keep = Indices(phase.Reflections, ReflectionColumns);
            // For example, with 35 reflections only the first 20 after sorting are kept. With 8
            // reflections, all 8 are kept.
            reflections = reflections with
            {
                Rows = sorted.Take(StrongestReflections).Select(r => (IReadOnlyList<ReportCell>)keep.Select(i => r[i]).ToList()).ToList(),
            };

            AddOrSay(blocks, reflections, $"Phase \"{phase.Label}\" has no reflection.");
        }

        return new ReportSection("4", "Reflections", blocks);
    }

    // ----- 5. High correlations -----------------------------------------------

    private static ReportSection Correlations(ResultsReportData data)
    {
        var blocks = new List<ReportBlock>();
        // When the correlation table is empty, its own note takes the place of the default
        // sentence if one is set.
        AddOrSay(blocks, data.Correlations, data.Correlations.Note
            ?? "No pair of refined parameters is highly correlated.");
        return new ReportSection("5", "High correlations", blocks);
    }

    // ----- 6. Restraints ------------------------------------------------------

    private static ReportSection Restraints(ResultsReportData data)
    {
        var blocks = new List<ReportBlock>();
        AddOrSay(blocks, data.Restraints, "No restraint was declared.");
        return new ReportSection("6", "Restraints", blocks);
    }

    // ----- 7. Plausibility ----------------------------------------------------

    private static ReportSection Plausibility(ResultsReportData data)
    {
        var blocks = new List<ReportBlock>();
        AddOrSay(blocks, data.Plausibility, "No plausibility finding was reported.");
        return new ReportSection("7", "Plausibility", blocks);
    }

    // ----- 8. References -------------------------------------------------------

    private static ReportSection References(ResultsReportData data)
    {
        var first = new List<string>
        {
            "Durbin, J. and Watson, G. S. (1950). Testing for serial correlation in least squares regression. I. Biometrika 37, 409-428.",
            "Hill, R. J. and Flack, H. D. (1987). The use of the Durbin-Watson d statistic in Rietveld analysis. J. Appl. "
            + "Cryst. 20, 356-361.",
            "Hill, R. J. and Howard, C. J. (1987). Quantitative phase analysis from neutron powder diffraction data using "
            + "the Rietveld method. J. Appl. Cryst. 20, 467-474.",
            "McCusker, L. B., Von Dreele, R. B., Cox, D. E., Loui\u00ebr, D. and Scardi, P. (1999). Rietveld refinement "
            + "guidelines. J. Appl. Cryst. 32, 36-50.",
            "Rietveld, H. M. (1969). A profile refinement method for nuclear and magnetic structures. J. Appl. Cryst. 2, 65-71.",
            "Toby, B. H. (2006). R factors in Rietveld analysis: how good is good enough? Powder Diffr. 21, 67-70.",
            "Young, R. A. (ed.) (1993). The Rietveld Method. Oxford University Press.",
        };

        // The Pawley entry is added only when at least one phase's method string is exactly
        // "Pawley".
        if (data.PhaseDetails.Any(p => p.Method == "Pawley"))
            first.Add("Pawley, G. S. (1981). Unit-cell refinement from powder diffraction scans. J. Appl. Cryst. 14, 357-361.");

        // These three entries back the corrected-esd notation that the summary explains.
        if (data.HasCorrectedEsd)
        {
            first.Add("Andrews, D. W. K. (1991). Heteroskedasticity and autocorrelation consistent covariance matrix estimation. "
                      + "Econometrica 59, 817-858.");
            first.Add("B\u00e9rar, J.-F. and Lelann, P. (1991). E.s.d.'s and estimated probable error obtained in Rietveld "
                      + "refinements with local correlations. J. Appl. Cryst. 24, 1-5.");
            first.Add("Newey, W. K. and West, K. D. (1987). A simple, positive semi-definite, heteroskedasticity and "
                      + "autocorrelation consistent covariance matrix. Econometrica 55, 703-708.");
        }

        // The validation terms of the bond tables, when a phase carries a bond-valence sum.
        if (data.PhaseDetails.Any(p => !p.BondValences.IsEmpty))
        {
            first.Add("Brese, N. E. and O'Keeffe, M. (1991). Bond-valence parameters for solids. Acta Cryst. B47, 192-197.");
            first.Add("Brown, I. D. and Altermatt, D. (1985). Bond-valence parameters obtained from a systematic analysis "
                      + "of the Inorganic Crystal Structure Database. Acta Cryst. B41, 244-247.");
            first.Add("Salinas-Sanchez, A., Garcia-Mu\u00f1oz, J. L., Rodriguez-Carvajal, J., Saez-Puche, R. and "
                      + "Martinez, J. L. (1992). Structural characterization of R2BaNiO5 (R = Y, Ho, Er, Tm, Yb, Lu) oxides. "
                      + "J. Solid State Chem. 100, 201-211.");
        }

        // The sort is ordinal, by character code, so an accented initial sorts after plain
        // letters. For example, "Bérar" comes after "Brese" and "Brown", because 'é' has a higher
        // code than 'r'.
        first.Sort(StringComparer.Ordinal);

        var blocks = new List<ReportBlock> { new ReportReferences(first) };

        // Software citations keep their given order and are listed apart, under a bold "Software"
        // heading.
        if (data.SoftwareCitations.Count > 0)
        {
            blocks.Add(new ReportParagraph(new[] { new ReportRun("Software", Bold: true) }));
            blocks.Add(new ReportReferences(data.SoftwareCitations));
        }

        return new ReportSection("8", "References", blocks);
    }

    // ----- Appendix A: reflections --------------------------------------------

    // The appendix lists every reflection of each phase, unlike section 4. A phase whose list outgrows the
    // limit gets a sentence pointing at the spreadsheet export instead.
    private static ReportSection Appendix(ResultsReportData data)
    {
        var blocks = new List<ReportBlock>();

        foreach (PhaseReport phase in data.PhaseDetails)
        {
            int count = phase.Reflections.Rows.Count;
            // The limit is strict: a phase with exactly 500 reflections is still listed, and one
            // with 501 gets the sentence instead.
            if (count > AppendixReflectionLimit)
            {
                blocks.Add(new ReportParagraph(
                    $"Phase \"{phase.Label}\" ({phase.ExperimentalLabel}) has {count.ToString(CultureInfo.InvariantCulture)} reflections, "
                    + $"more than the {AppendixReflectionLimit.ToString(CultureInfo.InvariantCulture)} listed here: the full list is in the spreadsheet export."));
                continue;
            }

            // Unlike section 4, the rows here are neither sorted nor cut, so they keep the order
            // of the source table.
            AddOrSay(blocks, Select(phase.Reflections,
                    phase.Label + " (" + phase.ExperimentalLabel + "): reflections", ReflectionColumns),
                $"Phase \"{phase.Label}\" has no reflection.");
        }

        // Every phase adds exactly one block, so the list is empty only when there are no phase
        // details.
        if (blocks.Count == 0)
            blocks.Add(new ReportParagraph("The work has no phase."));

        return new ReportSection("A", "Reflections", blocks);
    }

    // ----- figures ------------------------------------------------------------

    // Where each chart goes in the report and the one number it carries there.
    private sealed class FigurePlan
    {
        // The plots of the fit: observed, calculated and difference patterns.
        public List<ReportChart> Fit { get; } = new();

        // The charts placed with the Experimentals.
        public List<ReportChart> Experimental { get; } = new();

        // A phase's plots, placed after the phase's tables.
        public Dictionary<PhaseReport, List<ReportChart>> ByPhase { get; } = new(ReferenceEqualityComparer.Instance);

        // A phase chart whose phase the report does not know: it is put at the end of the phases section, each
        // with its number (a chart is never left out for want of a table it could not be put with).
        public List<ReportChart> OrphanPhase { get; } = new();

        // Its number, on every chart placed: the sentence of the summary cites the numbers, so the caption of
        // a chart and the sentence cannot drift apart.
        public Dictionary<ReportChart, int> Numbers { get; } = new(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// A chart counts only once it has a number, and every chart the plan places receives one.
        /// </summary>
        public bool Any => Numbers.Count > 0;

        /// <summary>
        /// The plan splits the charts by Placement, matches phase charts to phases, and then
        /// numbers every chart in report order. For example, two fit charts, one experimental
        /// chart, two charts for the first phase and one unmatched chart get the numbers 1-2, 3,
        /// 4-5 and 6.
        /// </summary>
        public static FigurePlan Of(ResultsReportData data)
        {
            // Distinct by reference: the same chart object is placed only once.
            var charts = (data.Charts ?? Array.Empty<ReportChart>())
                .Where(c => c is not null).Distinct(ReferenceEqualityComparer.Instance).Cast<ReportChart>().ToList();

            var plan = new FigurePlan();
            plan.Fit.AddRange(charts.Where(c => c.Placement == ReportChartPlacement.Fit));
            plan.Experimental.AddRange(charts.Where(c => c.Placement == ReportChartPlacement.Experimental));

            // A phase chart goes with the phase whose Experimental and label it names.
            var phases = charts.Where(c => c.Placement == ReportChartPlacement.Phase).ToList();
            foreach (PhaseReport phase in data.PhaseDetails)
            {
                // A phase chart matches only when both its Experimental label and its phase label
                // equal the phase's labels exactly.
                var matched = phases.Where(c => c.Experimental == phase.ExperimentalLabel && c.Phase == phase.Label).ToList();
                if (matched.Count > 0) plan.ByPhase[phase] = matched;
            }
            // A phase chart whose phase the report does not know is put with the phases anyway (each with its
            // number): a plot is never left out for want of a table it could not be put with.
            plan.OrphanPhase.AddRange(phases.Where(c => !plan.ByPhase.Values.Any(l => l.Any(o => ReferenceEquals(o, c)))));

            // One number each, in the order they appear in the report: fit plots, experimental ones, then the
            // phases' plots in phase order; a phase chart whose phase the report does not know comes last of all.
            int next = 0;
            foreach (ReportChart chart in plan.Fit) plan.Numbers[chart] = ++next;
            foreach (ReportChart chart in plan.Experimental) plan.Numbers[chart] = ++next;
            foreach (PhaseReport phase in data.PhaseDetails)
                if (plan.ByPhase.TryGetValue(phase, out List<ReportChart> list))
                    foreach (ReportChart chart in list) plan.Numbers[chart] = ++next;
            foreach (ReportChart chart in plan.OrphanPhase) plan.Numbers[chart] = ++next;

            return plan;
        }

        /// <summary>
        /// The indexer throws for a chart the plan never numbered. Callers only pass charts taken
        /// from the plan's own lists.
        /// </summary>
        public ReportFigureSlot Slot(ReportChart chart)
            => new(chart.Key, chart.Caption, Png: null, Number: Numbers[chart], Chart: chart);

        // "Figure 3" for one, "Figures 3 and 4" / "Figures 3 to 5" for several.
        public string Cite(IEnumerable<ReportChart> charts)
        {
            // The numbers are sorted, so the first and last are the smallest and largest. The
            // range wording for three or more relies on the numbers being consecutive, as they are
            // for the sets cited in the summary.
            var numbers = charts.Select(c => Numbers[c]).Order().ToList();
            string first = numbers[0].ToString(CultureInfo.InvariantCulture);
            string last = numbers[^1].ToString(CultureInfo.InvariantCulture);
            return numbers.Count switch
            {
                1 => "Figure " + first,
                2 => "Figures " + first + " and " + last,
                _ => "Figures " + first + " to " + last,
            };
        }
    }

    private static void AddIfAny(List<ReportBlock> blocks, ReportTable table)
    {
        // An empty table is left out entirely, with no sentence in its place.
        if (!table.IsEmpty) blocks.Add(new ReportTableBlock(table));
    }

    private static void AddOrSay(List<ReportBlock> blocks, ReportTable table, string whenEmpty)
        => blocks.Add(table.IsEmpty ? new ReportParagraph(whenEmpty) : new ReportTableBlock(table));

    /// <summary>
    /// The result keeps the source table's note and takes its columns in header order. For example,
    /// source columns h, k, l, I, d with the reflection headers give indices [0, 1, 2, 4], since
    /// only h, k, l and d are found.
    /// </summary>
    private static ReportTable Select(ReportTable table, string title, IReadOnlyList<string> headers)
    {
        var indexes = Indices(table, headers);
        return new ReportTable(
            title,
            indexes.Select(i => table.Columns[i]).ToList(),
            table.Rows.Select(r => (IReadOnlyList<ReportCell>)indexes.Select(i => r[i]).ToList()).ToList(),
            table.Note);
    }

    /// <summary>
    /// A header the table lacks is dropped, so the result can be shorter than headers, or even
    /// empty.
    /// </summary>
    private static List<int> Indices(ReportTable table, IReadOnlyList<string> headers)
        => headers.Select(h => IndexOfColumn(table, h)).Where(i => i >= 0).ToList();

    /// <summary>
    /// Matching is exact and case-sensitive, and the first column with that header wins. A return
    /// of -1 means the header was not found.
    /// </summary>
    private static int IndexOfColumn(ReportTable table, string header)
    {
        for (int c = 0; c < table.Columns.Count; c++)
            if (table.Columns[c].Header == header) return c;
        return -1;
    }

    /// <summary>
    /// This matches a row on the Text of its first cell. Rows with no cells are skipped, and -1
    /// means no match.
    /// </summary>
    private static int IndexOf(ReportTable summary, string quantity)
    {
        for (int r = 0; r < summary.Rows.Count; r++)
            if (summary.Rows[r].Count > 0 && summary.Rows[r][0].Text == quantity) return r;
        return -1;
    }

    private static string SummaryValue(ResultsReportData data, string quantity)
    {
        int row = IndexOf(data.Summary, quantity);
        // This reads the second cell's display text and needs at least two cells in the row.
        // Otherwise it returns an empty string, which callers treat as "value unknown".
        return row >= 0 && data.Summary.Rows[row].Count >= 2 ? data.Summary.Rows[row][1].DisplayText : "";
    }

    private static string Count(int n, string one, string many)
        => n.ToString(CultureInfo.InvariantCulture) + " " + (n == 1 ? one : many);

    /// <summary>
    /// The invariant culture keeps a point as the decimal separator, so 5.000 never turns into
    /// 5,000 under another locale.
    /// </summary>
    private static string Fmt(double value, string format) => value.ToString(format, CultureInfo.InvariantCulture);
}
