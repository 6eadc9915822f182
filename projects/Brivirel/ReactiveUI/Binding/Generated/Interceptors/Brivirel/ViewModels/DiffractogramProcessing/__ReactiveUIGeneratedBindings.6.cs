/*
 * Builds observables that report changes to properties of the diffractogram processing view
 * models, and stands in for the WhenAnyValue calls named by each InterceptsLocation attribute.
 * Each internal entry method drops its expression and caller-info arguments and hands only the
 * monitored object, plus any selector, to a private builder, so the observed property is fixed
 * inside the builder. Every builder asks ObservationAffinityChecker for a plugin for the named
 * property, and uses PluginPropertyObservable when one is returned or PropertyObservable when it
 * is not. The Denoise, Background and KStrip builders then follow a stream exposed by the current
 * child tool view model, and the three-property builder merges its streams with CombineLatest. The
 * class holds no fields, so each call builds a fresh chain of observables.
 */
#nullable enable

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Observes the threshold mode of whichever DenoiseToolViewModel currently sits in
        /// obj.Denoise. The outer stream watches the Denoise property, and each tool it yields is
        /// mapped to that tool's ThresholdModeObservable, whose values are passed on. Example: if
        /// Denoise is replaced by tool T2, the usual switch-map behaviour moves the subscription to
        /// T2, and later modes come from T2's stream rather than the old tool's.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode> __WhenAnyValue_000035097B732B49(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

        {
            // This default observer is built before the plugin lookup, whatever that lookup
            // returns, and is handed on only when no plugin is found. Its getter is a static
            // lambda that casts the object back to DiffractogramProcessingViewModel, so it
            // captures nothing, and it must match the property name given next to it.
            var propObs = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(

                obj, """Denoise""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise, beforeChange: false);
            // The lookup uses obj.GetType(), the runtime type, rather than the declared parameter
            // type, so a subclass that has its own registered plugin can change which branch below
            // is taken.
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """Denoise""", 10, false);
            // The plugin branch gets the body of a newly built expression __e => __e.Denoise,
            // together with the same name and getter as the default. Its last argument is true in
            // this builder and the other chained builders, while the single-property builders
            // further down pass false.
            var __signal_0 = __affinity_0 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, """Denoise""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise, beforeChange: false, true)
                : propObs;
            // UniqueSignal is given EqualityComparer<WaveletThresholdMode>.Default, which compares
            // enum values by their underlying number. The null-forgiving operator on __signal_0
            // only quiets the nullable analysis and adds no runtime check.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>(
                new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>(__signal_0!, static __u => __u.ThresholdModeObservable), global::System.Collections.Generic.EqualityComparer<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>.Default
            );
        }

        /// <summary>
        /// The attribute's first argument is the location format version, and the encoded string
        /// ties this method to one exact WhenAnyValue call site. The caller-info parameters are
        /// filled in at that call site but are never read here.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"WgS0bsrjnG7dLKpXoSz+2/CRAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem> __Intercept_WhenAnyValue_00003508FA467BDA(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the monitored object is passed on. property1 and its caller expression are
            // ignored, so editing the lambda at the call site does not change what is observed;
            // the Background path is fixed in the builder.
            return __WhenAnyValue_00003508FA467BDA(objectToMonitor);
        }

        /// <summary>
        /// Same shape as the Denoise builder. The outer stream watches Background, and each
        /// BackgroundToolViewModel it yields is mapped to its MethodChangedStream, whose
        /// BackgroundMethodItem values are passed on. For example, after Background is swapped for
        /// another tool, method changes come from the new tool's stream.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem> __WhenAnyValue_00003508FA467BDA(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

        {
            var propObs = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(

                obj, """Background""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, beforeChange: false);
            // The plugin search runs separately for every call, against the runtime type of obj
            // and the Background name.
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """Background""", 10, false);
            var __signal_0 = __affinity_0 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(__e => __e.Background)).Body, """Background""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, beforeChange: false, true)
                : propObs;
            // EqualityComparer<BackgroundMethodItem>.Default uses that type's own Equals and
            // GetHashCode, so how the items are compared depends on how BackgroundMethodItem
            // defines equality.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(
                new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(__signal_0!, static __u => __u.MethodChangedStream), global::System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>.Default
            );
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"WgS0bsrjnG7dLKpXoSz+2/6UAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem> __Intercept_WhenAnyValue_000035093B537BB5(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // As with the other entry methods, the expression and caller data are dropped; only
            // objectToMonitor reaches the builder.
            return __WhenAnyValue_000035093B537BB5(objectToMonitor);
        }

        /// <summary>
        /// Follows the KStrip tool: watches the KStrip property, then each KStripToolViewModel's
        /// MethodChangedStream, yielding KStripMethodItem values. The pattern is the same as for
        /// Background, and only the property name, the getter and the item type differ.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem> __WhenAnyValue_000035093B537BB5(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

        {
            var propObs = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>(

                obj, """KStrip""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip, beforeChange: false);
            // A plugin found for KStrip affects only the outer property stream. The inner
            // MethodChangedStream is taken from the tool itself in either case.
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """KStrip""", 10, false);
            var __signal_0 = __affinity_0 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>>)(__e => __e.KStrip)).Body, """KStrip""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip, beforeChange: false, true)
                : propObs;
            // The equality filter applies to the KStripMethodItem values passed on after the
            // switch, not to the KStripToolViewModel values of the outer stream.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(
                new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(__signal_0!, static __u => __u.MethodChangedStream), global::System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>.Default
            );
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"WgS0bsrjnG7dLKpXoSz+243JAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000033C54ECCDA13(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards to the IsSelected builder; the expression argument and the caller file and
            // line play no part.
            return __WhenAnyValue_000033C54ECCDA13(objectToMonitor);
        }

        /// <summary>
        /// Single-property case: the chosen observable is returned directly, with no switch-map and
        /// no equality wrapper, so whatever it emits reaches the subscriber unchanged.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000033C54ECCDA13(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel obj)

        {
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """IsSelected""", 10, false);
            // A plugin is preferred when one is registered for IsSelected. Both branches are
            // built with beforeChange set to false, so notifications fire after the change.
            return __affinity_0 is not null
                ? (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel, bool>>)(__e => __e.IsSelected)).Body, """IsSelected""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel)__o).IsSelected, beforeChange: false, false)
                : (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(
                obj, """IsSelected""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel)__o).IsSelected, beforeChange: false);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"WgS0bsrjnG7dLKpXoSz+26fKAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

        internal static global::System.IObservable<string> __Intercept_WhenAnyValue_000033C516030F4A(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel, string>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The entry method is declared as returning IObservable<string>, while the builder
            // returns IObservable<string?>. Nullable annotations do not exist at runtime, so the
            // same object is returned.
            return __WhenAnyValue_000033C516030F4A(objectToMonitor);
        }

        /// <summary>
        /// Builds a stream for FitScript typed string? throughout, including the getter lambda and
        /// the expression cast. Subscribers should therefore expect null values.
        /// </summary>
        private static global::System.IObservable<string?> __WhenAnyValue_000033C516030F4A(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel obj)

        {
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """FitScript""", 10, false);
            // Like IsSelected, the plugin branch passes false as its last argument, and the result
            // is returned without further wrapping.
            return __affinity_0 is not null
                ? (global::System.IObservable<string?>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel, string?>>)(__e => __e.FitScript)).Body, """FitScript""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel)__o).FitScript, beforeChange: false, false)
                : (global::System.IObservable<string?>)new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(
                obj, """FitScript""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingFileViewModel)__o).FitScript, beforeChange: false);
        }

        /// <summary>
        /// This entry method takes three property expressions and a selector. Only the selector is
        /// used; the expressions serve the call site's signature.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"Gl699KvVcJNzN7UETa9HmJ8gAABJbnN0cnVtZW50YWxUb29sVmlld01vZGVsLmNz")]

        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFE84AEE7BACF7(this global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem>> property1, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>> property2, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem>> property3, global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem, global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem, bool> selector, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property3))] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The selector is passed through unchanged, and the three expressions and their
            // caller-expression strings are dropped. The builder itself decides which three
            // properties are combined, and in what order.
            return __WhenAnyValue_7FFFE84AEE7BACF7(objectToMonitor, selector);
        }

        /// <summary>
        /// Builds one stream each for SelectedMonochromator, SelectedSample and SelectedGeometry,
        /// in that order, matching the selector's parameter order. Each property has its own plugin
        /// lookup, so a plugin can apply to one property and not to the others.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_7FFFE84AEE7BACF7(global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel obj, global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem, global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem, bool> selector)

        {
            // The default observer for the monochromator is created with beforeChange set to false,
            // like the plugin branch below.
            var propObs1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem>(

                obj, """SelectedMonochromator""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedMonochromator, beforeChange: false);
            // This is the first of three independent lookups. __affinity_0, __affinity_1 and
            // __affinity_2 each belong to one property and are not shared.
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """SelectedMonochromator""", 10, false);
            var stream1 = __affinity_0 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.MonochromatorItem>>)(__e => __e.SelectedMonochromator)).Body, """SelectedMonochromator""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedMonochromator, beforeChange: false, true)
                : propObs1;
            // Default observer for SelectedSample, built in the same way as propObs1 and used only
            // if __affinity_1 is null.
            var propObs2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>(

                obj, """SelectedSample""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedSample, beforeChange: false);
            var __affinity_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """SelectedSample""", 10, false);
            var stream2 = __affinity_1 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>(__affinity_1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>>)(__e => __e.SelectedSample)).Body, """SelectedSample""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedSample, beforeChange: false, true)
                : propObs2;
            // Default observer for SelectedGeometry; it is chosen as stream3 only when no plugin
            // is found for that name.
            var propObs3 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem>(

                obj, """SelectedGeometry""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedGeometry, beforeChange: false);
            var __affinity_2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """SelectedGeometry""", 10, false);
            var stream3 = __affinity_2 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem>(__affinity_2, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.GeometryTypeItem>>)(__e => __e.SelectedGeometry)).Body, """SelectedGeometry""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedGeometry, beforeChange: false, true)
                : propObs3;
            // CombineLatest calls the selector with the latest value from each stream once all
            // three have emitted, then again on every later change. Example: after monochromator
            // M, sample S and geometry G, a change of geometry to H yields selector(M, S, H).
            return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(
                stream1,
                stream2,
                stream3,
                selector);
        }

        /// <summary>
        /// Three InterceptsLocation attributes send three separate SelectedSample call sites to
        /// this one method. Each call still builds its own observable, because nothing is cached
        /// between calls.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"Gl699KvVcJNzN7UETa9HmC0iAABJbnN0cnVtZW50YWxUb29sVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"Gl699KvVcJNzN7UETa9HmKMnAABJbnN0cnVtZW50YWxUb29sVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"Gl699KvVcJNzN7UETa9HmLooAABJbnN0cnVtZW50YWxUb29sVmlld01vZGVsLmNz")]

        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem> __Intercept_WhenAnyValue_7FFFE84AF0BBECDF(this global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // All three redirected call sites arrive here with only their monitored object. Their
            // differing caller file and line values are ignored.
            return __WhenAnyValue_7FFFE84AF0BBECDF(objectToMonitor);
        }

        /// <summary>
        /// Watches SelectedSample alone. Unlike stream2 in the three-property builder, the plugin
        /// branch here passes false as its last argument, and the stream is returned without
        /// CombineLatest.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem> __WhenAnyValue_7FFFE84AF0BBECDF(global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel obj)

        {
            var __affinity_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), """SelectedSample""", 10, false);
            return __affinity_0 is not null
                ? (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>(__affinity_0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>>)(__e => __e.SelectedSample)).Body, """SelectedSample""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedSample, beforeChange: false, false)
                : (global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>)new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SampleTypeItem>(
                obj, """SelectedSample""", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).SelectedSample, beforeChange: false);
        }
    }
}
