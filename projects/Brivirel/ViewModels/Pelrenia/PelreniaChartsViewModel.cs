/*
 * Chart view model that adds nothing to its diffractogram live-charts base except a fixed
 * diffIndex and constructors that forward their services to it.
 */
using Brivirel.ViewModels.LiveCharts;
using Brivirel.ViewModels.Base;
using BaseLibrary;
using TORRERENChartServices;
using ElmeVex;


namespace Brivirel.ViewModels.Pelrenia;

public class PelreniaChartsViewModel : DiffractogramLiveChartsViewModelBase
{
    protected int diffIndex
    {
        get
        {
            // Always 0; nothing here changes it.
            return 0;
        }
    }
    /// <summary>
    /// Passes null for all five base arguments.
    /// </summary>
    public PelreniaChartsViewModel() : base(null, null, null, null, null) { }
    public PelreniaChartsViewModel(IChartToMain mainToChart, IColorServices? colorServices = null, IChartServices? chartServices = null, IFileServices? ifileServices = null, IDialogService? idialog = null) : base(mainToChart, colorServices, chartServices, ifileServices, idialog) { }

}
