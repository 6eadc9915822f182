/*
 * A user control whose code only loads its XAML layout, with no view-model wiring.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;

namespace Brivirel.Views.Results;

public partial class ResultsPropertiesView
	: UserControl
{
	public ResultsPropertiesView()
	{
		InitializeComponent();
	}
}
