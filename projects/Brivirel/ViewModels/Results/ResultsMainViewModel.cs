/*
 * Presents one refinement's results and their analysis to the results page as bindable properties.
 * Most properties read straight from Results or Analysis and return NaN, empty text or false when
 * either is null. ChangedResults rebuilds the Variables, Restraints and PhaseSummaries collections
 * and passes the new data to the correlation, plausibility and comparison view models. It then
 * pushes counts into Subjects, which the constructor turns into properties updated on the
 * main-thread scheduler. ClearResults empties the collections and resets the nested view models.
 * The counts are computed from Variables, so it must be filled before they are pushed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary.Collections;
using DynamicData;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia.Math.Nodes;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results
{
    /// <summary>
    /// Refinement-level results: χ², R-indices, number of points and (optionally) restraints.
    /// </summary>
    public class ResultsMainViewModel : ResultsViewModelBase<ResultsMain>
    {
        // ── Passthroughs ──
        public string NimFile => Results?.NimFile ?? string.Empty;
        public string WorkName => Results?.WorkName ?? string.Empty;
        /// <summary>
        /// A missing result gives NaN rather than zero, so an absent value stays distinct from a
        /// real zero.
        /// </summary>
        public double Chi2 => Results?.Chi2 ?? double.NaN;
        public double Rwp => Results?.Rwp ?? double.NaN;
        public double Rp => Results?.Rp ?? double.NaN;
        public double r2 => Results?.r2 ?? double.NaN;
        public double RExp => Results?.RExp ?? double.NaN;

        // ── Formatted ──
        public string Chi2Text => Formatting.Chi2Full(Chi2);
        public string RwpText => Formatting.RFactor(Rwp);
        public string RpText => Formatting.RFactor(Rp);
        public string RExpText => Formatting.RFactor(RExp);
        public string R2Text => ResultsNumberText.Finite(r2, "N4");

        // ── Restraints ──
        public bool HasRestraints => Results is { RestraintCount: > 0 };
        /// <summary>
        /// HasRestraints is true only when Results is non-null and RestraintCount is positive, so
        /// the Results! dereferences here and below run only with results present.
        /// </summary>
        public string Chi2PatternText => HasRestraints ? ResultsNumberText.Finite(Results!.Chi2Pattern, "N4") : string.Empty;
        public string RestraintSumText => HasRestraints ? ResultsNumberText.Finite(Results!.RestraintSum, "N4") : string.Empty;
        public string RestraintWeightText => HasRestraints ? ResultsNumberText.Finite(Results!.RestraintWeight, "G4") : string.Empty;
        /// <summary>
        /// The total comes from Results.RestraintCount, but the violated count comes from the
        /// Restraints collection rebuilt in ChangedResults. The 3 in the text is fixed wording, and
        /// the test applied is whatever IsViolated decides. With 5 restraints and 2 violated, the
        /// second part reads "2 more than 3 sigma from the target."
        /// </summary>
        public string RestraintsSummary => HasRestraints ? FormattableString.Invariant($"{UiText.Count(Results!.RestraintCount, "restraint")}, {Restraints.Count(r => r.IsViolated)} more than {3d} sigma from the target.") : string.Empty;

        public ObservableCollection<RestraintResultsToShow> Restraints { get; } = [];
        public ObservableCollection<PhaseSummaryToShow> PhaseSummaries { get; } = [];
        public bool HasPhaseSummaries => PhaseSummaries.Count > 0;

        /// <summary>
        /// Flattens experimentals and their phases into one row per non-null phase, in experimental
        /// order. A null experimental yields an empty phase list, so exp.Label is never read on
        /// null.
        /// </summary>
        private void FillPhaseSummaries()
        {
            PhaseSummaries.Clear();
            foreach (var exp in Results?.Experimentals ?? [])
            foreach (var phase in exp?.Phases ?? [])
            {
                if (phase is null)
                    continue;
                // The esd flag is false when Analysis is null, and the severity is looked up by
                // the phase's label.
                PhaseSummaries.Add(new PhaseSummaryToShow(
                    exp.Label,
                    phase,
                    Analysis?.HasEsdCorrection == true,
                    ResultsTreeBuilder.HighestSeverity(Analysis, phase.Label)));
            }

            // HasPhaseSummaries is computed from the collection count and raises no notification
            // of its own, so the view would miss the change without this call.
            this.RaisePropertyChanged(nameof(HasPhaseSummaries));
        }

        // ── Analysis (plausibility + the robust esd) ──
        public bool HasAnalysis => Analysis is not null;
        public string GofText => ResultsNumberText.Finite(Analysis?.Gof ?? double.NaN, "N4");

        /// <summary>
        /// When the refinement diverged, the numbers in this page come from the starting point rather than from a refined fit,
        /// so the page says so.
        /// </summary>
        public bool Diverged => Analysis?.Diverged ?? false;
        /// <summary>
        /// Diverged is false without an analysis, so the warning only appears when an analysis
        /// reports divergence.
        /// </summary>
        public string DivergedText => Diverged
            ? "The refinement DIVERGED: the numbers below are from the starting point, not from a fit."
            : string.Empty;

        public string DurbinWatsonText => ResultsNumberText.Finite(Analysis?.EsdCorrection?.DurbinWatson ?? double.NaN, "N3");
        public string EsdFactorText => ResultsNumberText.Finite(Analysis?.EsdCorrection?.Factor ?? double.NaN, "N2");
        public string EsdFactorSource => Analysis?.EsdCorrection?.Method ?? string.Empty;
        public string EsdReading => Analysis?.EsdReading ?? "Analysis not available for this run.";
        public bool HasEsdCorrection => Analysis?.HasEsdCorrection ?? false;
        /// <summary>
        /// HasEsdCorrection is false when Analysis is null, so this dereference only runs with an
        /// analysis present.
        /// </summary>
        public string CorrectedEsdMethod => HasEsdCorrection ? Analysis!.RobustEsdMethod : string.Empty;

        /// <summary>How the esd is quoted in the tables: the classical least-squares esd, with the robust covariance's in brackets.</summary>
        public string EsdNotationText => HasEsdCorrection
            ? "Values are shown as value(esd)[corrected esd]: the first is the least-squares esd, the second comes from the robust (Newey-West HAC) covariance, which accounts for the serial correlation of the residual. Rounding follows the first."
            : string.Empty;

        /// <summary>Number of plausibility findings with error severity.</summary>
        public int FindingsErrorCount => Analysis?.Findings.Count(f => f.Severity == "error") ?? 0;
        /// <summary>
        /// Any severity other than exactly "error" counts as a warning, so each finding is counted
        /// once across the two totals.
        /// </summary>
        public int FindingsWarningCount => Analysis?.Findings.Count(f => f.Severity != "error") ?? 0;
        /// <summary>
        /// With no analysis the summary is empty. With zero errors and zero warnings it reads "No
        /// plausibility finding." Otherwise it joins both counts.
        /// </summary>
        public string FindingsSummary => Analysis is not null
            ? FindingsErrorCount + FindingsWarningCount == 0
                ? "No plausibility finding."
                : FormattableString.Invariant($"{UiText.Count(FindingsErrorCount, "error")}, {UiText.Count(FindingsWarningCount, "warning")}.")
            : string.Empty;

        // ── Help entries (one per indicator shown on this page) ──
        public IndicatorHelpEntry HelpChi2 => IndicatorHelp.Chi2;
        public IndicatorHelpEntry HelpRwp => IndicatorHelp.Rwp;
        public IndicatorHelpEntry HelpRExp => IndicatorHelp.RExp;
        public IndicatorHelpEntry HelpR2 => IndicatorHelp.R2;
        public IndicatorHelpEntry HelpRp => IndicatorHelp.Rp;
        public IndicatorHelpEntry HelpGof => IndicatorHelp.Gof;
        public IndicatorHelpEntry HelpDurbinWatson => IndicatorHelp.DurbinWatson;
        public IndicatorHelpEntry HelpEsdFactor => IndicatorHelp.EsdFactor;
        public IndicatorHelpEntry HelpCorrectedEsd => IndicatorHelp.CorrectedEsd;

        /// <summary>
        /// Returns CompareVM only when the view model currently holds the given results object,
        /// compared with ==. Null arguments or different results give null.
        /// </summary>
        internal static ResultsCompareViewModel CompareFor(ResultsMainViewModel viewModel, ResultsMain results)
            => results is not null && viewModel is not null && viewModel.GetResults() == results ? viewModel.CompareVM : null;

        // Nested ViewModel for the correlation matrix.
        public ResultsCorrelationViewModel CorrelationVM { get; } = new();

        // Nested ViewModel for the model sanity screen.
        public ResultsPlausibilityViewModel PlausibilityVM { get; } = new();

        // Nested ViewModel for comparing the current refinement with saved Work folders.
        public ResultsCompareViewModel CompareVM { get; } = new(null, null, null, null);


        /// <summary>
        /// Each Subject feeds one property helper that the constructor replaces through
        /// ToProperty's out parameter. Default() only fills the readonly field until then.
        /// </summary>
        private readonly Subject<int> expCountChange = new();
        private readonly ObservableAsPropertyHelper<int> experimentalsCount = ObservableAsPropertyHelper<int>.Default();
        public int ExperimentalsCount => experimentalsCount.Value;

        private readonly Subject<int> varCountChange = new();
        private readonly ObservableAsPropertyHelper<int> variablesCount = ObservableAsPropertyHelper<int>.Default();
        public int VariablesCount => variablesCount.Value;

        private readonly Subject<int> expPointChange = new();
        private readonly ObservableAsPropertyHelper<int> totalExperimentalPoints = ObservableAsPropertyHelper<int>.Default();
        public int TotalExperimentalPoints => totalExperimentalPoints.Value;
        public string TotalExperimentalPointsText => Formatting.Count(TotalExperimentalPoints);

        private readonly Subject<int> varFitChange = new();
        private readonly ObservableAsPropertyHelper<int> variablesFitted = ObservableAsPropertyHelper<int>.Default();
        public int VariablesFitted => variablesFitted.Value;

        private readonly Subject<int> varImpChange = new();
        private readonly ObservableAsPropertyHelper<int> variablesImplicit = ObservableAsPropertyHelper<int>.Default();
        public int VariablesImplicit => variablesImplicit.Value;

        public ObservableCollection<ResultsVariable> Variables { get; } = [];


        /// <summary>
        /// Each count goes through ObserveOn to the main-thread scheduler before reaching its
        /// property. Pushes from ChangedResults may therefore reach the bound properties after the
        /// method returns.
        /// </summary>
        public ResultsMainViewModel()
        {
            expCountChange
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(ExperimentalsCount), out experimentalsCount);

            varCountChange
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(VariablesCount), out variablesCount);

            expPointChange
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(TotalExperimentalPoints), out totalExperimentalPoints);
            // TotalExperimentalPointsText is derived from the count and gets no notification of
            // its own, so this subscription raises it whenever the count changes.
            this.WhenAnyValue(x => x.TotalExperimentalPoints).Subscribe(_ => this.RaisePropertyChanged(nameof(TotalExperimentalPointsText)));

            varFitChange
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(VariablesFitted), out variablesFitted);

            varImpChange
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(VariablesImplicit), out variablesImplicit);
        }

        protected override void ChangedResults()
        {
            // With no results, Variables is emptied here. With results, CloneTo below fills it
            // from Results.Variables.
            if (Results is null)
            {
                Variables.Clear();
            }

            Results?.Variables?.CloneTo(Variables);
            Restraints.Clear();
            foreach (var restraint in Results?.Restraints ?? [])
                Restraints.Add(new RestraintResultsToShow(restraint, RestraintResultsToShow.ThermalTemperatureOf(restraint, Results)));
            FillPhaseSummaries();
            CorrelationVM.SetCorrelation(Results?.Correlation);
            // The plausibility view gets null whenever Results is null, whatever Analysis holds.
            PlausibilityVM.SetAnalysis(Results is null ? null : Analysis);
            // A snapshot is built only when both Results and Analysis exist, stamped with the
            // current UTC time. Otherwise the current entry is null, but the active and saved Work
            // folders are still passed on.
            CompareVM.SetCurrent(Results is not null && Analysis is not null
                ? RefinementModelSnapshotFactory.From(Results, Analysis, "Current result", Results.WorkName, AppState?.FolderWorkActive, DateTime.UtcNow)
                : null,
                AppState?.FolderWorkActive,
                AppState?.FolderWorks);

            // Prefers Experimentals, falls back to Datas, then to 0. For example, Experimentals
            // null and Datas holding 2 entries gives 2.
            expCountChange.OnNext(Results is null ? 0 :
                                  Results.Experimentals is not null ? Results.Experimentals.Count :
                                  Results.Datas is not null ? Results.Datas.Count :
                                  0);

            // Runs after Variables has been refilled above, so the count matches the new results.
            varCountChange.OnNext(Variables is null ? 0 : Variables.Count);

            // Same fallback as the count above. Two experimentals with 1200 and 800 points give
            // 2000.
            expPointChange.OnNext(Results is null ? 0 :
                                  Results.Experimentals is not null ? Results.Experimentals.Sum(x => x.Points) :
                                  Results.Datas is not null ? Results.Datas.Sum(x => x.Points) :
                                  0);

            // Fitted and implicit variables are counted separately over the same refreshed
            // Variables.
            varFitChange.OnNext(Variables is null ? 0 : Variables.Count(x => x.Fit));
            varImpChange.OnNext(Variables is null ? 0 : Variables.Count(x => x.IsImplicit));
        }

        protected override void ClearResults()
        {
            Variables.Clear();
            Restraints.Clear();
            PhaseSummaries.Clear();
            // The collection was cleared directly, so the computed flag is raised by hand, as in
            // FillPhaseSummaries.
            this.RaisePropertyChanged(nameof(HasPhaseSummaries));
            CorrelationVM.SetCorrelation(null);
            PlausibilityVM.SetAnalysis(null);
            // The comparison view keeps the folder context while losing its current entry.
            CompareVM.SetCurrent(null, AppState?.FolderWorkActive, AppState?.FolderWorks);
        }
    }
}
