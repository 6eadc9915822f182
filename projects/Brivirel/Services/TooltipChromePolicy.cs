using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;

namespace Brivirel.Services
{
    /// <summary>
    /// Declares (and applies) the per-platform tooltip surface contract.
    /// Windows and macOS keep the native semi-transparent tooltip chrome;
    /// other platforms request an opaque surface.
    /// </summary>
    public static class TooltipChromePolicy
    {
        /// <summary>
        /// Opaque chrome style slot (avares:// URI).
        /// </summary>
        public const string OpaqueStylesSource = "avares://Brivirel/Styles/TooltipOpaque.axaml";

        /// <summary>
        /// Embedded UI font family used by the font options.
        /// </summary>
        public const string EmbeddedFontFamily = "fonts:Inter#Inter";

        /// <summary>
        /// True iff the platform is neither Windows nor macOS.
        /// </summary>
        public static bool NeedsOpaqueChrome(bool isWindows, bool isMacOS)
        {
            return !isWindows && !isMacOS;
        }

        /// <summary>
        /// <see cref="NeedsOpaqueChrome(bool,bool)"/> resolved for the
        /// platform this build targets.
        /// </summary>
        public static bool NeedsOpaqueChrome() =>
            NeedsOpaqueChrome(isWindows: OperatingSystem.IsWindows(), isMacOS: OperatingSystem.IsMacOS());

        /// <summary>
        /// Adds or removes the opaque chrome style slot idempotently, never
        /// duplicating it across repeated applies.
        /// Only the opaque include is ever added or removed; styles that do
        /// not carry the opaque URI are never touched.
        /// </summary>
        /// <param name="styles">The application styles collection to edit.</param>
        /// <param name="opaque">True to ensure the opaque slot exists; false to ensure it does not.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="styles"/> is null.
        /// </exception>
        public static void Apply(Avalonia.Styling.Styles styles, bool opaque)
        {
            ArgumentNullException.ThrowIfNull(styles);

            // The include is found by its URI, not by reference, so one added elsewhere with the
            // same source also counts and is never added twice.
            StyleInclude? opaqueInclude = styles
                .OfType<StyleInclude>()
                .FirstOrDefault(IsOpaqueStyles);

            if (opaque && opaqueInclude is null)
            {
                // The absolute avares URI needs no base URI.
                styles.Add(new StyleInclude(baseUri: null)
                {
                    Source = new Uri(OpaqueStylesSource)
                });
                return;
            }

            if (!opaque && opaqueInclude is not null)
            {
                styles.Remove(opaqueInclude);
            }
        }

        /// <summary>
        /// <see cref="FontManagerOptions"/> for <c>BuildAvaloniaApp</c>. The
        /// embedded UI font is always registered as a fallback; the opaque
        /// line also makes it the default family.
        /// </summary>
        /// <param name="opaque">The resolved <see cref="NeedsOpaqueChrome()"/> value.</param>
        public static FontManagerOptions FontOptions(bool opaque)
        {
            return new FontManagerOptions
            {
                DefaultFamilyName = opaque ? EmbeddedFontFamily : null,
                FontFallbacks = new List<FontFallback>
                {
                    new FontFallback
                    {
                        FontFamily = new FontFamily(EmbeddedFontFamily)
                    }
                }
            };
        }

        private static bool IsOpaqueStyles(StyleInclude include)
        {
            Uri? source = include.Source;
            return source is not null
                && string.Equals(source.OriginalString, OpaqueStylesSource, StringComparison.OrdinalIgnoreCase);
        }
    }
}
