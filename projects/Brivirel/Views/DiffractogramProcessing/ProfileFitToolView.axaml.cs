/*
 * Avalonia user control whose constructor only loads its markup-defined layout via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class ProfileFitToolView : UserControl
{
    public ProfileFitToolView()
    {
        InitializeComponent();
    }
}
