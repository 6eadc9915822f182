/*
 * Builds two Avalonia control themes for Button, one for the previous-page button and one for the
 * next-page button. Both are based on the "PipsPagerNavigationButtonTheme" resource, and each sets
 * Content to its own glyph resource. Both methods follow the same path: create a context from the
 * service provider, push the theme as parent, resolve BasedOn, then push a Setter, resolve its
 * value, pop it, add it and pop the theme. Every PushParent on ctx is matched by a PopParent
 * before returning.
 */
using System;
using System.Runtime.CompilerServices;
using global::Avalonia.Markup.Xaml;

namespace CompiledAvaloniaXaml
{
    public partial class CommandBarButtonStyles
    {
        partial class PipsPagerBuilders
        {
            /// <summary>
            /// Returns the finished theme typed as object, so callers must cast it to ControlTheme.
            /// </summary>
            public static object BuildPreviousButtonTheme(global::System.IServiceProvider p)
            {
                var ctx = CreateContext(p);
                var closure = new global::Avalonia.Styling.ControlTheme();
                var parent = closure;
                // The theme stays the current parent on ctx while its own resource lookups are
                // resolved.
                ctx.PushParent(parent);
                parent.TargetType = typeof(global::Avalonia.Controls.Button);
                var __1 = parent;
                var __2 = parent;
                var resource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PipsPagerNavigationButtonTheme");
                // A target property is set only around ProvideValue, then reset to null so it does
                // not carry into later lookups.
                ctx.ProvideTargetProperty = XamlIlHelpers.abn();
                var __3 = resource.ProvideValue(ctx);
                ctx.ProvideTargetProperty = null;
                // A direct cast, so a resource that is not a ControlTheme throws
                // InvalidCastException.
                __2.BasedOn = (global::Avalonia.Styling.ControlTheme)__3;
                var __4 = new global::Avalonia.Styling.Setter();
                var parent1 = __4;
                // The setter becomes the innermost parent while its value is resolved.
                ctx.PushParent(parent1);
                parent1.Property = global::Avalonia.Controls.ContentControl.ContentProperty;
                var __6 = parent1;
                var glyphResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PipsPagerPreviousPageButtonGlyph");
                ctx.ProvideTargetProperty = XamlIlHelpers.abi();
                var __7 = glyphResource.ProvideValue(ctx);
                ctx.ProvideTargetProperty = null;
                __6.Value = __7;
                // Popping the setter first makes the theme the current parent again; the later pop
                // balances the first push.
                ctx.PopParent();
                __1.Add(parent1);
                ctx.PopParent();
                return closure;
            }

            /// <summary>
            /// Same steps as the previous-button builder; only the glyph key differs.
            /// </summary>
            public static object BuildNextButtonTheme(global::System.IServiceProvider p)
            {
                var ctx = CreateContext(p);
                var closure = new global::Avalonia.Styling.ControlTheme();
                var parent = closure;
                ctx.PushParent(parent);
                parent.TargetType = typeof(global::Avalonia.Controls.Button);
                var __9 = parent;
                var __10 = parent;
                var resource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(
                        "PipsPagerNavigationButtonTheme");
                ctx.ProvideTargetProperty = XamlIlHelpers.abn();
                var __11 = resource.ProvideValue(ctx);
                ctx.ProvideTargetProperty = null;
                __10.BasedOn = (global::Avalonia.Styling.ControlTheme)__11;
                var __12 = new global::Avalonia.Styling.Setter();
                var parent1 = __12;
                ctx.PushParent(parent1);
                parent1.Property = global::Avalonia.Controls.ContentControl.ContentProperty;
                var __14 = parent1;
                var glyphResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(
                        "PipsPagerNextPageButtonGlyph");
                ctx.ProvideTargetProperty = XamlIlHelpers.abi();
                var __15 = glyphResource.ProvideValue(ctx);
                ctx.ProvideTargetProperty = null;
                __14.Value = __15;
                ctx.PopParent();
                __9.Add(parent1);
                ctx.PopParent();
                return closure;
            }
        }
    }
}
