using System.Collections.ObjectModel;
using System.Linq;
using SolteLin.NavigationBar.Model;
using Brivirel.Models.Results;
using Pelrenia.Analysis;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>Builds the analysis pane's document tree, and tells which node owns each result document.</summary>
internal static class ResultsTreeBuilder
{
    internal static ObservableCollection<ResultsTreeNode> Build(GOSNavigationBarTree? root, RunAnalysis? analysis, bool isDark,
        ResultsMainViewModel? overview = null, ResultsHistoryViewModel? history = null)
    {
        var roots = new ObservableCollection<ResultsTreeNode>();

        // Demo results have no engine root: still expose the run-history node on its own.
        if (root?.Item is not ResultsMain)
        {
            if (history != null)
            {
                var group = new ResultsTreeNode(ResultsTreeNodeKind.Group, "Analysis", null, null, "Analysis");
                group.Children.Add(HistoryNode(history));
                roots.Add(group);
            }
            return roots;
        }

        var overviewNode = new ResultsTreeNode(ResultsTreeNodeKind.Overview, "Overview", root.Item, root, "Overview");
        // Each experiment child becomes a node under Overview; a child that is not
        // ResultsExperimental is marked as an Overview node.
        foreach (GOSNavigationBarTree experimentTree in root.Children)
        {
            // A null item gives an empty label, which still appears in the path, e.g.
            // "Overview//PhaseA".
            string experimentLabel = experimentTree.Item?.ToString() ?? string.Empty;
            string experimentPath = overviewNode.Path + "/" + experimentLabel;
            var experiment = new ResultsTreeNode(
                experimentTree.Item is ResultsExperimental ? ResultsTreeNodeKind.Experimental : ResultsTreeNodeKind.Overview,
                experimentLabel,
                experimentTree.Item,
                experimentTree,
                experimentPath);

            // The index drives both PhaseIndex and the phase color, so phase colors follow tree
            // order within each experiment.
            for (int i = 0; i < experimentTree.Children.Count; i++)
            {
                GOSNavigationBarTree phaseTree = experimentTree.Children[i];
                string phaseLabel = phaseTree.Item?.ToString() ?? string.Empty;
                experiment.Children.Add(new ResultsTreeNode(ResultsTreeNodeKind.Phase, phaseLabel, phaseTree.Item, phaseTree, experimentPath + "/" + phaseLabel)
                {
                    PhaseIndex = i,
                    ColorHex = ResultsPhaseColors.HexFor(i, isDark),
                    Severity = HighestSeverity(analysis, (phaseTree.Item as ResultsPhase)?.Label)
                });
            }
            overviewNode.Children.Add(experiment);
        }
        roots.Add(overviewNode);

        // The analysis documents (correlations, plausibility, model comparison) are not part of
        // the engine report: they belong to an Analysis group after the experiments.
        if (overview != null)
        {
            var group = new ResultsTreeNode(ResultsTreeNodeKind.Group, "Analysis", null, null, "Analysis");
            group.Children.Add(new ResultsTreeNode(ResultsTreeNodeKind.Correlations, "Correlations", overview.CorrelationVM, null, "Analysis/Correlations"));
            group.Children.Add(new ResultsTreeNode(ResultsTreeNodeKind.Plausibility, "Plausibility", overview.PlausibilityVM, null, "Analysis/Plausibility"));
            group.Children.Add(new ResultsTreeNode(ResultsTreeNodeKind.Compare, "Compare models", overview.CompareVM, null, "Analysis/Compare models"));
            if (history != null)
                group.Children.Add(HistoryNode(history));
            roots.Add(group);
        }
        else if (history != null)
        {
            // Demo results have no full overview, but the run-history page still belongs in the tree.
            var group = new ResultsTreeNode(ResultsTreeNodeKind.Group, "Analysis", null, null, "Analysis");
            group.Children.Add(HistoryNode(history));
            roots.Add(group);
        }
        return roots;
    }

    /// <summary>Creates the analysis-tree node for the current results' run history.</summary>
    /// <param name="history">The history page that owns the node payload.</param>
    /// <returns>The tree node.</returns>
    private static ResultsTreeNode HistoryNode(ResultsHistoryViewModel history)
        => new(ResultsTreeNodeKind.History, "History", history, null, "Analysis/History");

    /// <summary>The highest severity found for a phase's findings, <c>error</c> over <c>warning</c>.</summary>
    internal static string HighestSeverity(RunAnalysis? analysis, string? phaseLabel)
    {
        // With no analysis or no phase label the node shows no mark.
        if (analysis == null || string.IsNullOrEmpty(phaseLabel))
            return string.Empty;

        System.Collections.Generic.IReadOnlyList<PlausibilityFinding> findings = analysis.ForPhase(phaseLabel);
        // A single error outranks any number of warnings; any other finding counts as a warning.
        if (findings.Any(f => f.Severity == "error"))
            return "error";
        if (findings.Count > 0)
            return "warning";
        return string.Empty;
    }
}
