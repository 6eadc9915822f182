using Avalonia.Markup.Xaml;

namespace Brivirel.Styles
{
    public partial class LightTheme : Avalonia.Styling.Styles, BaseLibrary.IThemeBase
    {
        public LightTheme()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// 'L' marks this theme as a light theme to callers that read IThemeBase.Type.
        /// </summary>
        public char Type => 'L';
    }
}
