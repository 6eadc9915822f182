/*
 * Stores the window state as a plain int in one reactive property, starting at zero.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class MainWindowToXML : ToXMLBase
	{
		[Reactive]
		private int windowState;

		public MainWindowToXML() : base(null!)
		{
		}
	}
}
