/*
 * Holds editor view settings as reactive properties generated from the private fields below. Most
 * of the booleans start as true, and the fields with no initializer start as false.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class PelreniaEditToXML : ToXMLBase
	{
		[Reactive]
		private bool isWordWrap = true;

		[Reactive]
		private bool isShowLineNumbers = true;

		[Reactive]
		private bool isShowTextSigns = true;

		[Reactive]
		private bool isShowCharts = true;

		[Reactive]
		private bool isShowTerminal;

		[Reactive]
		private bool isAutoAdjustFormat = true;

		/// <summary>
		/// Theme and zoom are kept as raw ints with no range check here, and both start at zero.
		/// </summary>
		[Reactive]
		private int selectedIndexTheme;

		[Reactive]
		private int zoom;

		[Reactive]
		private bool hasBackground;

		[Reactive]
		private bool isShowCodeCompletion = true;

		[Reactive]
		private bool isShowDeclarationTooltip = true;

		[Reactive]
		private bool isShowBlockBackground = true;

		[Reactive]
		private bool isShowBlockGuides = true;

		public PelreniaEditToXML() : base(null!)
		{
		}
	}
}
