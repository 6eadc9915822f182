/*
 * Code-behind for a user control whose layout is defined in markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class ProcessingStepHeaderView : UserControl
{
    public ProcessingStepHeaderView()
    {
        // Loads the markup, so child controls exist only after this call.
        InitializeComponent();
    }
}
