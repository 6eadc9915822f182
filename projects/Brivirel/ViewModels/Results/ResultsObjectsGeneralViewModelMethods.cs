/*
 * Exposes the list builders as extension methods on view-model collections, forwarding every call
 * to one static services instance shared by all callers.
 */
using BaseLibrary.Text;
using Pelrenia.Results;
using Pelrenia.Results.Text;

namespace Brivirel.ViewModels.Results;

public static class ResultsObjectsGeneralViewModelMethods
{
    private static ResultsObjectsGeneralText resultsObjectsText = new ResultsObjectsGeneralText();
    private static ResultsObjectsGeneralViewModelServices services = new();

    /// <summary>
    /// Defaults are no labels, names shown and no highlighting; the target is cleared and refilled
    /// unless it or the results are null.
    /// </summary>
    public static void CreateViewModelList(
        this ICollection<ResultsObjectsGeneralViewModel> resultsVM,
        IEnumerable<ResultsObjectsGeneral> results,
        ResultLabelInfoModel[] paramLabels = null,
        ResultLabelInfoModel[] propLabels = null,
        ResultLabelInfoModel propLabel = null,
        bool showName = true,
        bool isLabelHighligthing = false) =>
        services.CreateViewModelList(resultsVM, results, paramLabels, propLabels, propLabel, showName, isLabelHighligthing);

    /// <summary>
    /// Highlighting defaults to on here, unlike the general list.
    /// </summary>
    public static void CreatePropertiesViewModelList(
        this ICollection<ResultsObjectsGeneralViewModel> resultsVM,
        ResultsObjectsGeneral results,
        ResultLabelInfoModel[] propLabels,
        bool showName = true,
        bool isLabelHighligthing = true) =>
        services.CreatePropertiesViewModelList(resultsVM, results, propLabels, showName, isLabelHighligthing);
}
