/*
 * A dark style set loaded from XAML that supports transparency but reports that not everything is
 * transparent, unlike the fully transparent dark variant.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using BaseLibrary;

using Avalonia.Media;
using Avalonia.Styling;
namespace Brivirel.Styles
{
    /// <summary>
    /// 定义一个支持透明、内容面板不透明的深色风格
    /// </summary>
    public partial class DarkThemeTransparencyOnlyPanel : Avalonia.Styling.Styles, IThemeTransparencyBase
    {
        /// <summary>
        /// 构造语句
        /// </summary>
        public DarkThemeTransparencyOnlyPanel()
        {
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

        /// <summary>
        /// False is the only value separating this theme from DarkThemeTransparency, which shares
        /// the same Type and Transparency.
        /// </summary>
        public bool isAllTransparent => false;
    }

}
