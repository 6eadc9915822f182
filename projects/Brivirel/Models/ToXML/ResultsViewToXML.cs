/*
 * Holds whether the fit chart is open and its height as reactive properties; the chart starts open
 * at a height of 240.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class ResultsViewToXML : ToXMLBase
	{
		[Reactive]
		private bool isFitChartOpen = true;

		[Reactive]
		private double fitChartHeight = 240;

		public ResultsViewToXML() : base(null!)
		{
		}
	}
}
