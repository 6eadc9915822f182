/*
 * Avalonia user control whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Main;

public partial class StatusBarView : UserControl
{
	public StatusBarView()
	{
		InitializeComponent(true);
	}
}
