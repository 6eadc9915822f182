/*
 * Holds error-log pane flags as reactive properties: word wrap and auto show start on, while pin
 * starts off.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class PelreniaLogErrorToXML : ToXMLBase
	{
		[Reactive]
		private bool isLogErrorWordWrap = true;

		[Reactive]
		private bool isLogErrorPin;

		[Reactive]
		private bool isAutoShow = true;

		public PelreniaLogErrorToXML() : base(null!)
		{
		}
	}
}
