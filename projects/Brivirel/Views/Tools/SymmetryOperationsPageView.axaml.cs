/*
 * Avalonia user control whose constructor only loads the layout declared in its paired markup.
 */
using System.Reactive;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace Brivirel.Views.Tools
{
    public partial class SymmetryOperationsPageView : UserControl
    {
        public SymmetryOperationsPageView()
        {
            // Named controls from the markup stay null until this runs.
            InitializeComponent();
        }
    }
}
