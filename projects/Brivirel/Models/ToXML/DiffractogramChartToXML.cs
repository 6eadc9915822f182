/*
 * Holds diffractogram chart display flags as reactive properties generated from the private
 * fields; Y zoom, the scroll chart and animation all start on.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class DiffractogramChartToXML : ToXMLBase
	{
		[Reactive]
		private bool isYZoomAuto = true;

		[Reactive]
		private bool showScrollChart = true;

		[Reactive]
		private bool isAnimated = true;

		[Reactive]
		private bool phasesAsArea;

		public DiffractogramChartToXML() : base(null!)
		{
		}
	}
}
