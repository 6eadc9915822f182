namespace Brivirel.ViewModels.Chart;
