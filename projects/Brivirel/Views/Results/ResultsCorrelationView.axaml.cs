/*
 * Builds two flat grid sources over the view model's Pairs and UndeterminedParameters collections
 * and attaches them to the listPairs and listUndetermined grids once a view model is associated.
 * AssociatedVM calls InitialOperations first, so the fields are filled before they are assigned to
 * the grids. Each source is built at most once and then reused on later associations.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Brivirel.CustomControls;
using Brivirel.Models.Results;
using Brivirel.Services;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

/// <summary>
/// Two-table view on the correlation browser: pairs over the threshold and
/// parameters the data does not determine.  Copy is enabled on both tables
/// through <see cref="TreeDataGridCopy"/>.
/// </summary>
public partial class ResultsCorrelationView : UserControlViewModelInterface<ResultsCorrelationViewModel>
{
    /// <summary>
    /// Both sources stay null until a view model exists, and after that keep pointing at the
    /// collections of the first view model seen.
    /// </summary>
    private FlatTreeDataGridSource<CorrelationPairToShow>? _pairsSource;
    private FlatTreeDataGridSource<CorrelationParameterToShow>? _undeterminedSource;

    public ResultsCorrelationView()
    {
        InitializeComponent();
    }

    protected override void AssociatedVM()
    {
        // Must run before the Source assignments below, or the grids would receive null sources on
        // the first association.
        InitialOperations();

        listPairs.Source = _pairsSource;
        listUndetermined.Source = _undeterminedSource;
    }

    private void InitialOperations()
    {
        // Without a view model, the fields keep their previous values, so the grids get null or
        // the earlier sources.
        if (vm is null)
            return;

        // The ??= assignment means a second association does not rebuild the columns or rebind to
        // a new view model's Pairs.
        _pairsSource ??= new FlatTreeDataGridSource<CorrelationPairToShow>(vm.Pairs)
        {
            Columns =
            {
                new TextColumn<CorrelationPairToShow, string>(
                    TreeDataGridColumnHeaders.Correlations.Parameter1, x => x.Parameter1),
                new TextColumn<CorrelationPairToShow, int>(
                    TreeDataGridColumnHeaders.Correlations.Line1, x => x.Line1),
                new TextColumn<CorrelationPairToShow, string>(
                    TreeDataGridColumnHeaders.Correlations.Parameter2, x => x.Parameter2),
                new TextColumn<CorrelationPairToShow, int>(
                    TreeDataGridColumnHeaders.Correlations.Line2, x => x.Line2),
                new TextColumn<CorrelationPairToShow, string>(
                    TreeDataGridColumnHeaders.Correlations.Rho, x => x.RhoText)
            }
        };

        _undeterminedSource ??= new FlatTreeDataGridSource<CorrelationParameterToShow>(vm.UndeterminedParameters)
        {
            Columns =
            {
                new TextColumn<CorrelationParameterToShow, string>(
                    TreeDataGridColumnHeaders.UndeterminedParameters.Parameter, x => x.Parameter),
                new TextColumn<CorrelationParameterToShow, int>(
                    TreeDataGridColumnHeaders.UndeterminedParameters.Line, x => x.Line),
                new TextColumn<CorrelationParameterToShow, string>(
                    TreeDataGridColumnHeaders.UndeterminedParameters.Value, x => x.ValueText),
                new TextColumn<CorrelationParameterToShow, string>(
                    TreeDataGridColumnHeaders.UndeterminedParameters.Esd, x => x.EsdText)
            }
        };

        // Turning off single selection lets users pick several rows at once in each table.
        _pairsSource.RowSelection!.SingleSelect = false;
        _undeterminedSource.RowSelection!.SingleSelect = false;
    }
}
