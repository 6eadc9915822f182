using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Main;

/// <summary>
/// A status strip that reports the AI agent's activity and offers to open the
/// work it changed.
/// </summary>
public partial class AgentActivityView : UserControl
{
	public AgentActivityView()
	{
		// Loads the markup; named controls such as tbAgentNotice stay null until this runs.
		InitializeComponent();
	}
}
