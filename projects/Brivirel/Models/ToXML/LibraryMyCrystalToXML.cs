/*
 * Holds one reactive flag for the crystal library view, generated from isPropertiesShow; it starts
 * as true.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class LibraryMyCrystalToXML : ToXMLBase
	{
		[Reactive]
		private bool isPropertiesShow = true;

		public LibraryMyCrystalToXML() : base(null!)
		{
		}
	}
}
