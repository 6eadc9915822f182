/*
 * Builds view-model lists from results. One method makes one view model per results object; the
 * other makes one per property of a single object, wrapping each property in a synthetic results
 * object that holds its name and value. Both clear the target first and do nothing when the input
 * or the target is null.
 */
using BaseLibrary.Text;
using Pelrenia.Results;
using Pelrenia.Results.Text;

namespace Brivirel.ViewModels.Results;

public class ResultsObjectsGeneralViewModelServices
{
    private ResultsObjectsGeneralText objectsText = new ResultsObjectsGeneralText();

    public void CreateViewModelList(
        ICollection<ResultsObjectsGeneralViewModel> resultsVM,
        IEnumerable<ResultsObjectsGeneral> results,
        ResultLabelInfoModel[] paramLabels,
        ResultLabelInfoModel[] propLabels,
        ResultLabelInfoModel propLabel,
        bool showName,
        bool isLabelHighligthing)
    {
        if (results is null || resultsVM is null) return;

        resultsVM.Clear();
        foreach (var result in results)
        {
            resultsVM.Add(new ResultsObjectsGeneralViewModel(result, paramLabels, propLabels, propLabel, showName, isLabelHighligthing));
        }
    }

    public void CreatePropertiesViewModelList(
        ICollection<ResultsObjectsGeneralViewModel> resultsVM,
        ResultsObjectsGeneral result,
        ResultLabelInfoModel[] propLabels,
        bool showName,
        bool isLabelHighligthing)
    {
        if (result is null || resultsVM is null) return;

        resultsVM.Clear();
        var properties = objectsText?.GetPropertiesStringList(result);
        for (int i = 0; i < properties?.Count; i++)
        {
            ResultLabelInfoModel resultLabelInfo = null;
            // The first label with a matching Identifier is used; a null propLabels leaves every
            // property unlabelled.
            for (int j = 0; j < propLabels?.Length; j++)
            {
                if (properties[i].Item1 == propLabels[j].Identifier)
                {
                    resultLabelInfo = propLabels[j];
                    break;
                }
            }

            var resultObjectsGeneral = new ResultsObjectsGeneral()
            {
                Name = (resultLabelInfo is null || string.IsNullOrEmpty(resultLabelInfo.NewIdentifier)) ? properties[i].Item1.FirstLetterToUpper().CamelCaseWithSpace().TextToNumberBetweenSpaces().TextToGreekBetweenSpaces().RemoveSpaceBetweenNumberGreek() : resultLabelInfo.NewIdentifier
            };
            (resultObjectsGeneral.ParametersOthers ??= new()).Add((0, "", properties[i].Item2));

            // Passing the matched label as propLabel makes Process append its Unit to each listed
            // value; both display flags are fixed to true here.
            var vm = new ResultsObjectsGeneralViewModel(resultObjectsGeneral, null, null, resultLabelInfo, true, true);
            resultsVM.Add(vm);
        }
    }
}
