/*
 * Two factory methods each build a resource context from the given service provider and return a
 * new immutable solid color brush with the same packed color.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Controls;
namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class CommandBarButtonStyles
    {
        partial class BrushBuilders
        {
            public static object BuildWhiteBrush(global::System.IServiceProvider P_0)
            {
                XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __context = CreateContext(P_0);
                // The uint is read as ARGB, so 16777215 (0x00FFFFFF) gives red, green and blue at
                // 255 with alpha 0.
                return new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush((uint)(16777215u));
            }
            public static object BuildWhiteBrushSecond(global::System.IServiceProvider P_0)
            {
                XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __context = CreateContext(P_0);
                // Each call returns a new brush instance with the same color as BuildWhiteBrush.
                return new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush((uint)(16777215u));
            }
        }
    }
}
