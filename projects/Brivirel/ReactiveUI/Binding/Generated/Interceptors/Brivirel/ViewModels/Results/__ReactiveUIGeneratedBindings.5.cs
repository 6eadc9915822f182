/*
 * Turns properties of a CrystalStructureViewModel into observable streams of their values. Each
 * __Intercept_ method has an InterceptsLocation attribute, so the one call site named by its
 * attribute string is bound to it instead of to the ordinary WhenAnyValue. It passes only the view
 * model to the private __WhenAnyValue_ builder with the same numeric suffix. For each property,
 * the builder asks ObservationAffinityChecker whether a plugin is registered for the object's
 * runtime type and that property name; it uses a PluginPropertyObservable if one is found and a
 * PropertyObservable if not. When several properties are watched, their streams are merged into
 * one PropertyValues stream in argument order. All members are static and hold no fields, so calls
 * share no state.
 */
#pragma warning disable
#nullable enable

using System.Runtime.CompilerServices;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Watches RepeatA, RepeatB and RepeatC and combines them into one stream of
        /// PropertyValues&lt;int, int, int&gt;. The three per-property steps are identical apart
        /// from the property name and getter. Position matters: RepeatA always lands in the first
        /// slot and RepeatC in the third. For example, values 2, 3 and 1 come out as
        /// PropertyValues(2, 3, 1).
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<int, int, int>> __WhenAnyValue_0000252C4271BA31(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // This default observable is built before the plugin lookup, and it is what __s0 uses
            // whenever FindHigherAffinityPlugin returns null. The getter is a static lambda, so it
            // captures nothing; it receives the instance as object and casts it back to read
            // RepeatA.
            var __prop0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(obj, "RepeatA", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatA, true);
            // The lookup uses the object's runtime type, not the declared parameter type, so a
            // subclass of CrystalStructureViewModel is matched by its own type. The same argument
            // 10 is passed at every lookup in this class. A null obj throws NullReferenceException
            // here at the latest, because GetType is called on it.
            var __plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "RepeatA", 10);
            // With a plugin, the stream is a PluginPropertyObservable. It gets the plugin, the
            // instance, the Body of the lambda __e => __e.RepeatA (a MemberExpression that reads
            // RepeatA), the property name, the same static getter, and the flags false and true.
            // The explicit cast to IObservable<int> gives both branches of the conditional a
            // common type, because PluginPropertyObservable<int> and PropertyObservable<int> are
            // different classes.
            var __s0 = __plugin0 != null ? (global::System.IObservable<int>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(__plugin0, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, int>>)(__e => __e.RepeatA)).Body, "RepeatA", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatA, false, true) : __prop0;
            // Same steps as RepeatA, for RepeatB; the result fills the second slot.
            var __prop1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(obj, "RepeatB", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatB, true);
            var __plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "RepeatB", 10);
            var __s1 = __plugin1 != null ? (global::System.IObservable<int>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(__plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, int>>)(__e => __e.RepeatB)).Body, "RepeatB", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatB, false, true) : __prop1;
            // Same steps again for RepeatC, which fills the third slot.
            var __prop2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(obj, "RepeatC", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatC, true);
            var __plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "RepeatC", 10);
            var __s2 = __plugin2 != null ? (global::System.IObservable<int>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(__plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, int>>)(__e => __e.RepeatC)).Body, "RepeatC", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).RepeatC, false, true) : __prop2;
            // CombineLatest receives the three streams in slot order. The static selector packs
            // each set of current values into a PropertyValues, with p1 coming from __s0, p2 from
            // __s1 and p3 from __s2.
            return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(__s0, __s1, __s2,
                static (int p1, int p2, int p3) => new global::ReactiveUI.Binding.Reactive.PropertyValues<int, int, int>(p1, p2, p3));
        }

        /// <summary>
        /// Stands in for a one-property WhenAnyValue on Style and returns a bare
        /// IObservable&lt;CrystalStyle&gt;, with no PropertyValues wrapper. The lambda, the
        /// caller-argument text, the file path and the line number are all accepted but not passed
        /// on. The observed property is the one fixed in __WhenAnyValue_0000252D2CFEAB09, not
        /// whatever the call-site lambda reads.
        /// </summary>
        [InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuC4ZhAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::Viewer3D.Crystal.CrystalStyle> __Intercept_WhenAnyValue_0000252D2CFEAB09(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Crystal.CrystalStyle>> property1, [CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>
            __WhenAnyValue_0000252D2CFEAB09(objectToMonitor);

        /// <summary>
        /// Single-property builder: there is nothing to combine, so the chosen observable is
        /// returned as is.
        /// </summary>
        private static global::System.IObservable<global::Viewer3D.Crystal.CrystalStyle> __WhenAnyValue_0000252D2CFEAB09(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // This builder runs the plugin lookup first. A null obj therefore throws
            // NullReferenceException at GetType before any observable exists.
            var __plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Style", 10);
            // Unlike the multi-property builders, this one creates PropertyObservable only in the
            // branch where no plugin was found. It also passes false rather than true as the last
            // PluginPropertyObservable flag. Both branches are cast to IObservable<CrystalStyle>
            // so the conditional expression has one type.
            return __plugin0 != null ? (global::System.IObservable<global::Viewer3D.Crystal.CrystalStyle>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Viewer3D.Crystal.CrystalStyle>(__plugin0, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Crystal.CrystalStyle>>)(__e => __e.Style)).Body, "Style", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Style, false, false) : (global::System.IObservable<global::Viewer3D.Crystal.CrystalStyle>)new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Viewer3D.Crystal.CrystalStyle>(obj, "Style", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Style, true);
        }

        /// <summary>
        /// Stands in for a three-property WhenAnyValue that yields PropertyValues&lt;double, bool,
        /// bool&gt;. property1 to property3 map to the first, second and third slots of the result.
        /// Only objectToMonitor reaches the builder.
        /// </summary>
        [InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuC3ZjAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<double, bool, bool>> __Intercept_WhenAnyValue_0000252C7126A316(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property1, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property2, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property3, [CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerArgumentExpression(nameof(property2))] string property2Expression = "", [CallerArgumentExpression(nameof(property3))] string property3Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>
            __WhenAnyValue_0000252C7126A316(objectToMonitor);

        /// <summary>
        /// Watches PolyhedronOpacity, ShowPolyhedronVertices and ShowBondsInsidePolyhedra, in that
        /// slot order. Each property goes through the same default, lookup and choose sequence as
        /// the RepeatA builder.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<double, bool, bool>> __WhenAnyValue_0000252C7126A316(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // The double stream for PolyhedronOpacity is built first, so it fills slot one.
            var __prop0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "PolyhedronOpacity", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).PolyhedronOpacity, true);
            var __plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PolyhedronOpacity", 10);
            var __s0 = __plugin0 != null ? (global::System.IObservable<double>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin0, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.PolyhedronOpacity)).Body, "PolyhedronOpacity", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).PolyhedronOpacity, false, true) : __prop0;
            // The bool for ShowPolyhedronVertices becomes slot two.
            var __prop1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "ShowPolyhedronVertices", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowPolyhedronVertices, true);
            var __plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "ShowPolyhedronVertices", 10);
            var __s1 = __plugin1 != null ? (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.ShowPolyhedronVertices)).Body, "ShowPolyhedronVertices", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowPolyhedronVertices, false, true) : __prop1;
            // The bool for ShowBondsInsidePolyhedra becomes slot three.
            var __prop2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "ShowBondsInsidePolyhedra", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowBondsInsidePolyhedra, true);
            var __plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "ShowBondsInsidePolyhedra", 10);
            var __s2 = __plugin2 != null ? (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.ShowBondsInsidePolyhedra)).Body, "ShowBondsInsidePolyhedra", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowBondsInsidePolyhedra, false, true) : __prop2;
            // For example, opacity 0.4 with vertices shown and inner bonds hidden comes out as
            // PropertyValues(0.4, true, false).
            return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(__s0, __s1, __s2,
                static (double p1, bool p2, bool p3) => new global::ReactiveUI.Binding.Reactive.PropertyValues<double, bool, bool>(p1, p2, p3));
        }

        /// <summary>
        /// Stands in for a four-property WhenAnyValue that yields PropertyValues&lt;bool, double,
        /// double, double&gt;. The bool comes first and the three doubles follow in argument order.
        /// As with the others, the expression and caller-info arguments are not passed on.
        /// </summary>
        [InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuCwllAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double, double, double>> __Intercept_WhenAnyValue_0000252C532285A7(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property2, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property3, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property4, [CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerArgumentExpression(nameof(property2))] string property2Expression = "", [CallerArgumentExpression(nameof(property3))] string property3Expression = "", [CallerArgumentExpression(nameof(property4))] string property4Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>
            __WhenAnyValue_0000252C532285A7(objectToMonitor);

        /// <summary>
        /// Watches IsSphere and the three SphereCenter coordinates. This is the only builder in the
        /// class that combines four streams.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double, double, double>> __WhenAnyValue_0000252C532285A7(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // IsSphere is checked for a plugin just like the doubles that follow. Each of the four
            // properties can therefore end up on a different observable kind, depending on what is
            // registered for it.
            var __prop0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsSphere", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsSphere, true);
            var __plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "IsSphere", 10);
            var __s0 = __plugin0 != null ? (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__plugin0, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.IsSphere)).Body, "IsSphere", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsSphere, false, true) : __prop0;
            // SphereCenterX, SphereCenterY and SphereCenterZ each get their own lookup. Keeping X,
            // Y and Z in slots two, three and four depends on the order of __s1 to __s3 in the
            // CombineLatest call below.
            var __prop1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "SphereCenterX", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterX, true);
            var __plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SphereCenterX", 10);
            var __s1 = __plugin1 != null ? (global::System.IObservable<double>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.SphereCenterX)).Body, "SphereCenterX", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterX, false, true) : __prop1;
            var __prop2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "SphereCenterY", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterY, true);
            var __plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SphereCenterY", 10);
            var __s2 = __plugin2 != null ? (global::System.IObservable<double>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.SphereCenterY)).Body, "SphereCenterY", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterY, false, true) : __prop2;
            var __prop3 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "SphereCenterZ", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterZ, true);
            var __plugin3 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SphereCenterZ", 10);
            var __s3 = __plugin3 != null ? (global::System.IObservable<double>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin3, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.SphereCenterZ)).Body, "SphereCenterZ", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).SphereCenterZ, false, true) : __prop3;
            // The four-argument CombineLatest overload merges the streams. For example, IsSphere
            // true with centre 0.5, 0.5, 0.5 comes out as PropertyValues(true, 0.5, 0.5, 0.5).
            return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(__s0, __s1, __s2, __s3,
                static (bool p1, double p2, double p3, double p4) => new global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double, double, double>(p1, p2, p3, p4));
        }

        /// <summary>
        /// Stands in for a two-property WhenAnyValue over a bool and a double, and returns
        /// PropertyValues&lt;bool, double&gt;. The result depends only on objectToMonitor.
        /// </summary>
        [InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuCzlpAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>> __Intercept_WhenAnyValue_0000252C7FDDDF53(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property2, [CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerArgumentExpression(nameof(property2))] string property2Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>
            __WhenAnyValue_0000252C7FDDDF53(objectToMonitor);

        /// <summary>
        /// Watches IsAutomaticBondLength, then BondLengthLimit. It builds each stream with the same
        /// default, lookup and choose steps as the other builders.
        /// </summary>
        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>> __WhenAnyValue_0000252C7FDDDF53(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // IsAutomaticBondLength fills the first slot.
            var __prop0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsAutomaticBondLength", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsAutomaticBondLength, true);
            var __plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "IsAutomaticBondLength", 10);
            var __s0 = __plugin0 != null ? (global::System.IObservable<bool>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__plugin0, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.IsAutomaticBondLength)).Body, "IsAutomaticBondLength", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsAutomaticBondLength, false, true) : __prop0;
            // BondLengthLimit fills the second slot.
            var __prop1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "BondLengthLimit", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).BondLengthLimit, true);
            var __plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "BondLengthLimit", 10);
            var __s1 = __plugin1 != null ? (global::System.IObservable<double>)new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.BondLengthLimit)).Body, "BondLengthLimit", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).BondLengthLimit, false, true) : __prop1;
            // Unlike the three- and four-property builders, this one constructs
            // CombineLatestSignal directly instead of going through LinqExtensions.CombineLatest.
            // The explicit type arguments bool, double and PropertyValues let the selector's p1
            // and p2 parameter types be inferred. For example, true with 3.2 comes out as
            // PropertyValues(true, 3.2).
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, double, global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>>(__s0, __s1,
                static (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<bool, double>(p1, p2));
        }

        /// <summary>
        /// Stands in for a three-property WhenAnyValue whose slots are DisplacementVersion, int and
        /// double, in property1 to property3 order. Like every interceptor here, it forwards only
        /// objectToMonitor, so the builder's fixed property list decides what is observed.
        /// </summary>
        [InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuCxBtAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<global::Brivirel.ViewModels.Results.Structure.DisplacementVersion, int, double>> __Intercept_WhenAnyValue_0000252C7164CF56(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Brivirel.ViewModels.Results.Structure.DisplacementVersion>> property1, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, int>> property2, System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property3, [CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerArgumentExpression(nameof(property2))] string property2Expression = "", [CallerArgumentExpression(nameof(property3))] string property3Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>
            __WhenAnyValue_0000252C7164CF56(objectToMonitor);
    }
}
