/*
 * Code-behind for an Avalonia user control whose visual content is declared in its paired XAML
 * markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace Brivirel.Views.Library
{
    public partial class FlyoutReflectionsToPelreniaView : UserControl
    {
        public FlyoutReflectionsToPelreniaView()
        {
            // Loads the XAML-defined content into this control.
            InitializeComponent();
        }
    }
}
