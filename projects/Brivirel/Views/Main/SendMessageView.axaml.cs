/*
 * Avalonia user control whose content is loaded from its paired XAML markup in the constructor.
 */
using Avalonia.Controls;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

public partial class SendMessageView : UserControl
{
	public SendMessageView()
	{
		InitializeComponent();
	}
}
