/*
 * Avalonia user control whose content is defined in its paired markup.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace Brivirel.Views.Tools.Diffractometer
{
	public partial class ScanOptionsView : UserControl
	{
		public ScanOptionsView()
		{
			// Loads the markup-declared controls; without this the view stays empty.
			InitializeComponent();
		}
	}
}
