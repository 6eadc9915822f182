using Avalonia.Controls;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsChartView : UserControlViewModelInterface<ResultsChartViewModel>
{
}
