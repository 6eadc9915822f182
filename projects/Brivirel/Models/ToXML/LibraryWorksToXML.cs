/*
 * Holds one reactive flag for the works library, generated from isPropertiesShow; it starts as
 * true.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class LibraryWorksToXML : ToXMLBase
	{
		[Reactive]
		private bool isPropertiesShow = true;

		public LibraryWorksToXML() : base(null!)
		{
		}
	}
}
