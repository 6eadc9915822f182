/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.DiffractogramProcessing
{
	public partial class DenoiseToolView : UserControl
	{
		public DenoiseToolView()
		{
			// Builds the child controls declared in the matching XAML file.
			this.InitializeComponent();
		}
	}
}
