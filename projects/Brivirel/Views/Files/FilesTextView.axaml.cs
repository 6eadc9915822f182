/*
 * Avalonia user control whose constructor only loads its XAML-declared layout.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Files;

public partial class FilesTextView : UserControl
{
    public FilesTextView()
    {
        InitializeComponent();
    }
}
