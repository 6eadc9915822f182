/*
 * Feeds the plausibility page from a run analysis. SetAnalysis clears the findings, then either
 * restores the not-available placeholder or copies the findings with errors first. It then derives
 * the counts and the one-line summary from the copied items.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI.SourceGenerators;
using Pelrenia.Analysis;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>Lists the plausibility findings for the selected phase.</summary>
public partial class ResultsPlausibilityViewModel : ViewModelPageViewInterface
{
    [Reactive(SetModifier = AccessModifier.Private)] private int errorCount;
    [Reactive(SetModifier = AccessModifier.Private)] private int warningCount;
    [Reactive(SetModifier = AccessModifier.Private)] private bool hasAnalysis;

    /// <summary>The findings, errors first.</summary>
    public ObservableCollection<PlausibilityItem> Findings { get; } = new();

    /// <summary>One-line summary of the findings.</summary>
    [Reactive(SetModifier = AccessModifier.Private)] private string _Summary = "Plausibility analysis not available for this run.";

    /// <summary>
    /// Passes null for every service the base accepts, so this page relies on none of them.
    /// </summary>
    public ResultsPlausibilityViewModel() : base(_dialog: null, _notification: null, exceptionServices: null, textClipboard: null, uiThreadServices: null, protectedFolderAdvisor: null, environmentFailureAdvisor: null)
    {
    }

    /// <summary>The page help entry.</summary>
    public IndicatorHelpEntry HelpPlausibility => IndicatorHelp.Plausibility;

    /// <summary>Shows the findings of the given analysis.</summary>
    /// <param name="analysis">The analysis, or <see langword="null"/> when none is available.</param>
    internal void SetAnalysis(RunAnalysis? analysis)
    {
        Findings.Clear();
        // Set before the null branch so the flag also drops back to false when a later call passes
        // no analysis.
        HasAnalysis = analysis != null;

        if (analysis == null)
        {
            ErrorCount = 0;
            WarningCount = 0;
            Summary = "Plausibility analysis not available for this run.";
            return;
        }

        // OrderBy is a stable sort, so findings keep their incoming order within the error group
        // and within the rest; any severity other than "error" sorts after the errors.
        foreach (PlausibilityFinding finding in analysis.Findings.OrderBy(f => f.Severity == "error" ? 0 : 1))
            Findings.Add(PlausibilityItem.From(finding));

        ErrorCount = Findings.Count(f => f.Severity == "error");
        // Everything not counted as an error is counted as a warning, whatever its severity
        // string.
        WarningCount = Findings.Count - ErrorCount;
        Summary = ErrorCount == 0 && WarningCount == 0
            ? NoProblemSummary
            : UiText.Count(ErrorCount, "error") + " and " + UiText.Count(WarningCount, "warning") + ".";
    }

    /// <summary>Summary shown when the analysis has no finding.</summary>
    private const string NoProblemSummary = "No plausibility finding: nothing here contradicts what the rules check. It is not a proof that the structure is right.";
}
