/*
 * Passes the service provider to CreateContext, then returns a new FluentAvalonia symbol icon
 * source set to the checkmark glyph.
 */
using System;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Dialogs;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Controls.Documents;

namespace CompiledAvaloniaXaml
{
    public partial class CommandBarButtonStyles
    {
        private class BrushBuilders2
        {
            /// <summary>
            /// Each call builds a separate instance, returned as object, so no two callers share
            /// one icon source.
            /// </summary>
            public static object BuildCheckmarkIcon(global::System.IServiceProvider prov)
            {
                // Runs before the icon is built; its result is discarded.
                CreateContext(prov);
                return new global::FluentAvalonia.UI.Controls.FASymbolIconSource
                {
                    Symbol = global::FluentAvalonia.UI.Controls.FASymbol.Checkmark
                };
            }
        }
    }
}
