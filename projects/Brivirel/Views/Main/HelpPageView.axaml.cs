/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;

namespace Brivirel.Views.Main;

public partial class HelpPageView : UserControl
{
    public HelpPageView()
    {
        // Builds the controls declared in the paired .axaml file.
        InitializeComponent();
    }
}
