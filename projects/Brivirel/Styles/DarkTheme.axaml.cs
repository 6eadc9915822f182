/*
 * Dark theme style set whose constructor loads its paired XAML markup into itself and reports
 * theme kind 'D'.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using System;

namespace Brivirel.Styles
{
    public partial class DarkTheme : Avalonia.Styling.Styles, BaseLibrary.IThemeBase
    {
        public DarkTheme()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public char Type => 'D';
    }
}
