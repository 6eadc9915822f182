/*
 * Builds change streams for properties of DiffractionSimulatorViewModel, standing in for specific
 * WhenAnyValue call sites. Each intercepting method forwards its receiver to a private builder
 * with the same suffix. For every watched property, the builder asks
 * ObservationAffinityChecker.FindHigherAffinityPlugin for a plugin matching the object's runtime
 * type and the property name. It uses a PluginPropertyObservable when a plugin comes back and a
 * PropertyObservable otherwise. Single-property builders return that one stream, while
 * multi-property builders merge theirs with CombineLatest into a PropertyValues. No state is kept
 * between calls, so every call builds new observables bound to the object passed in.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Watches Anode, Lambda1, KAlpha2, TwoThetaMin and TwoThetaMax on one view model and
        /// returns them as a single stream. The five blocks share one pattern. Adding a property
        /// needs its own observable, lookup and choice, plus a new slot in both the PropertyValues
        /// type arguments and the CombineLatest call. Slots are matched only by position, so
        /// swapping r2 and r3 fails to compile because a bool would fill a double slot. Swapping r4
        /// and r5, both double, compiles and silently mislabels the values.
        /// </summary>
        private static global::System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<global::Pelrenia.Basic.RadiationList.AnodeTube, double, bool, double, double>> __WhenAnyValue_000004805A5421F3(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            // The direct observable is built before the plugin lookup, and the choice below
            // decides whether it or a plugin-backed stream is used. Its accessor is static, so it
            // captures nothing. It reads Anode by casting whatever object it is handed back to the
            // view model, which only works when that object is this view model type or a subclass.
            var anodeObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Pelrenia.Basic.RadiationList.AnodeTube>(obj, "Anode", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Anode, true);
            // The lookup keys on obj.GetType(), the runtime type rather than the declared
            // parameter type, so a subclass is matched against plugins by its own type. Every
            // lookup in this class passes the same 10 and false.
            var anodePlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "Anode",
                10,
                false);
            // A null lookup result selects the direct observable. Otherwise the plugin-backed
            // stream receives the plugin, the object, the property name and the same accessor. It
            // also gets the Body of a lambda cast to an Expression, which is the member-access
            // expression for Anode rather than a compiled delegate. Its final argument is true in
            // every multi-property builder here and false in every single-property one.
            global::System.IObservable<global::Pelrenia.Basic.RadiationList.AnodeTube> r1 = anodePlugin is null
                ? anodeObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Pelrenia.Basic.RadiationList.AnodeTube>(
                    anodePlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Pelrenia.Basic.RadiationList.AnodeTube>>)(__e => __e.Anode)).Body,
                    "Anode",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Anode,
                    false,
                    true);
            // Lambda1 repeats the Anode pattern as a double stream feeding r2. The name string
            // given to the observable and to the lookup is not checked against the property the
            // accessor reads, so all three must be changed together.
            var lambda1Observable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "Lambda1", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Lambda1, true);
            var lambda1Plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "Lambda1",
                10,
                false);
            global::System.IObservable<double> r2 = lambda1Plugin is null
                ? lambda1Observable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(
                    lambda1Plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.Lambda1)).Body,
                    "Lambda1",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Lambda1,
                    false,
                    true);
            // KAlpha2 is the only bool in this tuple and fills the third slot, between the two
            // double streams r2 and r4.
            var kAlpha2Observable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "KAlpha2", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).KAlpha2, true);
            var kAlpha2Plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "KAlpha2",
                10,
                false);
            global::System.IObservable<bool> r3 = kAlpha2Plugin is null
                ? kAlpha2Observable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                    kAlpha2Plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, bool>>)(__e => __e.KAlpha2)).Body,
                    "KAlpha2",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).KAlpha2,
                    false,
                    true);
            // TwoThetaMin feeds r4 and TwoThetaMax feeds r5. Both are double, so mixing them up
            // would still compile, and the bindings must be kept straight by name.
            var twoThetaMinObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "TwoThetaMin", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).TwoThetaMin, true);
            var twoThetaMinPlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "TwoThetaMin",
                10,
                false);
            global::System.IObservable<double> r4 = twoThetaMinPlugin is null
                ? twoThetaMinObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(
                    twoThetaMinPlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.TwoThetaMin)).Body,
                    "TwoThetaMin",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).TwoThetaMin,
                    false,
                    true);
            // Same pattern for TwoThetaMax. This is the last of the five per-property blocks
            // before the merge.
            var twoThetaMaxObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "TwoThetaMax", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).TwoThetaMax, true);
            var twoThetaMaxPlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "TwoThetaMax",
                10,
                false);
            global::System.IObservable<double> r5 = twoThetaMaxPlugin is null
                ? twoThetaMaxObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(
                    twoThetaMaxPlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.TwoThetaMax)).Body,
                    "TwoThetaMax",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).TwoThetaMax,
                    false,
                    true);
            // The selector packs values by position: p1 comes from r1 (Anode) and so on through p5
            // from r5 (TwoThetaMax). Because the selector is static, it captures neither obj nor
            // the streams. It builds one new PropertyValues for each combination it is given.
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(
                r1,
                r2,
                r3,
                r4,
                r5,
                static (p1, p2, p3, p4, p5) => new ReactiveUI.Binding.Reactive.PropertyValues<global::Pelrenia.Basic.RadiationList.AnodeTube, double, bool, double, double>(p1, p2, p3, p4, p5));
        }

        /// <summary>
        /// The attribute ties this method to one WhenAnyValue call site, and that call runs this
        /// method with the same receiver and selector. The encoded string identifies the site and
        /// is left exactly as written.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "eOLqJYOZbgGuA8L3VK3TDT4rAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5FZGl0aW5nLmNz")]
        internal static global::System.IObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset> __Intercept_WhenAnyValue_0000048049B096E9(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.Business.Crystals.Presets.CrystalPreset>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the receiver is forwarded. The watched property, SelectedPreset, is fixed
            // inside the builder rather than taken from the selector or the caller-information
            // parameters.
            return __WhenAnyValue_0000048049B096E9(objectToMonitor);
        }

        /// <summary>
        /// Builds a single-property stream for SelectedPreset and returns bare CrystalPreset values
        /// rather than a PropertyValues wrapper.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset> __WhenAnyValue_0000048049B096E9(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            // In this builder the lookup runs first, unlike the multi-property builders. The
            // direct observable is created only in the null branch below, so just one stream
            // object is built per call.
            var plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "SelectedPreset",
                10,
                false);
            // Both branches read SelectedPreset through the same static cast accessor. The
            // plugin-backed branch passes false as its final argument, the value used by all
            // single-property builders in this class.
            global::System.IObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset> r1 = plugin is null
                ? new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset>(obj, "SelectedPreset", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedPreset, true)
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset>(
                    plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.Business.Crystals.Presets.CrystalPreset>>)(__e => __e.SelectedPreset)).Body,
                    "SelectedPreset",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedPreset,
                    false,
                    false);
            // The stream is returned without combining, because a single property needs no tuple.
            return r1;
        }

        /// <summary>
        /// Two attributes attach this one method to two separate WhenAnyValue call sites, each
        /// identified by its own encoded string. Both sites therefore get the same SelectedWorkCell
        /// stream logic.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "eOLqJYOZbgGuA8L3VK3TDfArAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5FZGl0aW5nLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BakrAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell> __Intercept_WhenAnyValue_0000047F82E731B7(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // A call from either site builds a new stream for the receiver it was given. Nothing
            // is shared between the two sites.
            return __WhenAnyValue_0000047F82E731B7(objectToMonitor);
        }

        /// <summary>
        /// Watches SelectedWorkCell and yields SimulatorWorkCell values, using the same
        /// lookup-then-choose pattern as the SelectedPreset builder.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell> __WhenAnyValue_0000047F82E731B7(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            // The lookup uses the runtime type and the name SelectedWorkCell, with the same 10 and
            // false as every other lookup here.
            var plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "SelectedWorkCell",
                10,
                false);
            // The direct observable is created only when no plugin is found. The plugin-backed
            // form gets the member-access expression for SelectedWorkCell and false as its final
            // argument.
            global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell> r1 = plugin is null
                ? new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>(obj, "SelectedWorkCell", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedWorkCell, true)
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>(
                    plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>>)(__e => __e.SelectedWorkCell)).Body,
                    "SelectedWorkCell",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedWorkCell,
                    false,
                    false);
            return r1;
        }

        /// <summary>
        /// Routes one WhenAnyValue call site that selects Tool to the builder with the matching
        /// suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "Xp7vylVd4Ac1AruIxQYJxDoXAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5HZW9tZXRyeS5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool> __Intercept_WhenAnyValue_0000047F83F1C621(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            return __WhenAnyValue_0000047F83F1C621(objectToMonitor);
        }

        /// <summary>
        /// Builds the Tool stream of SimulatorTool values with the single-property pattern: one
        /// lookup, then one of two observable kinds.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool> __WhenAnyValue_0000047F83F1C621(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            var plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "Tool",
                10,
                false);
            // The name Tool appears both as the string and in the accessor and expression. All
            // three must stay in step if the property is renamed, because the string is not
            // derived from the others.
            global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool> r1 = plugin is null
                ? new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool>(obj, "Tool", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Tool, true)
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool>(
                    plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorTool>>)(__e => __e.Tool)).Body,
                    "Tool",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Tool,
                    false,
                    false);
            return r1;
        }

        /// <summary>
        /// Routes one WhenAnyValue call site that selects GroupTarget to its builder. The encoded
        /// string identifies that site and is kept unchanged.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "Xp7vylVd4Ac1AruIxQYJxMQYAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5HZW9tZXRyeS5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget> __Intercept_WhenAnyValue_0000047FFC47970D(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            return __WhenAnyValue_0000047FFC47970D(objectToMonitor);
        }

        /// <summary>
        /// Builds the GroupTarget stream of SimulatorGroupTarget values with the same
        /// single-property pattern.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget> __WhenAnyValue_0000047FFC47970D(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            var plugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "GroupTarget",
                10,
                false);
            // A null plugin gives the direct PropertyObservable. Otherwise the plugin-backed
            // stream gets the GroupTarget member expression, the same accessor and false as its
            // final argument.
            global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget> r1 = plugin is null
                ? new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget>(obj, "GroupTarget", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).GroupTarget, true)
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget>(
                    plugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorGroupTarget>>)(__e => __e.GroupTarget)).Body,
                    "GroupTarget",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).GroupTarget,
                    false,
                    false);
            return r1;
        }

        /// <summary>
        /// Intercepts a WhenAnyValue call with three selectors. Their bool, double and int types
        /// fix the order of the returned PropertyValues&lt;bool, double, int&gt;, which the builder
        /// must produce in the same order.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "45yYxU8bV8h37GhTeWpdwzkIAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5JbnN0cnVtZW50LmNz")]
        internal static global::System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<bool, double, int>> __Intercept_WhenAnyValue_0000047F743C4FCE(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, bool>> property1, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property2, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, int>> property3, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            return __WhenAnyValue_0000047F743C4FCE(objectToMonitor);
        }

        /// <summary>
        /// Watches UseCountingNoise, MaximumCounts and NoiseSeed. Like the five-property builder,
        /// it creates each direct observable before the lookup and then merges the three chosen
        /// streams.
        /// </summary>
        private static global::System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<bool, double, int>> __WhenAnyValue_0000047F743C4FCE(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
        {
            // UseCountingNoise fills the first, bool slot. Its direct observable is built whether
            // or not a plugin is found, matching the other multi-property blocks.
            var useCountingNoiseObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "UseCountingNoise", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).UseCountingNoise, true);
            var useCountingNoisePlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "UseCountingNoise",
                10,
                false);
            // The plugin-backed form here passes true as its final argument, like every block that
            // feeds a CombineLatest in this class.
            global::System.IObservable<bool> r1 = useCountingNoisePlugin is null
                ? useCountingNoiseObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                    useCountingNoisePlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, bool>>)(__e => __e.UseCountingNoise)).Body,
                    "UseCountingNoise",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).UseCountingNoise,
                    false,
                    true);
            // MaximumCounts is a double stream feeding r2, the middle slot of the result.
            var maximumCountsObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "MaximumCounts", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).MaximumCounts, true);
            var maximumCountsPlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "MaximumCounts",
                10,
                false);
            global::System.IObservable<double> r2 = maximumCountsPlugin is null
                ? maximumCountsObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(
                    maximumCountsPlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.MaximumCounts)).Body,
                    "MaximumCounts",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).MaximumCounts,
                    false,
                    true);
            // NoiseSeed is the only int stream in this class and fills the third slot.
            var noiseSeedObservable = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(obj, "NoiseSeed", static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).NoiseSeed, true);
            var noiseSeedPlugin = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(
                obj.GetType(),
                "NoiseSeed",
                10,
                false);
            global::System.IObservable<int> r3 = noiseSeedPlugin is null
                ? noiseSeedObservable
                : new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(
                    noiseSeedPlugin,
                    obj,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, int>>)(__e => __e.NoiseSeed)).Body,
                    "NoiseSeed",
                    static __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).NoiseSeed,
                    false,
                    true);
            // The selector maps p1, p2 and p3 to UseCountingNoise, MaximumCounts and NoiseSeed in
            // that order. Reordering r1 to r3 would fail to compile because the bool, double and
            // int slots differ.
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(
                r1,
                r2,
                r3,
                static (p1, p2, p3) => new ReactiveUI.Binding.Reactive.PropertyValues<bool, double, int>(p1, p2, p3));
        }

        /// <summary>
        /// Intercepts a three-selector call whose types are one bool and two doubles, and returns
        /// PropertyValues&lt;bool, double, double&gt; in that order.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "zNBgg2OXcI0VqRDbC4TVb4wVAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5NaWNyb3N0cnVjdHVyZS5jcw==")]
        internal static global::System.IObservable<ReactiveUI.Binding.Reactive.PropertyValues<bool, double, double>> __Intercept_WhenAnyValue_0000047FCB59DAA9(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, bool>> property1, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property2, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property3, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards the receiver to the builder with the same suffix. Which properties are
            // watched is decided there, not by the selectors passed to this method.
            return __WhenAnyValue_0000047FCB59DAA9(objectToMonitor);
        }
    }
}
