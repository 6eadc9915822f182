/*
 * Once a view model is attached, this code builds three flat grid sources over the view model's
 * variables, restraints and phase summaries, and hands them to the three grids on the view. All
 * three are built in one pass and kept in fields. The variables source is checked first and acts
 * as the marker that the pass already ran. Columns read row properties through lambdas, so each
 * grid shows its collection as it stands.
 */
using System.Linq;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using Brivirel.CustomControls;
using Brivirel.Models.Basic;
using Brivirel.Services;
using Brivirel.ViewModels.Results;
using Pelrenia.Math.Nodes;
using Brivirel.Models.Results;

namespace Brivirel.Views.Results;

/// <summary>
/// results main view
/// </summary>
public partial class ResultsMainView : UserControlViewModelInterface<ResultsMainViewModel>
{
    /// <summary>
    /// creates the exemplary constructor
    /// </summary>
	public ResultsMainView()
	{
		InitializeComponent(true);
	}

    /// <summary>
    /// builds the list sources and assigns them to the tree data grids
    /// </summary>
    protected override void AssociatedVM()
    {
        // Must run before the assignments below, which only read the fields it fills.
        InitialOperations();
        
        // If the view model was still null on the first pass, all three sources are null here and
        // each grid gets a null source.
        this.listVariables.Source = Source;
        this.listRestraints.Source = RestraintsSource;
        this.listPhases.Source = PhasesSource;
        
    }

    /// <summary>
    /// Null until InitialOperations succeeds. Being non-null also means the restraints and phase
    /// sources were built in the same pass.
    /// </summary>
    private FlatTreeDataGridSource<ResultsVariable> Source = null; //!< source for variables tree
    private FlatTreeDataGridSource<RestraintResultsToShow> RestraintsSource = null; //!< source for restraints tree
    private FlatTreeDataGridSource<PhaseSummaryToShow> PhasesSource = null; //!< source for phase summaries tree

    /// <summary>
    /// initial operations for source list
    /// </summary>
    private void InitialOperations()
    {
        // With Source already built, the old sources are kept, so the grids stay on the
        // collections of the first view model seen. With no view model, nothing is built and a
        // later call can try again.
        if (Source != null || vm == null)
            return;

        // The source wraps vm.Variables itself rather than a snapshot, so rows come from that
        // collection.
        Source = new FlatTreeDataGridSource<ResultsVariable>(vm.Variables);
        Source.Columns.Add(new TextColumn<ResultsVariable,  string>(TreeDataGridColumnHeaders.Variables.Identifier, x => x.DisplayIdentifier));
        Source.Columns.Add(new TextColumn<ResultsVariable,  NumberESD>(TreeDataGridColumnHeaders.Variables.Value, x => x.Value));
        Source.Columns.Add(new TextColumn<ResultsVariable,  int>(TreeDataGridColumnHeaders.Variables.Line, x => x.Line));
        Source.Columns.Add(new TextColumn<ResultsVariable, string>(TreeDataGridColumnHeaders.Variables.Equation, x => x.Attribution));
        // The last argument turns a row into text, "yes" when Fit is true and "no" otherwise,
        // alongside the checkbox template. The false passed to FuncDataTemplate turns off control
        // recycling for this template.
        Source.Columns.Add(new CopyableTemplateColumn<ResultsVariable>
                        (TreeDataGridColumnHeaders.Variables.Fitted, new FuncDataTemplate<ResultsVariable>(
                            (_, _) =>
                            {
                                // Disabled so the checkbox only shows Fit and the user cannot
                                // toggle it.
                                var checkBox = new CheckBox { IsEnabled = false };
                                // IsChecked follows the cell's DataContext. While that is null or
                                // not a ResultsVariable, the selector yields null, and the Where
                                // drops it, so the checkbox keeps its last state instead of being
                                // cleared.
                                checkBox.Bind
                                (
                                     CheckBox.IsCheckedProperty, 
                                     checkBox.GetObservable(DataContextProperty)
                                       .Select(dc => (dc as ResultsVariable)?.Fit)
                                       .Where(fit => fit != null)
                                );
                                return checkBox;
                            },
                    false), 
                (ResultsVariable row) => row.Fit ? "yes" : "no"));
        
        // Allows many rows to be selected at once. The anchor is set to the first row, index 0,
        // for range selection.
        Source.RowSelection!.SingleSelect = false;
        Source.RowSelection!.AnchorIndex = 0;
        
        // Built in a local and stored in the field only after all columns are added.
        FlatTreeDataGridSource<RestraintResultsToShow> source = new FlatTreeDataGridSource<RestraintResultsToShow>(vm.Restraints);
        
        // The flag column is drawn by SeverityColumn from each row's Level. The other columns take
        // already formatted text.
        source.Columns.Add(SeverityColumn.Create<RestraintResultsToShow>(
            TreeDataGridColumnHeaders.Restraints.Flag,
            x => x.Level));
        // others as plain text columns
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Label, x => x.LabelText));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, int>(TreeDataGridColumnHeaders.Restraints.Line, x => x.Line));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Value, x => x.ValueText));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Target, x => x.TargetText));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Sigma, x => x.SigmaText));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Residual, x => x.ResidualText));
        source.Columns.Add(new TextColumn<RestraintResultsToShow, string>(TreeDataGridColumnHeaders.Restraints.Contribution, x => x.ContributionText));
        this.RestraintsSource = source;
        
        // The phase summaries grid follows the same pattern: a Level flag first, then one text
        // column per formatted property.
        FlatTreeDataGridSource<PhaseSummaryToShow> source2 = new FlatTreeDataGridSource<PhaseSummaryToShow>(vm.PhaseSummaries);
        source2.Columns.Add(SeverityColumn.Create<PhaseSummaryToShow>(
            TreeDataGridColumnHeaders.PhaseSummary.Flag,
            x => x.Level));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Experimental, x => x.Experimental));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Phase, x => x.Phase));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Amount, x => x.AmountText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.RBragg, x => x.RBraggText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.RF, x => x.RFText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Gii, x => x.GiiText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.GiiCorrected, x => x.GiiCorrectedText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Size, x => x.SizeText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Strain, x => x.StrainText));
        // The cell lengths a, b, c and the angles alpha, beta and gamma come as separate text
        // columns, with volume last.
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.A, x => x.AText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.B, x => x.BText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.C, x => x.CText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Alpha, x => x.AlphaText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Beta, x => x.BetaText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Gamma, x => x.GammaText));
        source2.Columns.Add(new TextColumn<PhaseSummaryToShow, string>(TreeDataGridColumnHeaders.PhaseSummary.Volume, x => x.VolumeText));
        // Only after this assignment are all three sources ready for AssociatedVM to hand to the
        // grids.
        this.PhasesSource = source2;
    }
}
