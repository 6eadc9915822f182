/*
 * A user control with no logic of its own beyond loading its layout.
 */
using Avalonia.Controls;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class InstrumentalToolView : UserControl
{
    public InstrumentalToolView()
    {
        // Builds the controls declared in the paired markup.
        InitializeComponent();
    }
}
