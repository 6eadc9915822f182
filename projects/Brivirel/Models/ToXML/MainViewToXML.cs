/*
 * Stores the last page as one reactive int, which starts at zero.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class MainViewToXML : ToXMLBase
	{
		[Reactive]
		private int lastPage;

		public MainViewToXML() : base(null!)
		{
		}
	}
}
