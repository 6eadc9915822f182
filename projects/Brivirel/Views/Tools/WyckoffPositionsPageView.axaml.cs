/*
 * Avalonia user control whose constructor loads its paired XAML markup when created.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Tools;

public partial class WyckoffPositionsPageView : UserControl
{
    public WyckoffPositionsPageView()
    {
        InitializeComponent(loadXaml: true);
    }
}
