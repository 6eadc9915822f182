/*
 * Builds Avalonia resource dictionaries for several controls, with one Populate and Create pair
 * for each avares resource file named in its context. Each Populate method wraps the caller's
 * dictionary in a XamlIlContext and pushes it as the current parent. It then adds plain values
 * such as sizes, thicknesses, corner radii and glyph strings directly, and registers entries keyed
 * by a control type or by a name as deferred factories that point at static builder methods.
 * Finally it pops the parent and completes the name scope. Each Create method allocates an empty
 * ResourceDictionary and passes it to the matching Populate, so the pair shares all of its logic.
 * No state is kept between calls, because every call builds a fresh context.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Metadata;
using Avalonia.Platform;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Markup.Xaml.Styling;
using System.Runtime.CompilerServices;
using Avalonia.Animation.Animators;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
namespace CompiledAvaloniaXaml
{
    public partial class CommandBarButtonStyles
    {
        /// <summary>
        /// Fills rootInstance with one deferred entry keyed by the PathIcon type. Its builder is
        /// not run here; the dictionary keeps a factory that produces the value when the key is
        /// first looked up. The method is unsafe because it takes the address of a static builder
        /// method as a function pointer. rootInstance must not be null, because the AddDeferred
        /// call casts it directly and dereferences it.
        /// </summary>
        public static unsafe void PopulatePathIconStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context is built from the service provider isp, a one-element array holding the
            // nested singleton, and the avares URI of the resource file this dictionary comes
            // from.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.PathIconStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/PathIcon.axaml");
            // RootObject and IntermediateRoot both point at the dictionary being filled. Anything
            // resolved through this context, including the deferred builders that capture it,
            // therefore sees the caller's dictionary as its root.
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            // __rootInstance and __resources are aliases of the caller's object, not copies, so
            // every add below lands in the dictionary the caller passed in.
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The push has to come before any entry is added so lookups made through the context
            // during this phase find this dictionary as the parent. The PopParent below must
            // balance it.
            __context.PushParent(__resources);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.PathIcon), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PathIconBuilders.Build_1), __context)
            );
            // Popping restores the context's parent stack to the state it had before the push. It
            // runs only after every entry is registered.
            __context.PopParent();
            // A name scope is attached only when the root is also a StyledElement. Otherwise the
            // scope is only completed on the next step.
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                // Attaching the context's name scope to the root makes names registered during
                // population findable from that element.
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completing the name scope closes it to further registrations, so this has to stay
            // the last step of population.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Allocates a fresh dictionary for every call and delegates all filling to
        /// PopulatePathIconStyles. Use the Populate method instead to fill a dictionary the caller
        /// already owns.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreatePathIconStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulatePathIconStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Fills rootInstance with 20 plain values followed by 5 deferred entries: four named
        /// themes for the navigation buttons and items, and one entry keyed by the PipsPager type.
        /// </summary>
        public static unsafe void PopulatePipsPagerStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // This has the same context shape as the other Populate methods, but its URI names the
            // PipsPager resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.PipsPagerStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/PipsPagerStyles.axaml");
            // Setting both roots before pushing the parent ensures the deferred factories created
            // below capture a context that already knows its root.
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The dictionary becomes the current parent for the whole block of adds that follows.
            __context.PushParent(__resources);
            // The as-cast returns null only when rootInstance is null. In that case the capacity
            // step is skipped, while the later AddDeferred casts would still dereference it.
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // Reserves room for exactly the entries added below: 20 Add calls plus 5
                // AddDeferred calls gives 25. This avoids repeated growth during the fill. A stale
                // count changes only allocation, not which entries end up present.
                __resources1.EnsureCapacity(__resources1.Count + 25);
            }
            // Under the IDictionary contract, Add rejects a key that is already present, so
            // calling this method twice on one dictionary fails at the first duplicate. The
            // horizontal button size is 12 wide by 24 tall and the vertical size swaps the two
            // numbers to 24 by 12. The selected and normal glyphs use the same string and differ
            // only in font size, 8.0 versus 5.0. The pressed scale of 0.875 shrinks the 24-unit
            // navigation button to 21 units.
            ;
            (__resources as IDictionary<object, object>)?.Add("PipsPagerButtonWidth", 20.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerButtonHeight", 12.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerHorizontalOrientationButtonWidth", 12.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerHorizontalOrientationButtonHeight", 24.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerVerticalOrientationButtonWidth", 24.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerVerticalOrientationButtonHeight", 12.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerButtonBorderThickness", new global::Avalonia.Thickness(1.0, 1.0, 1.0, 1.0));
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNavigationButtonBorderThickness", new global::Avalonia.Thickness(1.0, 1.0, 1.0, 1.0));
            (__resources as IDictionary<object, object>)?.Add("PipsPagerSelectedGlyph", "\uEA3B");
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNormalGlyph", "\uEA3B");
            (__resources as IDictionary<object, object>)?.Add("PipsPagerPreviousPageButtonGlyph", "\uEDDB");
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNextPageButtonGlyph", "\uEDDC");
            (__resources as IDictionary<object, object>)?.Add("HorizontalPipsPagerPreviousPageButtonGlyph", "\uEDD9");
            (__resources as IDictionary<object, object>)?.Add("HorizontalPipsPagerNextPageButtonGlyph", "\uEDDA");
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNavigationButtonHeight", 24.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNavigationButtonWidth", 24.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNavigationButtonFontSize", 17.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerSelectedGlyphFontSize", 8.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNormalGlyphFontSize", 5.0);
            (__resources as IDictionary<object, object>)?.Add("PipsPagerNavigationButtonScalePressed", 0.875);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("PipsPagerNavigationButtonTheme", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PipsPagerBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("PipsPagerPreviousButtonTheme", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PipsPagerBuilders.BuildPreviousButtonTheme), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("PipsPagerNextButtonTheme", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PipsPagerBuilders.BuildNextButtonTheme), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("PipsPagerItemTheme", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PipsPagerBuilders.Build_5), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.PipsPager), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PipsPagerBuilders.Build_7), __context)
            );
            // The pop happens only after all five factories are registered. Each factory already
            // holds __context, so it can still run after this method returns.
            __context.PopParent();
            // The pattern test also binds the root as __localRoot__0 for the scope assignment
            // inside the branch.
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                // The scope set here is the same object the context filled during population.
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completion runs whether or not the branch above attached the scope.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Returns a new PipsPager dictionary on each call. Two calls yield independent
        /// dictionaries with their own deferred factories and contexts.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreatePipsPagerStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            // All 25 entries come from PopulatePipsPagerStyles. This wrapper adds nothing of its
            // own.
            PopulatePipsPagerStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Registers a single deferred entry keyed by the PopupRoot type. There are no plain
        /// values, so no capacity is reserved first.
        /// </summary>
        public static unsafe void PopulatePopupRootStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The URI here names the PopupRoot resource file. The singleton in the array belongs
            // to the PopupRootStyles nested type.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.PopupRootStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/PopupRootStyles.axaml");
            // Both root properties refer to the caller's dictionary, as in the other Populate
            // methods.
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The push brackets the one AddDeferred call below.
            __context.PushParent(__resources);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.Primitives.PopupRoot), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.PopupRootBuilders.Build_1), __context)
            );
            // Popping here leaves the parent stack balanced for this method's single push.
            __context.PopParent();
            // The name scope is attached only if the dictionary root also derives from
            // StyledElement.
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Closes the scope once the one entry is in place.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Builds an empty ResourceDictionary and hands it to PopulatePopupRootStyles.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreatePopupRootStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulatePopupRootStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Adds three numeric layout values and one deferred entry keyed by the ProgressBar type.
        /// </summary>
        public static unsafe void PopulateProgressBarStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context for the progress bar dictionary, tied to its own resource URI.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.ProgressBarStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/ProgressBarStyles.axaml");
            // The root is recorded before any entry is added.
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The dictionary is parent while its four entries are added.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // Three Add calls plus one AddDeferred call gives the 4 reserved here.
                __resources1.EnsureCapacity(__resources1.Count + 4);
            }
            // ProgressBarTrackCornerRadius is 0.5 on every corner, which is half of
            // ProgressBarTrackHeight (1.0), so the track ends are fully rounded. Changing one of
            // these values without the other loses that. The minimum height of 3.0 is larger than
            // the track height.
            ;
            (__resources as IDictionary<object, object>)?.Add("ProgressBarMinHeight", 3.0);
            (__resources as IDictionary<object, object>)?.Add("ProgressBarTrackHeight", 1.0);
            (__resources as IDictionary<object, object>)?.Add("ProgressBarTrackCornerRadius", new global::Avalonia.CornerRadius(0.5, 0.5, 0.5, 0.5));
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.ProgressBar), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ProgressBarBuilders.Build_1), __context)
            );
            // Popping after the deferred ProgressBar entry balances the push above.
            __context.PopParent();
            // This branch is skipped for a root that is not a StyledElement.
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completion follows the optional scope assignment.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Each call produces a new progress bar dictionary filled by PopulateProgressBarStyles.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateProgressBarStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateProgressBarStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Adds one numeric value and one deferred entry keyed by the RadioButton type.
        /// </summary>
        public static unsafe void PopulateRadioButtonStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context is tied to the RadioButton resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.RadioButtonStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/RadioButtonStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // Pushed before both adds so they run with this dictionary as parent.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // One Add plus one AddDeferred gives the count of 2.
                __resources1.EnsureCapacity(__resources1.Count + 2);
            }
            // RadioButtonMinWidth is stored as a double, 120.0, not as an int.
            ;
            (__resources as IDictionary<object, object>)?.Add("RadioButtonMinWidth", 120.0);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.RadioButton), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.RadioButtonBuilders.Build_1), __context)
            );
            // Popped once both entries exist.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Closes the scope.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Wraps PopulateRadioButtonStyles around a newly allocated dictionary.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateRadioButtonStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateRadioButtonStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Registers two deferred entries, keyed by the RefreshContainer type and the
        /// RefreshVisualizer type, with no plain values.
        /// </summary>
        public static unsafe void PopulateRefreshControlStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the refresh control resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.RefreshControlStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/RefreshControlStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The push precedes both registrations.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // Reserves 2 slots, one for each of the two AddDeferred calls below.
                __resources1.EnsureCapacity(__resources1.Count + 2);
            }
            ;
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.RefreshContainer), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.RefreshControlBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.RefreshVisualizer), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.RefreshControlBuilders.Build_3), __context)
            );
            // The pop follows the second registration.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completes the scope last.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Returns a separate refresh control dictionary for each call.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateRefreshControlStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateRefreshControlStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Registers two deferred entries: one keyed by the RepeatButton type and one under the
        /// string key TransparentRepeatButton. A Type key and a string key are distinct keys, so
        /// both can live in the same dictionary.
        /// </summary>
        public static unsafe void PopulateRepeatButtonStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the repeat button resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.RepeatButtonStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/RepeatButtonStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The dictionary is parent for both deferred registrations.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // Two AddDeferred calls and no plain values give the reservation of 2.
                __resources1.EnsureCapacity(__resources1.Count + 2);
            }
            ;
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.RepeatButton), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.RepeatButtonBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("TransparentRepeatButton", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.RepeatButtonBuilders.Build_3), __context)
            );
            // The pop balances the push after both entries are in.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completion is the final step.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Allocates a fresh dictionary and fills it through PopulateRepeatButtonStyles.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateRepeatButtonStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateRepeatButtonStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Adds 11 plain layout values and 7 deferred entries. The deferred entries are named scale
        /// transforms, a converter, thumb, page and line button entries, and one entry keyed by the
        /// ScrollBar type.
        /// </summary>
        public static unsafe void PopulateScrollBarStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the scroll bar resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.ScrollBarStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/ScrollBarStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // Pushed before the 18 entries below.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // 11 Add calls plus 7 AddDeferred calls gives 18.
                __resources1.EnsureCapacity(__resources1.Count + 18);
            }
            // ScrollBarCornerRadius2x is 6 on each corner, exactly twice ScrollBarCornerRadius
            // (3), so the two values must change together. The thumb minimum sizes mirror each
            // other: vertical is 30 tall by 8 wide, and horizontal is 30 wide by 8 tall.
            // ScrollBarMargin is a uniform 1-unit Thickness.
            ;
            (__resources as IDictionary<object, object>)?.Add("ScrollBarThumbOffset", 2.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarSize", 12.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarMargin", new global::Avalonia.Thickness(1.0, 1.0, 1.0, 1.0));
            (__resources as IDictionary<object, object>)?.Add("ScrollBarVerticalThumbMinHeight", 30.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarVerticalThumbMinWidth", 8.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarHorizontalThumbMinWidth", 30.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarHorizontalThumbMinHeight", 8.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarThumbStrokeThickness", 1.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarButtonArrowIconFontSize", 16.0);
            (__resources as IDictionary<object, object>)?.Add("ScrollBarCornerRadius", new global::Avalonia.CornerRadius(3.0, 3.0, 3.0, 3.0));
            (__resources as IDictionary<object, object>)?.Add("ScrollBarCornerRadius2x", new global::Avalonia.CornerRadius(6.0, 6.0, 6.0, 6.0));
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("VerticalSmallScrollThumbScaleTransform", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("HorizontalSmallScrollThumbScaleTransform", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_2), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("TopLeftCornerRadiusToDoubleConv", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_3), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("ScrollBarThumb", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_4), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("ScrollBarPageButton", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_6), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("ScrollBarLineButton", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_8), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.Primitives.ScrollBar), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollBarBuilders.Build_10), __context)
            );
            // The pop comes only after the type-keyed ScrollBar entry, the last of the 7 deferred
            // entries.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Closes the scope for the scroll bar dictionary.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Creates and returns a newly populated scroll bar dictionary.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateScrollBarStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateScrollBarStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Registers a single deferred entry keyed by the ScrollViewer type. With no plain values
        /// there is no capacity step.
        /// </summary>
        public static unsafe void PopulateScrollViewerStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the scroll viewer resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.ScrollViewerStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/ScrollViewerStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The push brackets the one registration.
            __context.PushParent(__resources);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.ScrollViewer), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.ScrollViewerBuilders.Build_1), __context)
            );
            // Popped right after the single entry.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completes the scope.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Wraps PopulateScrollViewerStyles around a new dictionary.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateScrollViewerStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateScrollViewerStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Adds 13 plain values and two deferred entries: SliderThumbStyle by name and one keyed by
        /// the Slider type.
        /// </summary>
        public static unsafe void PopulateSliderStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the slider resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.SliderStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/SliderStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // The dictionary is parent for all 15 entries.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // 13 Add calls plus 2 AddDeferred calls gives 15.
                __resources1.EnsureCapacity(__resources1.Count + 15);
            }
            // The pre-content and post-content margins are GridLength values of 14 in Pixel units,
            // so they are fixed sizes rather than star or auto sizing. The thumb is 18 by 18 in
            // both orientations and the inner thumb is 12 by 12. SliderTopHeaderMargin sets only
            // the bottom edge, to 4.
            ;
            (__resources as IDictionary<object, object>)?.Add("SliderTopHeaderMargin", new global::Avalonia.Thickness(0.0, 0.0, 0.0, 4.0));
            (__resources as IDictionary<object, object>)?.Add("SliderTrackCornerRadius", new global::Avalonia.CornerRadius(2.0, 2.0, 2.0, 2.0));
            (__resources as IDictionary<object, object>)?.Add("SliderThumbCornerRadius", new global::Avalonia.CornerRadius(10.0, 10.0, 10.0, 10.0));
            (__resources as IDictionary<object, object>)?.Add("SliderPreContentMargin", new global::Avalonia.Controls.GridLength(14.0, global::Avalonia.Controls.GridUnitType.Pixel));
            (__resources as IDictionary<object, object>)?.Add("SliderPostContentMargin", new global::Avalonia.Controls.GridLength(14.0, global::Avalonia.Controls.GridUnitType.Pixel));
            (__resources as IDictionary<object, object>)?.Add("SliderInnerThumbHeight", 12.0);
            (__resources as IDictionary<object, object>)?.Add("SliderHorizontalHeight", 32.0);
            (__resources as IDictionary<object, object>)?.Add("SliderVerticalWidth", 32.0);
            (__resources as IDictionary<object, object>)?.Add("SliderHorizontalThumbWidth", 18.0);
            (__resources as IDictionary<object, object>)?.Add("SliderHorizontalThumbHeight", 18.0);
            (__resources as IDictionary<object, object>)?.Add("SliderVerticalThumbWidth", 18.0);
            (__resources as IDictionary<object, object>)?.Add("SliderVerticalThumbHeight", 18.0);
            (__resources as IDictionary<object, object>)?.Add("SliderInnerThumbWidth", 12.0);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("SliderThumbStyle", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SliderBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.Slider), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SliderBuilders.Build_3), __context)
            );
            // The pop follows the Slider type entry.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // Completion closes the slider dictionary's scope.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Returns a new slider dictionary for each call.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateSliderStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            PopulateSliderStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
        /// <summary>
        /// Adds four sizes and five deferred entries: three named border multipliers, a named
        /// component entry and one entry keyed by the SplitButton type.
        /// </summary>
        public static unsafe void PopulateSplitButtonStyles(IServiceProvider isp, Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context points at the split button resource file.
            var __context = new XamlIlContext.Context<Avalonia.Controls.ResourceDictionary>(isp, new object[] {
                        CommandBarButtonStyles.SplitButtonStyles.Singleton 
                    }
                    , "avares://FluentAvalonia/Styling/ControlThemes/BasicControls/SplitButtonStyles.axaml");
            __context.RootObject = rootInstance;
            __context.IntermediateRoot = rootInstance;
            var __rootInstance = rootInstance;
            var __resources = rootInstance;
            // Pushed before the nine entries.
            __context.PushParent(__resources);
            var __resources1 = (__resources as global::Avalonia.Controls.ResourceDictionary);
            if (__resources1 != null)
            {
                // 4 Add calls plus 5 AddDeferred calls gives 9.
                __resources1.EnsureCapacity(__resources1.Count + 9);
            }
            // The primary button size, secondary button size and minimum height are all 32.0, and
            // the separator width is 1.0.
            ;
            (__resources as IDictionary<object, object>)?.Add("SplitButtonPrimaryButtonSize", 32.0);
            (__resources as IDictionary<object, object>)?.Add("SplitButtonSecondaryButtonSize", 32.0);
            (__resources as IDictionary<object, object>)?.Add("SplitButtonSeparatorWidth", 1.0);
            (__resources as IDictionary<object, object>)?.Add("SplitButtonMinHeight", 32.0);
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("PrimaryButtonBorderMultiplier", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SplitButtonBuilders.Build_1), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("SecondaryButtonBorderMultiplier", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SplitButtonBuilders.Build_2), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("SeparatorBorderMultiplier", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SplitButtonBuilders.Build_3), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred("FluentSplitButtonComponent", XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SplitButtonBuilders.Build_4), __context)
            );
            ((Avalonia.Controls.ResourceDictionary)__resources).AddDeferred(typeof(global::Avalonia.Controls.SplitButton), XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<IServiceProvider, object>)(&CommandBarButtonStyles.SplitButtonBuilders.Build_6), __context)
            );
            // The pop comes after the last deferred entry, the one keyed by the SplitButton type.
            __context.PopParent();
            if (__rootInstance is global::Avalonia.StyledElement __localRoot__0)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(__localRoot__0, __context.AvaloniaNameScope);
            }
            // The final step closes the scope.
            ;__context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Allocates an empty dictionary and fills it through PopulateSplitButtonStyles.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary CreateSplitButtonStyles(IServiceProvider isp)
        {
            var __rootInstance = new Avalonia.Controls.ResourceDictionary();
            // Every entry in the returned dictionary comes from this single call.
            PopulateSplitButtonStyles(isp, __rootInstance);
            return (Avalonia.Controls.ResourceDictionary)__rootInstance;
        }
    }
}
