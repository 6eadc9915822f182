/*
 * Avalonia user control whose constructor loads its XAML layout.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Tools.Crystallography;

public partial class WyckoffPositionsPageView : UserControl
{
    public WyckoffPositionsPageView()
    {
        InitializeComponent();
    }
}
