/*
 * Turns one results object into display rows. The constructor fixes the text service and three
 * mutually exclusive name flags, then Process fills Parameters from the service's parameter list,
 * relabelled and given units from label models. It copies Properties as they are and builds one
 * child view model per results child, recursively. An empty Parameters or Properties ends up null
 * rather than an empty collection.
 */
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using ReactiveUI;
using Pelrenia.Results;
using Pelrenia.Results.Text;
using Brivirel.ViewModels.Base;
using System.Collections.ObjectModel;

namespace Brivirel.ViewModels.Results;

public class ResultsObjectsGeneralViewModel : ViewModelBase
{
    /// <summary>
    /// Must be a ResultsObjectsGeneralText, because Process casts to that type to call its
    /// string-list methods.
    /// </summary>
    private IResultsText<ResultsObjectsGeneral> resultsObjectsText;

    private ResultsObjectsGeneral Results;
    public string Name
    {
        get
        {
            if (Results is { })
                return Results.Name;
            return string.Empty;
        }
    }
    public ObservableCollection<string[]> Parameters { get; private set; }
    public ObservableCollection<string[]> Properties { get; private set; }
    public ObservableCollection<ResultsObjectsGeneralViewModel> Children { get; private set; }

    public bool ShowNameLabelHighlight { get; set; }
    public bool ShowNameSimple { get; set; }
    public bool ShowLabels { get; set; }
    public bool IsVisible { get => Results is { }; }

    public ResultsObjectsGeneralViewModel(ResultsObjectsGeneral results, ResultLabelInfoModel[] paramLabels, ResultLabelInfoModel[] propLabels, ResultLabelInfoModel propLabel, bool showName, bool isLabelHighlith, IResultsText<ResultsObjectsGeneral> resultsObjectsText = null)
    {
        // An injected service wins; otherwise the locator's registration is used, and any other
        // concrete type is rejected.
        this.resultsObjectsText = resultsObjectsText ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IResultsText<ResultsObjectsGeneral>>() ?? throw new ArgumentNullException(nameof(resultsObjectsText));
        if (this.resultsObjectsText is not ResultsObjectsGeneralText)
            throw new InvalidCastException(nameof(resultsObjectsText));

        this.Results = results;
        // Exactly one flag ends up true: showName with highlighting sets the first, showName alone
        // sets the second, and no name sets ShowLabels.
        this.ShowNameLabelHighlight = showName && isLabelHighlith;
        this.ShowNameSimple = showName && !isLabelHighlith;
        this.ShowLabels = !showName;

        Process(paramLabels, propLabels, propLabel);
    }
    private void Process(ResultLabelInfoModel[] paramLabels, ResultLabelInfoModel[] propLabels, ResultLabelInfoModel propLabel)
    {
        var resultsObjectsText = this.resultsObjectsText as ResultsObjectsGeneralText;
        var parameters = resultsObjectsText?.GetParametersStringList(this.Results);
        if (parameters?.Count > 0)
        {
            Parameters = Parameters ?? [];
            Parameters.Clear();
            for (int i = 0; i < parameters.Count; i++)
            {
                ResultLabelInfoModel resultLabelInfo = null;
                bool newResult = false;
                // The first label whose Identifier equals the parameter's key wins, and a rename
                // counts only when its NewIdentifier is non-empty. A null paramLabels skips the
                // loop, because the null-conditional length comparison is false.
                for (int j = 0; j < paramLabels?.Length; j++)
                {
                    if (parameters[i].Item1 == paramLabels[j].Identifier)
                    {
                        resultLabelInfo = paramLabels[j];
                        newResult = !string.IsNullOrEmpty(resultLabelInfo.NewIdentifier);
                        break;
                    }
                }
                // A given propLabel overrides any match and disables renaming, so the name always
                // comes from the key while propLabel's Unit is still appended.
                if (propLabel is { })
                {
                    newResult = false;
                    resultLabelInfo = propLabel;
                }
                // Without a usable rename, the key passes through the text-casing chain; otherwise
                // NewIdentifier is used as the name.
                var name = resultLabelInfo is null || !newResult ? parameters[i].Item1.FirstLetterToUpper().CamelCaseWithSpace().TextToNumberBetweenSpaces().TextToGreekBetweenSpaces().RemoveSpaceBetweenNumberGreek() : resultLabelInfo.NewIdentifier;
                // Rows whose name and value are both blank are dropped.
                if (!name.IsNullOrWhiteSpace() || !parameters[i].Item2.IsNullOrWhiteSpace())
                    Parameters.Add(new string[2] { name, parameters[i].Item2 + (resultLabelInfo is null || string.IsNullOrEmpty(resultLabelInfo.Unit) ? string.Empty : resultLabelInfo.Unit) });
            }
        }
        else if (Parameters?.Count > 0)
            Parameters.Clear();
        if (Parameters?.Count == 0)
            Parameters = null;

        var properties = resultsObjectsText?.GetPropertiesStringList(this.Results);
        if (properties?.Count > 0)
        {
            Properties = Properties ?? [];
            Properties.Clear();
            for (int i = 0; i < properties.Count; i++)
            {
                Properties.Add(new string[2] { properties[i].Item1, properties[i].Item2 });
            }
        }
        else if (Properties?.Count > 0)
            Properties.Clear();
        if (Properties?.Count == 0)
            Properties = null;

        // Children reuse the same label arrays but always show names without highlighting, and
        // each resolves its own text service from the locator.
        if (this.Results?.Children?.Count > 0)
        {
            Children = Children ?? new ObservableCollection<ResultsObjectsGeneralViewModel>();
            Children.Clear();
            for (int i = 0; i < this.Results.Children.Count; i++)
            {
                Children.Add(new ResultsObjectsGeneralViewModel(this.Results.Children[i], paramLabels, propLabels, propLabel, true, false));
            }
        }
        else if (Children?.Count > 0)
            Children.Clear();
    }
}
