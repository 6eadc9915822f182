/*
 * Constructing this class runs three registration steps in order, and only the business step has
 * code: it gives new chart-business and reflection-series-converter instances to the locator's
 * constant container.
 */
using SolteLin;
using BaseLibrary.DependencyInjection;
using Brivirel.ViewModels.LiveCharts;

namespace Brivirel.ViewModels.Diffractogram;

public class VMDiffractogramBootstrappers
{

    public VMDiffractogramBootstrappers()
    {
        ServiceLocator();
        BusinessLocator();
        ViewModelLocator();
    }

    private void ServiceLocator()
    {

    }

    private void BusinessLocator()
    {
        // Both instances are built with null constructor arguments and registered under their
        // interface types.
        Locator.ConstantContainer.RegisterConstant<IGOSChartsBusiness>
            (
                new TORRERENChartsBusiness(null, null)
            );

        Locator.ConstantContainer.RegisterConstant<IReflectionSeriesConverter>
            (
                new ReflectionSeriesConverter(null)
            );
    }

    private void ViewModelLocator()
    {

    }


}
