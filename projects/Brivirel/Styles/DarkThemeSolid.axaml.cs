/*
 * Opaque dark theme style set: the constructor loads its paired XAML markup, and it reports kind
 * 'D' with both transparency flags set to false.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using BaseLibrary;
using System;

namespace Brivirel.Styles
{
    public partial class DarkThemeSolid : Avalonia.Styling.Styles, IThemeTransparencyBase, IThemeBase
    {
        public DarkThemeSolid()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public char Type => 'D';
        public bool Transparency => false;
        public bool isAllTransparent => false;
    }
}
