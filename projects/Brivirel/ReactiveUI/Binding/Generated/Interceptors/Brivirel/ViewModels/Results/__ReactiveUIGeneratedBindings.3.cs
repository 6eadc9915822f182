/*
 * Replaces particular WhenAnyValue calls on Results view models and on InlineEdit with methods
 * that build change streams for fixed property names. Each intercepting method passes only the
 * monitored object to a private builder with the same suffix. The builder asks
 * ObservationAffinityChecker for a plugin that matches the object's runtime type and the property
 * name. If one is returned, it observes through a PluginPropertyObservable; otherwise it uses a
 * plain PropertyObservable. Builders that watch two properties make one such source per property
 * and join them with CombineLatestSignal into PropertyValues pairs. Nothing is cached or shared,
 * so every call builds new observable objects.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Watches SelectedPoint and RestoreDisabledReason on one ResultsHistoryViewModel and emits
        /// them together as a PropertyValues pair. The two property sources are built the same way,
        /// one after the other. The lookup uses obj.GetType(), so a subclass of
        /// ResultsHistoryViewModel can receive a different plugin than the declared type would. A
        /// null obj reaches obj.GetType() and throws NullReferenceException, unless the
        /// PropertyObservable constructor before it rejects the null first.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string>> __WhenAnyValue_7FFFD56BB75776D4(global::Brivirel.ViewModels.Results.ResultsHistoryViewModel obj)
        {
            // The getter takes object and casts it back to ResultsHistoryViewModel. Both
            // observable types receive the view model untyped and read the current value through
            // this delegate.
            var propertyObs1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(obj, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, enableInitialValue: true);
            // A non-null result means a plugin claims this type and property name; null means no
            // plugin matched, and the plain observable built just above is used instead.
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedPoint", 10, false);
            global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel> p1;
            // The plugin path needs the member-access expression itself, not only the name. The
            // lambda is typed as an expression tree, cast to LambdaExpression, and only its Body
            // (the __e.SelectedPoint access) is passed on. The string name and the compiled getter
            // are passed as well.
            if (plugin1 != null)
                p1 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>>)(__e => __e.SelectedPoint))).Body, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, isObservableForType: false, enableInitialValue: true);
            else
                p1 = propertyObs1;
            // Same pattern as SelectedPoint, applied to RestoreDisabledReason, which is declared
            // string? here. Any mismatch between a nullable and a non-nullable annotation on
            // string only affects compile-time warnings, not runtime values.
            var propertyObs2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(obj, "RestoreDisabledReason", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).RestoreDisabledReason, enableInitialValue: true);
            var plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RestoreDisabledReason", 10, false);
            global::System.IObservable<string?> p2;
            if (plugin2 != null)
                p2 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, string?>>)(__e => __e.RestoreDisabledReason))).Body, "RestoreDisabledReason", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).RestoreDisabledReason, isObservableForType: false, enableInitialValue: true);
            else
                p2 = propertyObs2;
            // Inside the selector, p1 and p2 are the lambda's own parameters, meaning the latest
            // values handed over by CombineLatestSignal. They are not the observables declared
            // above. Both sources were created with enableInitialValue: true on either branch, so
            // each is set up to supply its current value when subscribed.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?, global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?>>(p1, p2, (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?>(p1, p2));
        }

        /// <summary>
        /// Same construction as the RestoreDisabledReason builder above, pairing SelectedPoint with
        /// CompareDisabledReason instead. Only the second property name, getter and expression
        /// differ. Keep both builders in step if the way sources are chosen changes.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string>> __WhenAnyValue_7FFFD56C3CC4118D(global::Brivirel.ViewModels.Results.ResultsHistoryViewModel obj)
        {
            var propertyObs1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(obj, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, enableInitialValue: true);
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedPoint", 10, false);
            global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel> p1;
            if (plugin1 != null)
                p1 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>>)(__e => __e.SelectedPoint))).Body, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, isObservableForType: false, enableInitialValue: true);
            else
                p1 = propertyObs1;
            // CompareDisabledReason follows the same order: build the plain observable, look up a
            // plugin by runtime type and name, then pick one of the two.
            var propertyObs2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(obj, "CompareDisabledReason", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).CompareDisabledReason, enableInitialValue: true);
            var plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CompareDisabledReason", 10, false);
            global::System.IObservable<string?> p2;
            if (plugin2 != null)
                p2 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, string?>>)(__e => __e.CompareDisabledReason))).Body, "CompareDisabledReason", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).CompareDisabledReason, isObservableForType: false, enableInitialValue: true);
            else
                p2 = propertyObs2;
            // The result type pairs RunHistoryPointViewModel with string?. If SelectedPoint is
            // null, the pair still carries that null as its first value; no value is filtered out
            // here.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?, global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?>>(p1, p2, (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, string?>(p1, p2));
        }

        /// <summary>
        /// InterceptsLocation makes the compiler route one specific WhenAnyValue call to this
        /// method; the encoded argument identifies that call site. The parameter list mirrors the
        /// intercepted call so it can be substituted. The body reads only objectToMonitor, so
        /// SelectedPoint and Mode are fixed by the builder rather than taken from property1 and
        /// property2.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "YrilTPVz/CfnbhoQxSRRNQhCAABSZXN1bHRzSGlzdG9yeVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>> __Intercept_WhenAnyValue_7FFFD56C11920DD1(
            this global::Brivirel.ViewModels.Results.ResultsHistoryViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>> property2,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            // Forwards to the builder with the matching suffix, which decides between plugin and
            // plain observation for each of the two properties.
            return __WhenAnyValue_7FFFD56C11920DD1(objectToMonitor);
        }

        /// <summary>
        /// Pairs SelectedPoint with Mode, a RunHistoryMapMode value, and emits PropertyValues of
        /// those two types. The same plugin-or-plain choice is made separately for each property,
        /// so one source may come from a plugin while the other does not.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>> __WhenAnyValue_7FFFD56C11920DD1(global::Brivirel.ViewModels.Results.ResultsHistoryViewModel obj)
        {
            var propertyObs1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(obj, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, enableInitialValue: true);
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedPoint", 10, false);
            global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel> p1;
            if (plugin1 != null)
                p1 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryPointViewModel>>)(__e => __e.SelectedPoint))).Body, "SelectedPoint", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).SelectedPoint, isObservableForType: false, enableInitialValue: true);
            else
                p1 = propertyObs1;
            // Mode is observed with enableInitialValue: true on both branches, as SelectedPoint
            // is, so the combined stream is set up to receive a starting value from each side.
            var propertyObs2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode>(obj, "Mode", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).Mode, enableInitialValue: true);
            var plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Mode", 10, false);
            global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode> p2;
            if (plugin2 != null)
                p2 = new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode>(plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>>)(__e => __e.Mode))).Body, "Mode", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).Mode, isObservableForType: false, enableInitialValue: true);
            else
                p2 = propertyObs2;
            // The selector wraps the latest SelectedPoint and Mode into a new PropertyValues on
            // every combination it is handed.
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode, global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>>(p1, p2, (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.RunHistoryPointViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>(p1, p2));
        }

        /// <summary>
        /// Intercepts a single-property WhenAnyValue on InlineEdit. The receiver type is InlineEdit
        /// from the Works namespace, even though this class sits in the Results namespace. Only
        /// objectToMonitor reaches the builder.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "YrilTPVz/CfnbhoQxSRRNaBDAABSZXN1bHRzSGlzdG9yeVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000007A146089F47(
            this global::Brivirel.ViewModels.Works.InlineEdit objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Works.InlineEdit, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            // The return type is a bare IObservable<bool>, not PropertyValues, because only one
            // property is watched.
            return __WhenAnyValue_000007A146089F47(objectToMonitor);
        }

        /// <summary>
        /// Builds a stream of IsEditing for one InlineEdit. Unlike the two-property builders, it
        /// returns as soon as a plugin is found, so the plain PropertyObservable is created only
        /// when no plugin matches. A null obj throws NullReferenceException at obj.GetType().
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_000007A146089F47(global::Brivirel.ViewModels.Works.InlineEdit obj)
        {
            // The runtime type of obj decides the lookup, so subclasses of InlineEdit may resolve
            // to different plugins.
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsEditing", 10, false);
            // On the plugin path, enableInitialValue is false. On the plain path below, it is
            // true. Whether a starting value is requested therefore depends on which path is
            // taken.
            if (plugin1 != null)
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Works.InlineEdit, bool>>)(__e => __e.IsEditing))).Body, "IsEditing", __o => ((global::Brivirel.ViewModels.Works.InlineEdit)__o).IsEditing, isObservableForType: false, enableInitialValue: false);
            // Reached only when the lookup returned null. It observes IsEditing by name with the
            // cast getter and asks for the initial value.
            return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsEditing", __o => ((global::Brivirel.ViewModels.Works.InlineEdit)__o).IsEditing, enableInitialValue: true);
        }

        /// <summary>
        /// Intercepts a single-property WhenAnyValue on ResultsHistoryViewModel and forwards the
        /// receiver to the Mode-only builder.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "YrilTPVz/CfnbhoQxSRRNQBLAABSZXN1bHRzSGlzdG9yeVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode> __Intercept_WhenAnyValue_7FFFD56BBC362177(
            this global::Brivirel.ViewModels.Results.ResultsHistoryViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            return __WhenAnyValue_7FFFD56BBC362177(objectToMonitor);
        }

        /// <summary>
        /// Streams Mode alone, using the same early-return shape as the IsEditing builder. A plugin
        /// hit yields a PluginPropertyObservable without initial value; a miss yields a
        /// PropertyObservable with one.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode> __WhenAnyValue_7FFFD56BBC362177(global::Brivirel.ViewModels.Results.ResultsHistoryViewModel obj)
        {
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Mode", 10, false);
            // The expression Body passed here is the __e.Mode member access. The name string
            // "Mode" and the getter must name the same property, or the plugin and the fallback
            // will read different values.
            if (plugin1 != null)
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsHistoryViewModel, global::Brivirel.ViewModels.Results.RunHistoryMapMode>>)(__e => __e.Mode))).Body, "Mode", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).Mode, isObservableForType: false, enableInitialValue: false);
            return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.RunHistoryMapMode>(obj, "Mode", __o => ((global::Brivirel.ViewModels.Results.ResultsHistoryViewModel)__o).Mode, enableInitialValue: true);
        }

        /// <summary>
        /// Intercepts a WhenAnyValue on ResultsImageStageViewModel whose result may be null, since
        /// the element type is Results3DImageViewModel?. It forwards to the ImageA builder.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "bh3FutmelDgYbqiJqp0pXN4QAABSZXN1bHRzSW1hZ2VTdGFnZVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?> __Intercept_WhenAnyValue_7FFFE9BCDD785259(
            this global::Brivirel.ViewModels.Results.ResultsImageStageViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            return __WhenAnyValue_7FFFE9BCDD785259(objectToMonitor);
        }

        /// <summary>
        /// This interceptor's call site is in a different caller file from the one above, yet it
        /// has the same receiver and result types. It forwards to the DetachedImage builder, not
        /// the ImageA one.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "0k5ZX2fSQ5iGmpoWAFRrlE92AABSZXN1bHRzVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?> __Intercept_WhenAnyValue_7FFFE9BD41897080(
            this global::Brivirel.ViewModels.Results.ResultsImageStageViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            return __WhenAnyValue_7FFFE9BD41897080(objectToMonitor);
        }


        /// <summary>
        /// Streams ImageA for one ResultsImageStageViewModel. A null ImageA is a valid value and
        /// passes through the stream as null; only a null obj fails, at obj.GetType().
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?> __WhenAnyValue_7FFFE9BCDD785259(global::Brivirel.ViewModels.Results.ResultsImageStageViewModel obj)
        {
            // The same lookup as the other builders, keyed on the runtime type of obj and the
            // literal name "ImageA".
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ImageA", 10, false);
            if (plugin1 != null)
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>>)(__e => __e.ImageA))).Body, "ImageA", __o => ((global::Brivirel.ViewModels.Results.ResultsImageStageViewModel)__o).ImageA, isObservableForType: false, enableInitialValue: false);
            return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?>(obj, "ImageA", __o => ((global::Brivirel.ViewModels.Results.ResultsImageStageViewModel)__o).ImageA, enableInitialValue: true);
        }

        /// <summary>
        /// Streams DetachedImage with the same rules as the ImageA builder: plugin without initial
        /// value if one is found, otherwise a PropertyObservable with initial value.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?> __WhenAnyValue_7FFFE9BD41897080(global::Brivirel.ViewModels.Results.ResultsImageStageViewModel obj)
        {
            var plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "DetachedImage", 10, false);
            // The getter casts to ResultsImageStageViewModel, so this source reads DetachedImage
            // from the same view model instance that was passed in.
            if (plugin1 != null)
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>>)(__e => __e.DetachedImage))).Body, "DetachedImage", __o => ((global::Brivirel.ViewModels.Results.ResultsImageStageViewModel)__o).DetachedImage, isObservableForType: false, enableInitialValue: false);
            return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Results.Results3DImageViewModel?>(obj, "DetachedImage", __o => ((global::Brivirel.ViewModels.Results.ResultsImageStageViewModel)__o).DetachedImage, enableInitialValue: true);
        }

        /// <summary>
        /// Intercepts a three-property WhenAnyValue on ResultsImageStageViewModel. It yields
        /// PropertyValues of two nullable Results3DImageViewModel values and one bool, in the order
        /// of property1, property2 and property3.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "bh3FutmelDgYbqiJqp0pXCcTAABSZXN1bHRzSW1hZ2VTdGFnZVZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.Results3DImageViewModel?, global::Brivirel.ViewModels.Results.Results3DImageViewModel?, bool>> __Intercept_WhenAnyValue_7FFFE9BD1FD6EE6C(
            this global::Brivirel.ViewModels.Results.ResultsImageStageViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, global::Brivirel.ViewModels.Results.Results3DImageViewModel?>> property2,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.ResultsImageStageViewModel, bool>> property3,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
        )
        {
            // Forwards only the receiver. The three properties to watch are chosen by the builder
            // with this suffix, not by the expressions passed to this method.
            return __WhenAnyValue_7FFFE9BD1FD6EE6C(objectToMonitor);
        }
    }
}
