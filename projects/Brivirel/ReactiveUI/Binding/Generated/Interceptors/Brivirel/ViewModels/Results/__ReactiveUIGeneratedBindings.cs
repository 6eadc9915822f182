/*
 * Turns WhenAnyValue calls on several results view models into observables that watch one fixed
 * property, or a fixed pair of properties. Each interceptor method is tied to one call site by its
 * InterceptsLocation attribute and hands the monitored object to a private helper with the same
 * hex suffix. Each helper asks ObservationAffinityChecker whether a plugin claims the property on
 * the object's runtime type. With no plugin it returns a PropertyObservable that reads the
 * property through a typed getter; otherwise it returns a PluginPropertyObservable built from the
 * plugin, the member expression and the same getter. The two-property helper builds one such
 * source per property and joins them with CombineLatestSignal into PropertyValues pairs.
 */
#pragma warning disable
#nullable enable
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Builds a bool stream for ShowAxesFrame on its own. The paired ShowAxesFrame/AxesMaxAbs
        /// helper below does not call this method; it repeats the same lookup inline.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000038101A99CEB1(global::Brivirel.ViewModels.Results.Results3DImageViewModel obj)
        {
            // The lookup uses obj.GetType() rather than the declared Results3DImageViewModel type,
            // so an instance of a subclass is checked as that subclass. The lookup runs once, when
            // the helper is called, before any subscriber exists.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowAxesFrame", 10, false);
            // A null result means no plugin claimed ShowAxesFrame for this type. The helper then
            // falls back to the plain property observable.
            if (sourcePlugin is null)
            {
                // The getter receives object and casts it back to Results3DImageViewModel, so
                // passing it any other type throws InvalidCastException. The "ShowAxesFrame"
                // string and the getter name the same property; keep them in step if the property
                // is renamed.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "ShowAxesFrame", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).ShowAxesFrame, true);
            }

            // The typed cast makes the lambda an expression tree, so its Body is the member access
            // on ShowAxesFrame; only that Body reaches the plugin. The string name and the
            // compiled getter are passed alongside it.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, bool>>)(__e => __e.ShowAxesFrame)).Body, "ShowAxesFrame", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).ShowAxesFrame, false, false);
        }
        
        /// <summary>
        /// Same shape as the ShowAxesFrame helper, applied to IsParametersOpen on
        /// Results3DImageViewModel and yielding a bool stream.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000380FCC3CBCDC(global::Brivirel.ViewModels.Results.Results3DImageViewModel obj)
        {
            // The plugin check is keyed by the runtime type and the property name
            // "IsParametersOpen". The other arguments are the same constants every helper here
            // passes.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsParametersOpen", 10, false);
            if (sourcePlugin is null)
            {
                // Fallback path: the getter casts the object back to Results3DImageViewModel to
                // read IsParametersOpen. The final true matches the single-property helpers'
                // PropertyObservable calls.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsParametersOpen", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).IsParametersOpen, true);
            }

            // Plugin path: the plugin receives the member-access body of __e =>
            // __e.IsParametersOpen together with the name and getter, and both trailing flags are
            // false.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, bool>>)(__e => __e.IsParametersOpen)).Body, "IsParametersOpen", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).IsParametersOpen, false, false);
        }

        /// <summary>
        /// The attribute's first argument is its version parameter, and the encoded string
        /// identifies the single call site redirected here. Each interceptor in this class carries
        /// its own distinct string.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"HXfdL5Kz26OPHGtaLK+/EuglAABSZXN1bHRzM0RJbWFnZVZpZXdNb2RlbC5TY2VuZTNELmNz")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>> __Intercept_WhenAnyValue_00003810266C81B5(
            this global::Brivirel.ViewModels.Results.Results3DImageViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, bool>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, double>> property2,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only objectToMonitor is forwarded. The expression, caller-expression and caller-info
            // parameters exist so the signature lines up with the intercepted WhenAnyValue
            // overload, while the properties actually watched are fixed inside the helper.
            return __WhenAnyValue_00003810266C81B5(objectToMonitor);
        }
        
        /// <summary>
        /// Watches ShowAxesFrame and AxesMaxAbs together. Each property gets its own source, chosen
        /// independently by plugin lookup, and the two sources are merged into
        /// PropertyValues&lt;bool, double&gt;.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>> __WhenAnyValue_00003810266C81B5(global::Brivirel.ViewModels.Results.Results3DImageViewModel obj)
        {
            // p1 is built before the plugin lookup and becomes source1 only when that lookup
            // returns null.
            var p1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "ShowAxesFrame", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).ShowAxesFrame, true);
            // Same ShowAxesFrame lookup as the standalone helper, repeated here because this
            // method builds its sources inline.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowAxesFrame", 10, false);
            // The plugin branch passes true as its last argument, where the single-property
            // helpers pass false. Keep that difference when editing either form.
            global::System.IObservable<bool> source1 = sourcePlugin is null ? p1 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, bool>>)(__e => __e.ShowAxesFrame)).Body, "ShowAxesFrame", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).ShowAxesFrame, false, true);
            // p2 reads AxesMaxAbs as a double through the same cast-back getter pattern used for
            // p1.
            var p2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "AxesMaxAbs", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).AxesMaxAbs, true);
            // The lookup for AxesMaxAbs is separate from the one for ShowAxesFrame. One property
            // can therefore go through a plugin while the other uses the plain observable.
            var sourcePlugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "AxesMaxAbs", 10, false);
            // Mirrors the construction of source1 for the double property, including the trailing
            // true.
            global::System.IObservable<double> source2 = sourcePlugin2 is null ? p2 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(sourcePlugin2, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Results3DImageViewModel, double>>)(__e => __e.AxesMaxAbs)).Body, "AxesMaxAbs", __o => ((global::Brivirel.ViewModels.Results.Results3DImageViewModel)__o).AxesMaxAbs, false, true);
            // The static selector's p1 and p2 are the values emitted by the two sources, not the
            // locals above. For example, ShowAxesFrame true with AxesMaxAbs 2.5 yields
            // PropertyValues(true, 2.5).
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, double, global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>>(source1, source2, static (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>(p1, p2));
        }
        
        /// <summary>
        /// Three interceptors here target ResultsBondsViewModel, each watching a different bool
        /// property through its own call-site string and helper. This one watches HasBondSelection.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"06XevjorgQXJk9vFfRU+bAcyAABSZXN1bHRzQm9uZHNWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000002E6EA9BA927(
            this global::Brivirel.ViewModels.Results.ResultsBondsViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards only the view model; which property is watched is decided by the helper the
            // suffix names.
            return __WhenAnyValue_000002E6EA9BA927(objectToMonitor);
        }
        
        /// <summary>
        /// Returns a single bool stream for HasBondSelection, with no combining step.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000002E6EA9BA927(global::Brivirel.ViewModels.Results.ResultsBondsViewModel obj)
        {
            // The plugin check for HasBondSelection runs against the runtime type of the bonds
            // view model.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasBondSelection", 10, false);
            if (sourcePlugin is null)
            {
                // No plugin found: the getter casts back to ResultsBondsViewModel, so this helper
                // depends on obj being that type or a subclass.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "HasBondSelection", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).HasBondSelection, true);
            }

            // With a plugin, the member-access body of __e => __e.HasBondSelection is what the
            // plugin sees; the getter is kept as a second way to read the value.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>>)(__e => __e.HasBondSelection)).Body, "HasBondSelection", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).HasBondSelection, false, false);
        }

        /// <summary>
        /// Second ResultsBondsViewModel interceptor. It watches CanDeleteFromDrawing and differs
        /// from the first only in its location string and helper suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"06XevjorgQXJk9vFfRU+bNIyAABSZXN1bHRzQm9uZHNWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000002E69880BB4B(
            this global::Brivirel.ViewModels.Results.ResultsBondsViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Passes the view model straight to the helper with the matching suffix.
            return __WhenAnyValue_000002E69880BB4B(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the bool stream for CanDeleteFromDrawing.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000002E69880BB4B(global::Brivirel.ViewModels.Results.ResultsBondsViewModel obj)
        {
            // The plugin lookup is keyed by "CanDeleteFromDrawing" and the runtime type.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanDeleteFromDrawing", 10, false);
            if (sourcePlugin is null)
            {
                // Fallback PropertyObservable that reads CanDeleteFromDrawing through a cast-back
                // getter.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "CanDeleteFromDrawing", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).CanDeleteFromDrawing, true);
            }

            // The plugin observable takes the plugin, the instance, the member expression, the
            // name and the getter, in that order, with both flags false.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>>)(__e => __e.CanDeleteFromDrawing)).Body, "CanDeleteFromDrawing", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).CanDeleteFromDrawing, false, false);
        }

        /// <summary>
        /// Third ResultsBondsViewModel interceptor, for CanRestoreToDrawing.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"06XevjorgQXJk9vFfRU+bKEzAABSZXN1bHRzQm9uZHNWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000002E712EC8127(
            this global::Brivirel.ViewModels.Results.ResultsBondsViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards only objectToMonitor; the property and caller arguments do not reach the
            // helper.
            return __WhenAnyValue_000002E712EC8127(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the bool stream for CanRestoreToDrawing.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000002E712EC8127(global::Brivirel.ViewModels.Results.ResultsBondsViewModel obj)
        {
            // As elsewhere, a plugin registered for a subclass of ResultsBondsViewModel is found
            // because obj.GetType() is used.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanRestoreToDrawing", 10, false);
            if (sourcePlugin is null)
            {
                // Plain observable for CanRestoreToDrawing when no plugin matched.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "CanRestoreToDrawing", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).CanRestoreToDrawing, true);
            }

            // Plugin observable for CanRestoreToDrawing, whose expression Body is the member
            // access on that property.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsBondsViewModel, bool>>)(__e => __e.CanRestoreToDrawing)).Body, "CanRestoreToDrawing", __o => ((global::Brivirel.ViewModels.Results.ResultsBondsViewModel)__o).CanRestoreToDrawing, false, false);
        }

        /// <summary>
        /// Redirects a WhenAnyValue on ResultsChartViewModel.SeriesFilter, typed string? so null
        /// values are part of the stream's type.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"CIunwUqBUagStQ11y35/aNcQAABSZXN1bHRzQ2hhcnRWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<string?> __Intercept_WhenAnyValue_7FFFE9D52FC1CBF3(
            this global::Brivirel.ViewModels.Results.ResultsChartViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartViewModel, string?>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards only the chart view model to its helper.
            return __WhenAnyValue_7FFFE9D52FC1CBF3(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the string? stream for SeriesFilter.
        /// </summary>
        private static global::System.IObservable<string?> __WhenAnyValue_7FFFE9D52FC1CBF3(global::Brivirel.ViewModels.Results.ResultsChartViewModel obj)
        {
            // The plugin check for SeriesFilter on the chart view model's runtime type.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SeriesFilter", 10, false);
            if (sourcePlugin is null)
            {
                // The getter returns SeriesFilter unchanged, so a null filter is passed to the
                // observable as null rather than replaced with a default.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(obj, "SeriesFilter", __o => ((global::Brivirel.ViewModels.Results.ResultsChartViewModel)__o).SeriesFilter, true);
            }

            // Plugin path for SeriesFilter; the expression keeps the nullable string type so that
            // Body matches the property.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartViewModel, string?>>)(__e => __e.SeriesFilter)).Body, "SeriesFilter", __o => ((global::Brivirel.ViewModels.Results.ResultsChartViewModel)__o).SeriesFilter, false, false);
        }

        /// <summary>
        /// Redirects a WhenAnyValue on ResultsChartViewModel.SelectedChoice, whose values are
        /// ResultsChartChoiceOptionViewModel references or null.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"CIunwUqBUagStQ11y35/aDQRAABSZXN1bHRzQ2hhcnRWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?> __Intercept_WhenAnyValue_7FFFE9D52784F5BE(
            this global::Brivirel.ViewModels.Results.ResultsChartViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartViewModel, global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Hands the view model to the SelectedChoice helper.
            return __WhenAnyValue_7FFFE9D52784F5BE(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the stream of SelectedChoice references. Each value is the object the property
        /// holds, read through the getter.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?> __WhenAnyValue_7FFFE9D52784F5BE(global::Brivirel.ViewModels.Results.ResultsChartViewModel obj)
        {
            // The plugin lookup for SelectedChoice.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedChoice", 10, false);
            if (sourcePlugin is null)
            {
                // Fallback observable. A null SelectedChoice comes through the getter as null.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?>(obj, "SelectedChoice", __o => ((global::Brivirel.ViewModels.Results.ResultsChartViewModel)__o).SelectedChoice, true);
            }

            // Plugin observable for SelectedChoice, whose member-access expression carries the
            // nullable reference type.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartViewModel, global::Brivirel.ViewModels.Results.ResultsChartChoiceOptionViewModel?>>)(__e => __e.SelectedChoice)).Body, "SelectedChoice", __o => ((global::Brivirel.ViewModels.Results.ResultsChartViewModel)__o).SelectedChoice, false, false);
        }

        /// <summary>
        /// This interceptor extends ResultsChartSeriesOptionViewModel rather than the chart view
        /// model, watching the option's IsSelected flag.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"CIunwUqBUagStQ11y35/aLo5AABSZXN1bHRzQ2hhcnRWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFE93F54F2A0AF(
            this global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards the series option instance to the IsSelected helper.
            return __WhenAnyValue_7FFFE93F54F2A0AF(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the bool stream for IsSelected on one series option; each option instance gets
        /// its own observable.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_7FFFE93F54F2A0AF(global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel obj)
        {
            // The plugin check is keyed by ResultsChartSeriesOptionViewModel's runtime type and
            // "IsSelected".
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsSelected", 10, false);
            if (sourcePlugin is null)
            {
                // The getter casts to ResultsChartSeriesOptionViewModel, not to the chart view
                // model.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsSelected", __o => ((global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel)__o).IsSelected, true);
            }

            // Plugin path for IsSelected on the series option.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel, bool>>)(__e => __e.IsSelected)).Body, "IsSelected", __o => ((global::Brivirel.ViewModels.Results.ResultsChartSeriesOptionViewModel)__o).IsSelected, false, false);
        }

        /// <summary>
        /// Redirects WhenAnyValue on ResultsChartNumberArgumentViewModel.Value, a double.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"CIunwUqBUagStQ11y35/aD1jAABSZXN1bHRzQ2hhcnRWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<double> __Intercept_WhenAnyValue_7FFFE0BAD80DAB6B(
            this global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel, double>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards the number-argument instance to its helper.
            return __WhenAnyValue_7FFFE0BAD80DAB6B(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the double stream for Value.
        /// </summary>
        private static global::System.IObservable<double> __WhenAnyValue_7FFFE0BAD80DAB6B(global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel obj)
        {
            // The name passed is the bare "Value", matched against the runtime type of the
            // number-argument view model.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Value", 10, false);
            if (sourcePlugin is null)
            {
                // Fallback observable that reads Value through a getter cast to
                // ResultsChartNumberArgumentViewModel.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "Value", __o => ((global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel)__o).Value, true);
            }

            // Plugin observable for Value; the typed Func<..., double> expression makes Body the
            // plain member access.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel, double>>)(__e => __e.Value)).Body, "Value", __o => ((global::Brivirel.ViewModels.Results.ResultsChartNumberArgumentViewModel)__o).Value, false, false);
        }

        /// <summary>
        /// Redirects WhenAnyValue on ResultsCompareViewModel.SelectedSaved, whose values are
        /// RefinementModelSnapshot references or null.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"ckR5aG0DGQErPVK7o3HBZY4ZAABSZXN1bHRzQ29tcGFyZVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.Models.Results.RefinementModelSnapshot?> __Intercept_WhenAnyValue_00002E9062BCE7E3(
            this global::Brivirel.ViewModels.Results.ResultsCompareViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, global::Brivirel.Models.Results.RefinementModelSnapshot?>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Passes the compare view model to the SelectedSaved helper.
            return __WhenAnyValue_00002E9062BCE7E3(objectToMonitor);
        }
        
        /// <summary>
        /// Builds the stream of SelectedSaved snapshots.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.Models.Results.RefinementModelSnapshot?> __WhenAnyValue_00002E9062BCE7E3(global::Brivirel.ViewModels.Results.ResultsCompareViewModel obj)
        {
            // The plugin lookup for SelectedSaved on the compare view model's runtime type.
            var sourcePlugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedSaved", 10, false);
            if (sourcePlugin is null)
            {
                // Fallback observable; the getter returns whatever snapshot reference
                // SelectedSaved holds, including null.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.Models.Results.RefinementModelSnapshot?>(obj, "SelectedSaved", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).SelectedSaved, true);
            }

            // Plugin observable for SelectedSaved, built from the member-access body of its typed
            // expression.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.Models.Results.RefinementModelSnapshot?>(sourcePlugin, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, global::Brivirel.Models.Results.RefinementModelSnapshot?>>)(__e => __e.SelectedSaved)).Body, "SelectedSaved", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).SelectedSaved, false, false);
        }

        /// <summary>
        /// Intercepts the WhenAnyValue overload that takes two properties and a selector on
        /// ResultsCompareViewModel. It returns the selector's bool result rather than a
        /// PropertyValues pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"ckR5aG0DGQErPVK7o3HBZVwaAABSZXN1bHRzQ29tcGFyZVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_00002E8FD57D3715(
            this global::Brivirel.ViewModels.Results.ResultsCompareViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, bool>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, string?>> property2,
            global::System.Func<bool, string?, bool> selector,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Unlike the other interceptors, this one forwards the caller's selector along with
            // the object, so the helper receives the function that maps the bool and string?
            // values to the returned bool.
            return __WhenAnyValue_00002E8FD57D3715(objectToMonitor, selector);
        }
    }
}
#nullable restore
#pragma warning restore
