/*
 * Builds the observable streams behind WhenAnyValue calls on DiffractogramProcessingViewModel.
 * Each public method carries InterceptsLocation, so the call site named in its attribute data is
 * routed to it, and it passes only the monitored view model on to a private builder. Each builder
 * makes one observable per property. It looks up a plugin for the object's runtime type and the
 * property name, and uses a PluginPropertyObservable when one is found and a plain
 * PropertyObservable when none is. Nested paths such as Background.SelectedMethodItem map each
 * parent value to its child through SwitchMapSignal and wrap the result in UniqueSignal. Calls
 * that watch several properties end in CombineLatest, which merges the per-property streams into
 * one value.
 */
#nullable enable
#pragma warning disable
using System.Linq.Expressions;
using ReactiveUI.Binding;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Primitives.Reactive;
using System;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.Binding.Reactive.Fallback;
using ReactiveUI.Primitives.Reactive.Advanced;
using System.Collections.Generic;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Chart;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Watches three values: Curves.IsAnomalousXScaled, Background.SelectedMethodTitle and
        /// Background.SelectedModeTitle. It combines them with CombineLatest and hands each
        /// combination to the caller's selector. The selector's parameters follow that order. For
        /// example, with values true, "A" and "B" the selector is called as selector(true, "A",
        /// "B"), and whatever bool it returns is emitted.
        /// </summary>
        private static System.IObservable<bool> __WhenAnyValue_00003509C4E2D278(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, System.Func<bool, string, string, bool> selector)
        {
            // Fallback source for the Curves property. It reads the value by casting the untyped
            // owner back to DiffractogramProcessingViewModel, so the getter only works on that
            // type or a subclass of it.
            var obs_00003509C4E2D278_0 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(obj, "Curves", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false);
            // The lookup uses the object's runtime type, not the declared type, so a subclass
            // instance can get a different plugin than the base class would. A null obj cannot get
            // past this line, because GetType on a null reference throws NullReferenceException.
            var plugin_00003509C4E2D278_0 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Curves", 10, false);
            System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel> fetch1_00003509C4E2D278;
            // The choice is made once, when the stream is built. A plugin that appears later is
            // not picked up by an observable that already exists.
            if (plugin_00003509C4E2D278_0 != null)
            {
                // The plugin path also gets the member expression body __e.Curves, the property
                // name and the same cast getter. It passes the two trailing flags false and true,
                // while the fallback constructor takes only one flag.
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(plugin_00003509C4E2D278_0, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>>)(__e => __e.Curves)).Body, "Curves", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false, true);
                fetch1_00003509C4E2D278 = k;
            }
            else
            {
                // No plugin was found, so the PropertyObservable made above becomes the Curves
                // source.
                var k = obs_00003509C4E2D278_0;
                fetch1_00003509C4E2D278 = k;
            }

            // From here on, the Curves stream is typed as IObservable of ChartSeriesViewModel,
            // whichever of the two branches produced it.
            var curves_typed_00003509C4E2D278 = fetch1_00003509C4E2D278;
            // SwitchMapSignal takes each ChartSeriesViewModel that Curves emits and applies the
            // selector to reach its IsAnomalousXScaled. UniqueSignal then compares the resulting
            // bools with EqualityComparer<bool>.Default.
            var obs1_00003509C4E2D278 = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>(curves_typed_00003509C4E2D278, curves => curves.IsAnomalousXScaled), System.Collections.Generic.EqualityComparer<bool>.Default);
            // The Background chain for SelectedMethodTitle is built on its own. It repeats the
            // same plugin lookup and fallback that were done for Curves.
            var obs_00003509C4E2D278_1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(obj, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var plugin_00003509C4E2D278_1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Background", 10, false);
            System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel> fetch1_00003509C4E2D278_0;
            if (plugin_00003509C4E2D278_1 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(plugin_00003509C4E2D278_1, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(__e => __e.Background)).Body, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true);
                fetch1_00003509C4E2D278_0 = k;
            }
            else
            {
                var k = obs_00003509C4E2D278_1;
                fetch1_00003509C4E2D278_0 = k;
            }

            var background_typed_00003509C4E2D278 = fetch1_00003509C4E2D278_0;
            // Maps each BackgroundToolViewModel to its SelectedMethodTitle. UniqueSignal compares
            // the titles with the default string comparer, which is ordinal and case-sensitive, so
            // "Linear" and "linear" count as different values.
            var obs2_00003509C4E2D278 = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<string>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, string>(background_typed_00003509C4E2D278, background => background.SelectedMethodTitle), System.Collections.Generic.EqualityComparer<string>.Default);
            // A second, separate Background source is built for SelectedModeTitle instead of
            // reusing the one above. As a result, the two title streams each have their own
            // observable over Background.
            var obs_00003509C4E2D278_2 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(obj, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var plugin_00003509C4E2D278_2 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Background", 10, false);
            System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel> fetch1_00003509C4E2D278_1;
            if (plugin_00003509C4E2D278_2 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(plugin_00003509C4E2D278_2, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(__e => __e.Background)).Body, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true);
                fetch1_00003509C4E2D278_1 = k;
            }
            else
            {
                var k = obs_00003509C4E2D278_2;
                fetch1_00003509C4E2D278_1 = k;
            }

            var background_typed_00003509C4E2D278_1 = fetch1_00003509C4E2D278_1;
            // Maps each BackgroundToolViewModel to its SelectedModeTitle and compares the titles
            // with the same default string comparer.
            var obs3_00003509C4E2D278 = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<string>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, string>(background_typed_00003509C4E2D278_1, background => background.SelectedModeTitle), System.Collections.Generic.EqualityComparer<string>.Default);
            // The argument order fixes the selector's parameter order: first the anomalous-scaling
            // flag, then the method title, then the mode title. Swapping any two of these streams
            // would silently swap the selector's inputs.
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest<bool, string, string, bool>(obs1_00003509C4E2D278, obs2_00003509C4E2D278, obs3_00003509C4E2D278, selector);
        }

        /// <summary>
        /// Target of one intercepted five-property WhenAnyValue call. The five expressions and the
        /// caller-info arguments are never read. The properties actually observed are the ones
        /// fixed in the private builder, so the call site's lambdas and that builder must list the
        /// same properties in the same order.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"WgS0bsrjnG7dLKpXoSz+27veAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<bool, bool, bool, bool, bool>> __Intercept_WhenAnyValue_00003509BB8EF7D9(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property2, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property3, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property4, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property5, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property4")] string property4Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property5")] string property5Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only objectToMonitor is passed on. Property names, file path and line number take no
            // part in building the stream.
            return __WhenAnyValue_00003509BB8EF7D9(objectToMonitor);
        }
        /// <summary>
        /// Observes five bool flags directly on the view model, with no nested path:
        /// DenoiseExpanded, BackgroundExpanded, KStripExpanded, PeakDetectionExpanded and
        /// ProfileFitExpanded. Each flag gets its own plugin lookup and fallback, built the same
        /// way as in the method above. None of these streams is wrapped in SwitchMapSignal or
        /// UniqueSignal.
        /// </summary>
        private static System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<bool, bool, bool, bool, bool>> __WhenAnyValue_00003509BB8EF7D9(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            // Unlike the nested-path sources above, these bool sources pass true as the
            // PropertyObservable flag.
            var obs_00003509BB8EF7D9_0 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "DenoiseExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).DenoiseExpanded, true);
            var plugin_00003509BB8EF7D9_0 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "DenoiseExpanded", 10, false);
            System.IObservable<bool> fetch1_00003509BB8EF7D9;
            if (plugin_00003509BB8EF7D9_0 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_00003509BB8EF7D9_0, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.DenoiseExpanded)).Body, "DenoiseExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).DenoiseExpanded, false, true);
                fetch1_00003509BB8EF7D9 = k;
            }
            else
            {
                var k = obs_00003509BB8EF7D9_0;
                fetch1_00003509BB8EF7D9 = k;
            }

            // For a direct property, the chosen source is used as it is, with no mapping step
            // after it.
            var obs1_00003509BB8EF7D9 = fetch1_00003509BB8EF7D9;
            // The BackgroundExpanded source follows the same pattern as DenoiseExpanded, keyed on
            // its own property name for the plugin lookup.
            var obs_00003509BB8EF7D9_1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "BackgroundExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).BackgroundExpanded, true);
            var plugin_00003509BB8EF7D9_1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "BackgroundExpanded", 10, false);
            System.IObservable<bool> fetch1_00003509BB8EF7D9_0;
            if (plugin_00003509BB8EF7D9_1 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_00003509BB8EF7D9_1, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.BackgroundExpanded)).Body, "BackgroundExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).BackgroundExpanded, false, true);
                fetch1_00003509BB8EF7D9_0 = k;
            }
            else
            {
                var k = obs_00003509BB8EF7D9_1;
                fetch1_00003509BB8EF7D9_0 = k;
            }

            var obs2_00003509BB8EF7D9 = fetch1_00003509BB8EF7D9_0;
            var obs_00003509BB8EF7D9_2 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "KStripExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStripExpanded, true);
            var plugin_00003509BB8EF7D9_2 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "KStripExpanded", 10, false);
            System.IObservable<bool> fetch1_00003509BB8EF7D9_1;
            if (plugin_00003509BB8EF7D9_2 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_00003509BB8EF7D9_2, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.KStripExpanded)).Body, "KStripExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStripExpanded, false, true);
                fetch1_00003509BB8EF7D9_1 = k;
            }
            else
            {
                var k = obs_00003509BB8EF7D9_2;
                fetch1_00003509BB8EF7D9_1 = k;
            }

            var obs3_00003509BB8EF7D9 = fetch1_00003509BB8EF7D9_1;
            var obs_00003509BB8EF7D9_3 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "PeakDetectionExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetectionExpanded, true);
            var plugin_00003509BB8EF7D9_3 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PeakDetectionExpanded", 10, false);
            System.IObservable<bool> fetch1_00003509BB8EF7D9_2;
            if (plugin_00003509BB8EF7D9_3 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_00003509BB8EF7D9_3, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.PeakDetectionExpanded)).Body, "PeakDetectionExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetectionExpanded, false, true);
                fetch1_00003509BB8EF7D9_2 = k;
            }
            else
            {
                var k = obs_00003509BB8EF7D9_3;
                fetch1_00003509BB8EF7D9_2 = k;
            }

            var obs4_00003509BB8EF7D9 = fetch1_00003509BB8EF7D9_2;
            // ProfileFitExpanded is the fifth and last flag, and it ends up in the last slot of
            // PropertyValues.
            var obs_00003509BB8EF7D9_4 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "ProfileFitExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).ProfileFitExpanded, true);
            var plugin_00003509BB8EF7D9_4 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "ProfileFitExpanded", 10, false);
            System.IObservable<bool> fetch1_00003509BB8EF7D9_3;
            if (plugin_00003509BB8EF7D9_4 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_00003509BB8EF7D9_4, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.ProfileFitExpanded)).Body, "ProfileFitExpanded", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).ProfileFitExpanded, false, true);
                fetch1_00003509BB8EF7D9_3 = k;
            }
            else
            {
                var k = obs_00003509BB8EF7D9_4;
                fetch1_00003509BB8EF7D9_3 = k;
            }

            var obs5_00003509BB8EF7D9 = fetch1_00003509BB8EF7D9_3;
            // Each emission packs the latest five flags in position order. p1 is DenoiseExpanded,
            // p2 is BackgroundExpanded, p3 is KStripExpanded, p4 is PeakDetectionExpanded and p5
            // is ProfileFitExpanded. For example, if only KStripExpanded is true, the emitted
            // value is PropertyValues(false, false, true, false, false).
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest<bool, bool, bool, bool, bool, ReactiveUI.Binding.Reactive.PropertyValues<bool, bool, bool, bool, bool>>(obs1_00003509BB8EF7D9, obs2_00003509BB8EF7D9, obs3_00003509BB8EF7D9, obs4_00003509BB8EF7D9, obs5_00003509BB8EF7D9, (p1, p2, p3, p4, p5) => new ReactiveUI.Binding.Reactive.PropertyValues<bool, bool, bool, bool, bool>(p1, p2, p3, p4, p5));
        }

        /// <summary>
        /// Target of an intercepted single-property WhenAnyValue call whose result is a
        /// CustomFunctionItem. The expression argument is not read, so the property path observed
        /// is the one fixed in the builder.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"WgS0bsrjnG7dLKpXoSz+295+AQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem> __Intercept_WhenAnyValue_000035097B89E990(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the monitored view model is passed on to the builder.
            return __WhenAnyValue_000035097B89E990(objectToMonitor);
        }
        /// <summary>
        /// Follows Background, then its SelectedMethodItem. The stream is a single mapped value
        /// with no CombineLatest step.
        /// </summary>
        private static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem> __WhenAnyValue_000035097B89E990(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            // The Background source here is independent of the ones built in the three-value
            // method above.
            var obs_000035097B89E990_0 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(obj, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var plugin_000035097B89E990_0 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Background", 10, false);
            System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel> fetch1_000035097B89E990;
            if (plugin_000035097B89E990_0 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(plugin_000035097B89E990_0, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(__e => __e.Background)).Body, "Background", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true);
                fetch1_000035097B89E990 = k;
            }
            else
            {
                var k = obs_000035097B89E990_0;
                fetch1_000035097B89E990 = k;
            }

            var background_typed_000035097B89E990 = fetch1_000035097B89E990;
            // Duplicates are judged with the default comparer for CustomFunctionItem. That means
            // reference equality unless the type overrides Equals, so a new instance with the same
            // contents still counts as a different value.
            var obs1_000035097B89E990 = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>(background_typed_000035097B89E990, background => background.SelectedMethodItem), System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>.Default);
            return obs1_000035097B89E990;
        }

        /// <summary>
        /// Target of an intercepted single-property WhenAnyValue call that yields a
        /// PeakDetectionMethodItem. The expression and caller-info arguments are not read.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"WgS0bsrjnG7dLKpXoSz+22qEAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem> __Intercept_WhenAnyValue_00003509C522BCB4(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Passes only the monitored view model to the builder.
            return __WhenAnyValue_00003509C522BCB4(objectToMonitor);
        }
        /// <summary>
        /// Follows PeakDetection, then its SelectedMethodItem. It has the same shape as the
        /// Background.SelectedMethodItem builder, but starts from the PeakDetection property.
        /// </summary>
        private static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem> __WhenAnyValue_00003509C522BCB4(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var obs_00003509C522BCB4_0 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>(obj, "PeakDetection", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection, false);
            var plugin_00003509C522BCB4_0 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PeakDetection", 10, false);
            System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel> fetch1_00003509C522BCB4;
            if (plugin_00003509C522BCB4_0 != null)
            {
                var k = new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>(plugin_00003509C522BCB4_0, obj, ((System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>>)(__e => __e.PeakDetection)).Body, "PeakDetection", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection, false, true);
                fetch1_00003509C522BCB4 = k;
            }
            else
            {
                var k = obs_00003509C522BCB4_0;
                fetch1_00003509C522BCB4 = k;
            }

            var detection_typed_00003509C522BCB4 = fetch1_00003509C522BCB4;
            // Maps each PeakDetectionToolViewModel to its SelectedMethodItem. UniqueSignal
            // compares these items with the default comparer for PeakDetectionMethodItem.
            var obs1_00003509C522BCB4 = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>(detection_typed_00003509C522BCB4, detection => detection.SelectedMethodItem), System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>.Default);
            return obs1_00003509C522BCB4;
        }

        /// <summary>
        /// Target of an intercepted single-property WhenAnyValue call that yields a
        /// DenoiseMethodItem. As with the other interceptors, the expression and caller-info
        /// arguments are not read.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"WgS0bsrjnG7dLKpXoSz+2/+MAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem> __Intercept_WhenAnyValue_000035092934D7BB(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only objectToMonitor is forwarded, and the stream is built by the helper with the
            // matching suffix.
            return __WhenAnyValue_000035092934D7BB(objectToMonitor);
        }
    }
}
