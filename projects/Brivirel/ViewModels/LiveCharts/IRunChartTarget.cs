/*
 * Declares a chart target that defers updates, takes chart data, refreshes live asynchronously,
 * then ends deferral and flushes.
 */
using Brivirel.Models.Basic;
using Pelrenia;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.LiveCharts{
	public interface IRunChartTarget{
		void BeginDeferUpdate();
		Task SetData(PelreniaChartData data);
		Task UpdateChartLiveAsync();
		void EndDeferUpdateAndFlush();
	}
}
