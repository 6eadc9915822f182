/*
 * A dark style set whose XAML is loaded on construction and which reports through
 * IThemeTransparencyBase the letter 'D', transparency support and full transparency.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using BaseLibrary;

namespace Brivirel.Styles
{
    /// <summary>
    /// 定义一个全透明的深色风格
    /// </summary>
    public partial class DarkThemeTransparency : Avalonia.Styling.Styles, IThemeTransparencyBase
    {
        /// <summary>
        /// 构造语句
        /// </summary>
        public DarkThemeTransparency()
        {
            // Fills this Styles instance from its paired XAML; without it the theme carries no
            // styles.
            Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// 风格名称
        /// </summary>
        public char Type => 'D';
        /// <summary>
        /// 是否支持透明
        /// </summary>
        public bool Transparency => true;

        public bool isAllTransparent => true;
    }
}
