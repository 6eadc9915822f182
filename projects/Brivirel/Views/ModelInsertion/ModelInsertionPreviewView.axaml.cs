using Avalonia.Controls;

namespace Brivirel.Views.ModelInsertion;

/// <summary>
/// The Pelrenia Model Insert preview. Shows the lines of the model after the insertion and the
/// lines it removes. It can show a warning, lets the user choose the Experimental paragraph that
/// receives the text, and offers to skip the preview next time.
/// </summary>
public partial class ModelInsertionPreviewView : UserControl
{
	/// <summary>
	/// Creates the view and loads its layout.
	/// </summary>
	public ModelInsertionPreviewView() => InitializeComponent();
}
