/*
 * Turns compiled WhenAnyValue calls on AppearanceRowOption and CrystalStructureViewModel instances
 * into observables of a single property, with that property fixed in code instead of read from the
 * caller's lambda. Each __Intercept_ method is bound by InterceptsLocation to specific call sites
 * and passes only the monitored object to a private __WhenAnyValue_ helper with the same suffix.
 * Each helper shown here asks ObservationAffinityChecker for a plugin matching the object's
 * runtime type and the property name. With no plugin it returns a PropertyObservable that reads
 * the value through a static cast-and-get lambda. Otherwise it returns a PluginPropertyObservable
 * that also receives a member expression for the same property. Nothing is cached between calls,
 * so every intercepted call repeats the plugin lookup and builds a new observable.
 */
#nullable enable
#pragma warning disable CS1591
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Binds this method to one WhenAnyValue call on an AppearanceRowOption; the encoded
        /// location string ties it to that exact call site, so it is regenerated with the calling
        /// source rather than edited by hand. The parameter list mirrors the intercepted extension
        /// method, which is why the lambda and the caller-info parameters appear here even though
        /// only objectToMonitor is passed on.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "jyCFkn6n9tKKMUiMTDlwCMkHAABBcHBlYXJhbmNlUm93T3B0aW9uLmNz")]
        internal static global::System.IObservable<decimal?> __Intercept_WhenAnyValue_7FFFC95EB1621957(this global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption, decimal?>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The property is already fixed as MaxBondLength inside the helper, so the returned
            // stream does not depend on property1, property1Expression or the caller file and line
            // values.
            return __WhenAnyValue_7FFFC95EB1621957(objectToMonitor);
        }

        /// <summary>
        /// Builds the decimal? stream for MaxBondLength on one instance. obj must be non-null,
        /// because obj.GetType() on the first line dereferences it before any observable exists.
        /// </summary>
        private static global::System.IObservable<decimal?> __WhenAnyValue_7FFFC95EB1621957(global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption obj)
        {
            // The lookup uses obj.GetType(), the runtime type, so when a subclass of
            // AppearanceRowOption is passed, the checker sees the subclass rather than the
            // declared parameter type. The name string must spell the property exactly as the
            // getter lambdas below read it, or the lookup and the values would concern different
            // members.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "MaxBondLength", 10, false);
            // A null plugin selects the built-in path. Any non-null result sends construction to
            // the plugin-backed observable further down.
            if (plugin is null)
            {
                // The getter is a static lambda over object: it captures nothing and casts back to
                // AppearanceRowOption on every read, which holds because obj is that type. For
                // example, an instance whose MaxBondLength is null yields a null decimal? rather
                // than an exception, since the property type is nullable.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<decimal?>(obj, "MaxBondLength", static __o => ((global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption)__o).MaxBondLength, true);
            }

            // The plugin path passes the plugin, the instance, an expression body, the property
            // name and the same static getter. Casting the lambda to Expression makes the compiler
            // build an expression tree at run time on every call, and .Body drops the parameter so
            // only the member access __e.MaxBondLength is handed over.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<decimal?>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption, decimal?>>) (__e => __e.MaxBondLength)).Body,
                "MaxBondLength",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.AppearanceRowOption)__o).MaxBondLength,
                false,
                false);
        }

        /// <summary>
        /// Intercepts one WhenAnyValue call that watches a bool on CrystalStructureViewModel; the
        /// helper it forwards to observes HasSequence.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "6A4zGiJOrB/pPyi3f8NGn1keAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFuaW1hdGlvbi5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252D2A6D4D79(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the view model instance is passed on; the lambda given at the call site plays
            // no part in choosing the property.
            return __WhenAnyValue_0000252D2A6D4D79(objectToMonitor);
        }

        /// <summary>
        /// Bound to a different call site in the same source as the previous interceptor; the
        /// helper behind it observes IsSavingFrames.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "6A4zGiJOrB/pPyi3f8NGn4UgAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFuaW1hdGlvbi5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C55BB59D8(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Each call reaches the helper anew, so two executions of the intercepted line produce
            // two independent IsSavingFrames observables.
            return __WhenAnyValue_0000252C55BB59D8(objectToMonitor);
        }

        /// <summary>
        /// Two InterceptsLocation attributes bind two separate call sites to this one method, so
        /// both calls receive an IsPlaying observable from the same helper, each getting its own
        /// instance.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "6A4zGiJOrB/pPyi3f8NGnxomAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFuaW1hdGlvbi5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "6A4zGiJOrB/pPyi3f8NGn6kqAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFuaW1hdGlvbi5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C5A41F7CA(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards to the IsPlaying helper; removing either attribute above would leave that
            // call site running the ordinary WhenAnyValue instead.
            return __WhenAnyValue_0000252C5A41F7CA(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes HasSelection.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "VhQjJ6St3AOkw7eAT1zBJmk1AABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFwcGVhcmFuY2UuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252D07BC53AA(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The returned IObservable<bool> comes straight from the HasSelection helper with no
            // further composition.
            return __WhenAnyValue_0000252D07BC53AA(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes CanDeleteSelectedBonds.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "VhQjJ6St3AOkw7eAT1zBJhY7AABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFwcGVhcmFuY2UuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C5E0EBE06(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Passes the instance through unchanged; the plugin choice for CanDeleteSelectedBonds
            // happens inside the helper at call time.
            return __WhenAnyValue_0000252C5E0EBE06(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes HasRemovedBonds.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "VhQjJ6St3AOkw7eAT1zBJtg7AABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFwcGVhcmFuY2UuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C3BC16D16(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The helper decides between the plain and the plugin-backed observable for
            // HasRemovedBonds.
            return __WhenAnyValue_0000252C3BC16D16(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes CanUndo.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "VhQjJ6St3AOkw7eAT1zBJrw8AABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFwcGVhcmFuY2UuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252CB714A584(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards to the CanUndo helper, which repeats the plugin lookup on every call.
            return __WhenAnyValue_0000252CB714A584(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes CanRedo; it is bound separately from the
        /// CanUndo call even though both follow the same pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "VhQjJ6St3AOkw7eAT1zBJi09AABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkFwcGVhcmFuY2UuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252D1CF50F06(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards to the CanRedo helper.
            return __WhenAnyValue_0000252D1CF50F06(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a call site whose helper observes IsCoordinationMode.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "LuIIsPZ1Yy9nuiOnIxPeIMgYAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLkNvb3JkaW5hdGlvbi5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C9E30E050(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards to the IsCoordinationMode helper with the same instance-only argument.
            return __WhenAnyValue_0000252C9E30E050(objectToMonitor);
        }

        /// <summary>
        /// Same forwarding shape as the interceptors above; which bool property the stream follows
        /// is decided in __WhenAnyValue_0000252CAC448B30, not in this method.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuC4RdAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252CAC448B30(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The result is whatever __WhenAnyValue_0000252CAC448B30 returns for this instance.
            return __WhenAnyValue_0000252CAC448B30(objectToMonitor);
        }

        /// <summary>
        /// Another single-call-site interceptor whose property is fixed in the helper with the
        /// matching suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuC31rAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252D10AD5E03(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Returns the stream built by __WhenAnyValue_0000252D10AD5E03 for the instance.
            return __WhenAnyValue_0000252D10AD5E03(objectToMonitor);
        }

        /// <summary>
        /// Same pattern, bound to a further call site in the same source as the two interceptors
        /// above.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "smWcSYJOuPgDwY/FYADuCyRvAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252D246341C6(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Returns the stream built by __WhenAnyValue_0000252D246341C6.
            return __WhenAnyValue_0000252D246341C6(objectToMonitor);
        }

        /// <summary>
        /// Intercepts a bool WhenAnyValue call; the property comes from the matching helper.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "iP4aQwIju8oSz1iEDxyjhG8MAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLk1lYXN1cmUuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C7A3CCB20(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Returns the stream built by __WhenAnyValue_0000252C7A3CCB20.
            return __WhenAnyValue_0000252C7A3CCB20(objectToMonitor);
        }

        /// <summary>
        /// Intercepts one of two bool WhenAnyValue calls bound from the same source, each with its
        /// own helper.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "0o3RKoJXBBuMlFDi8Jul8cwUAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLlRoZXJtYWxNb3Rpb24uY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C7B1B8541(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Returns the stream built by __WhenAnyValue_0000252C7B1B8541.
            return __WhenAnyValue_0000252C7B1B8541(objectToMonitor);
        }

        /// <summary>
        /// The second of that pair; it uses a separate helper even though the signature is
        /// identical.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "0o3RKoJXBBuMlFDi8Jul8R0VAABDcnlzdGFsU3RydWN0dXJlVmlld01vZGVsLlRoZXJtYWxNb3Rpb24uY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_0000252C8CEB3F9C(this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Returns the stream built by __WhenAnyValue_0000252C8CEB3F9C.
            return __WhenAnyValue_0000252C8CEB3F9C(objectToMonitor);
        }

        /// <summary>
        /// Applies the MaxBondLength helper's choice to HasSequence and returns
        /// IObservable&lt;bool&gt;. For a view model with no plugin found for HasSequence, callers
        /// get a PropertyObservable&lt;bool&gt;; with one, they get a
        /// PluginPropertyObservable&lt;bool&gt; built from __e =&gt; __e.HasSequence.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252D2A6D4D79(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // The same name, HasSequence, appears in the lookup, both observables and both
            // lambdas; renaming the property means changing all of them together.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasSequence", 10, false);
            if (plugin is null)
            {
                // The static getter casts object back to CrystalStructureViewModel, so passing any
                // other type into this observable would fail at the cast on the first read.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "HasSequence", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasSequence, true);
            }

            // Plugin path for HasSequence: the plugin gets the member-access body of a fresh
            // expression tree alongside the name and getter.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.HasSequence)).Body,
                "HasSequence",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasSequence,
                false,
                false);
        }

        /// <summary>
        /// Observes IsSavingFrames with the same lookup-then-construct order; the lookup has to
        /// come first because its result picks the observable type.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252C55BB59D8(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // The lookup key is the pair of runtime type and IsSavingFrames, so a different
            // property on the same object can resolve to a different plugin or to none.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsSavingFrames", 10, false);
            if (plugin is null)
            {
                // Built-in path for IsSavingFrames, reading the value through the non-capturing
                // static lambda.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsSavingFrames", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsSavingFrames, true);
            }

            // Plugin path for IsSavingFrames, passing the same name and getter as the built-in
            // path plus the expression body.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.IsSavingFrames)).Body,
                "IsSavingFrames",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsSavingFrames,
                false,
                false);
        }

        /// <summary>
        /// Observes IsPlaying; this helper serves both call sites bound to the two-attribute
        /// interceptor.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252C5A41F7CA(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // Runs once per intercepted call, so each of the two call sites does its own plugin
            // lookup.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsPlaying", 10, false);
            if (plugin is null)
            {
                // Built-in path for IsPlaying when the lookup returns null.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsPlaying", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsPlaying, true);
            }

            // Plugin path for IsPlaying, with the expression tree rebuilt on this call.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.IsPlaying)).Body,
                "IsPlaying",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsPlaying,
                false,
                false);
        }

        /// <summary>
        /// Observes HasSelection following the same two-way choice.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252D07BC53AA(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // The lookup for HasSelection uses the instance's runtime type.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasSelection", 10, false);
            if (plugin is null)
            {
                // Built-in path for HasSelection.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "HasSelection", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasSelection, true);
            }

            // Plugin path for HasSelection.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.HasSelection)).Body,
                "HasSelection",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasSelection,
                false,
                false);
        }

        /// <summary>
        /// Observes CanDeleteSelectedBonds; the property name is repeated verbatim in each of the
        /// five places it occurs below.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252C5E0EBE06(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // A plugin found for this name on the runtime type switches the result to the
            // plugin-backed observable.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanDeleteSelectedBonds", 10, false);
            if (plugin is null)
            {
                // Built-in path for CanDeleteSelectedBonds.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "CanDeleteSelectedBonds", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanDeleteSelectedBonds, true);
            }

            // Plugin path for CanDeleteSelectedBonds.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.CanDeleteSelectedBonds)).Body,
                "CanDeleteSelectedBonds",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanDeleteSelectedBonds,
                false,
                false);
        }

        /// <summary>
        /// Observes HasRemovedBonds with the same construction order.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252C3BC16D16(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // Plugin lookup for HasRemovedBonds.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasRemovedBonds", 10, false);
            if (plugin is null)
            {
                // Built-in path for HasRemovedBonds.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "HasRemovedBonds", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasRemovedBonds, true);
            }

            // Plugin path for HasRemovedBonds.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.HasRemovedBonds)).Body,
                "HasRemovedBonds",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).HasRemovedBonds,
                false,
                false);
        }

        /// <summary>
        /// Observes CanUndo; it shares no state with the CanRedo helper, so the two streams are
        /// built and looked up independently.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252CB714A584(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // Plugin lookup for CanUndo.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanUndo", 10, false);
            if (plugin is null)
            {
                // Built-in path for CanUndo.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "CanUndo", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanUndo, true);
            }

            // Plugin path for CanUndo.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.CanUndo)).Body,
                "CanUndo",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanUndo,
                false,
                false);
        }

        /// <summary>
        /// Observes CanRedo with the same pattern.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252D1CF50F06(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // Plugin lookup for CanRedo.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanRedo", 10, false);
            if (plugin is null)
            {
                // Built-in path for CanRedo.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "CanRedo", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanRedo, true);
            }

            // Plugin path for CanRedo.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.CanRedo)).Body,
                "CanRedo",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).CanRedo,
                false,
                false);
        }

        /// <summary>
        /// Observes IsCoordinationMode with the same lookup-then-construct order as every helper
        /// above.
        /// </summary>
        private static global::System.IObservable<bool> __WhenAnyValue_0000252C9E30E050(global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
            // Plugin lookup for IsCoordinationMode on the instance's runtime type.
            var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsCoordinationMode", 10, false);
            if (plugin is null)
            {
                // Built-in path for IsCoordinationMode, reading through the static cast lambda.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsCoordinationMode", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsCoordinationMode, true);
            }

            // Plugin path for IsCoordinationMode, passing the member-access body of __e =>
            // __e.IsCoordinationMode together with the name and getter.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>) (__e => __e.IsCoordinationMode)).Body,
                "IsCoordinationMode",
                static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsCoordinationMode,
                false,
                false);
        }
    }
}
