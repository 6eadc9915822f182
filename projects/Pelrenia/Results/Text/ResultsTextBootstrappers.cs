/*
 * Creating an instance registers one object per interface as a constant, so later resolves share
 * these instances; the general text registered here is a different object from the one
 * ResultsMainText keeps.
 */
using BaseLibrary.DependencyInjection;

namespace Pelrenia.Results.Text;

/// <summary>Registers the results texts and services in the application's container.</summary>
public class ResultsTextBootstrappers
{
    public ResultsTextBootstrappers()
    {
        Locator.ConstantContainer.RegisterConstant<IResultsText<ResultsMain>>(new ResultsMainText());
        Locator.ConstantContainer.RegisterConstant<IResultsText<ResultsObjectsGeneral>>(new ResultsObjectsGeneralText());
        Locator.ConstantContainer.RegisterConstant<IResultsServices>(new ResultsServices());
    }
}
