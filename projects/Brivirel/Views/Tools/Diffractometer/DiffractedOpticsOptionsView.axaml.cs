/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Tools.Diffractometer;

public partial class DiffractedOpticsOptionsView : UserControl
{
    public DiffractedOpticsOptionsView()
    {
        // Without this call the control renders empty.
        InitializeComponent();
    }
}
