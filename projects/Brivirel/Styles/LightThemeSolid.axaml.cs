using Avalonia.Markup.Xaml;
using BaseLibrary;

namespace Brivirel.Styles
{
    public partial class LightThemeSolid : Avalonia.Styling.Styles, IThemeTransparencyBase, IThemeBase
    {
        public LightThemeSolid()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public char Type => 'L';
        /// <summary>
        /// The solid light variant: the window background is drawn opaque.
        /// </summary>
        public bool Transparency => false;
        public bool isAllTransparent => false;
    }
}
