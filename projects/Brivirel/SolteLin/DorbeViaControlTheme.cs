/*
 * Defines an Avalonia style set whose contents come from XAML.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace SolteLin
{
    public class DorbeViaControlTheme : Styles
    {
        /// <summary>
        /// Construction fills this instance with the styles declared in its XAML.
        /// </summary>
        public DorbeViaControlTheme() => AvaloniaXamlLoader.Load(this);
    }
}
