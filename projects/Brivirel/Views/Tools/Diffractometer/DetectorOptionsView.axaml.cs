/*
 * Avalonia user control whose constructor does nothing but call InitializeComponent.
 */
namespace Brivirel.Views.Tools.Diffractometer;

using Avalonia.Controls;

public partial class DetectorOptionsView : UserControl
{
	public DetectorOptionsView()
	{
		this.InitializeComponent();
	}
}
