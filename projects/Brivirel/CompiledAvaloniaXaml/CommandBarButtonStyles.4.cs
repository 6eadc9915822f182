/*
 * Each of the two static factories builds a XAML context from the service provider, then returns a
 * new immutable brush of the same transparent white.
 */
using System;
using System.Collections.Immutable;

namespace CompiledAvaloniaXaml
{
    public partial class CommandBarButtonStyles
    {
        partial class BrushBuilders2
        {
            /* <SolidColorBrush Color="#00FFFFFF" /> */
            public static object CreateWhiteBrush(System.IServiceProvider serviceProvider)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(serviceProvider);
                // 16777215u is 0x00FFFFFF in ARGB: alpha 0 with full red, green and blue, so
                // nothing visible is painted.
                return new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215u);
            }

            /* <SolidColorBrush Color="#00FFFFFF" /> */
            public static object CreateWhiteBrushSecond(System.IServiceProvider serviceProvider)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(serviceProvider);
                // Each call allocates a new brush with the same color as the first factory.
                return new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215u);
            }
        }
    }
}
