/*
 * Avalonia user control whose constructor builds its layout from markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Tools
{
	public partial class ReflectionConditionsPageView : UserControl
	{
		public ReflectionConditionsPageView()
		{
			// Named controls from the markup stay unset until this runs.
			InitializeComponent();
		}
	}
}
