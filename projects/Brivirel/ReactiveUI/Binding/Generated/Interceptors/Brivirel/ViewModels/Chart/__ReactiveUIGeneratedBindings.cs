/*
 * Turns WhenAnyValue calls at specific call sites into direct observables of one fixed property
 * each: Focused on ChartFocusViewModel, IsDetached on DetachToWindowViewModel and SelectedIndex on
 * ChartViewModelBase. Each intercept method hands only the target object to a private builder
 * method. The builder asks ObservationAffinityChecker for a plugin for the object's runtime type
 * and the property name. With no plugin, the builder returns a PropertyObservable that reads the
 * property through a static getter. With a plugin, it returns a PluginPropertyObservable that
 * carries the plugin, an expression for the property access and the same getter. No state is
 * shared between the methods.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Chart
{
    /// <summary>
    /// Keeps these forwarding methods out of code coverage figures.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Each InterceptsLocation attribute names one call site, so both of these call sites are
        /// redirected to this one method and must match its signature.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "fdNhLXhzs+tHsnUufApxtBoEAABDaGFydEZvY3VzVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "fdNhLXhzs+tHsnUufApxtP4EAABDaGFydEZvY3VzVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000017BDDA240F05(this global::Brivirel.ViewModels.Chart.ChartFocusViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Chart.ChartFocusViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // The watched property is fixed to Focused in the builder, so property1 and the
            // caller-information parameters are taken only to match the intercepted call and are
            // not read.
            return __WhenAnyValue_000017BDDA240F05(objectToMonitor);
        }

        private static global::System.IObservable<bool> __WhenAnyValue_000017BDDA240F05(global::Brivirel.ViewModels.Chart.ChartFocusViewModel obj)
        {
            // The lookup uses obj.GetType(), so a subclass instance is checked by its own runtime
            // type; a null obj throws NullReferenceException here before any observable exists.
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin_ = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Focused", 10, false);
            if (plugin_ is null)
            {
                // The getter lambda is static and receives the object as a parameter, so it
                // captures nothing; useWeakReference: true is passed for this fallback path only.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "Focused", static __o => ((global::Brivirel.ViewModels.Chart.ChartFocusViewModel)__o!).Focused, useWeakReference: true);
            }
            // Copies the plugin into a non-nullable local now that the null case has returned.
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty plugin = plugin_;
            global::Brivirel.ViewModels.Chart.ChartFocusViewModel sender = obj;
            // The parameter "__e" exists only to build the member-access expression below.
            var senderParam = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Brivirel.ViewModels.Chart.ChartFocusViewModel), "__e");
            // Only the lambda's Body, the bare property access on "__e", is passed along;
            // GetMethod with an empty type array finds the public parameterless get_Focused, and
            // the ! assumes that lookup succeeds.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                sender,
                global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Brivirel.ViewModels.Chart.ChartFocusViewModel, bool>>(global::System.Linq.Expressions.Expression.Property(senderParam, typeof(global::Brivirel.ViewModels.Chart.ChartFocusViewModel).GetMethod("get_Focused", [])!), [senderParam]).Body,
                "Focused",
                static __o => ((global::Brivirel.ViewModels.Chart.ChartFocusViewModel)__o!).Focused,
                weakReferenceAware: false,
                is1ParameterHomogenous: false);
        }

        /// <summary>
        /// Same pattern as the Focused interceptor, for two call sites that watch IsDetached on
        /// DetachToWindowViewModel.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "fdNhLXhzs+tHsnUufApxtEwEAABDaGFydEZvY3VzVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "fdNhLXhzs+tHsnUufApxtC0FAABDaGFydEZvY3VzVmlld01vZGVsLmNz")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFF031DC3FC3B3(this global::Brivirel.ViewModels.Base.DetachToWindowViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Base.DetachToWindowViewModel, bool>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the target object is forwarded; the expression and caller information are not
            // read.
            return __WhenAnyValue_7FFFF031DC3FC3B3(objectToMonitor);
        }

        private static global::System.IObservable<bool> __WhenAnyValue_7FFFF031DC3FC3B3(global::Brivirel.ViewModels.Base.DetachToWindowViewModel obj)
        {
            // The runtime type of obj is checked, so a subclass of DetachToWindowViewModel may get
            // a different plugin than the base type would.
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin_ = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsDetached", 10, false);
            if (plugin_ is null)
            {
                // Fallback path when no plugin is found: reads IsDetached directly and uses a weak
                // reference.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsDetached", static __o => ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o!).IsDetached, useWeakReference: true);
            }
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty plugin = plugin_;
            global::Brivirel.ViewModels.Base.DetachToWindowViewModel sender = obj;
            var senderParam = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Brivirel.ViewModels.Base.DetachToWindowViewModel), "__e");
            // Unlike the other two builders, this getter lookup passes Public | NonPublic |
            // Instance binding flags with Type.EmptyTypes, so a non-public get_IsDetached is also
            // found.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                plugin,
                sender,
                global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Brivirel.ViewModels.Base.DetachToWindowViewModel, bool>>(global::System.Linq.Expressions.Expression.Property(senderParam, typeof(global::Brivirel.ViewModels.Base.DetachToWindowViewModel).GetMethod("get_IsDetached", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Type.EmptyTypes, null)!), [senderParam]).Body,
                "IsDetached",
                static __o => ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o!).IsDetached,
                weakReferenceAware: false,
                is1ParameterHomogenous: false);
        }

        /// <summary>
        /// A single call site is redirected here, watching the int property SelectedIndex on
        /// ChartViewModelBase.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "0sbFRCW1PiiyZVVgYBxVm+4PAABDaGFydFZpZXdNb2RlbEJhc2UuY3M=")]
        internal static global::System.IObservable<int> __Intercept_WhenAnyValue_7FFFF89A46B46C8E(this global::Brivirel.ViewModels.Chart.ChartViewModelBase objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Chart.ChartViewModelBase, int>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the target object is forwarded, as in the other interceptors.
            return __WhenAnyValue_7FFFF89A46B46C8E(objectToMonitor);
        }

        private static global::System.IObservable<int> __WhenAnyValue_7FFFF89A46B46C8E(global::Brivirel.ViewModels.Chart.ChartViewModelBase obj)
        {
            // For example, an instance of a ChartViewModelBase subclass is looked up by that
            // subclass type together with "SelectedIndex".
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin_ = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedIndex", 10, false);
            if (plugin_ is null)
            {
                // Fallback path when no plugin is found: the observable yields int values read
                // through the static getter and uses a weak reference.
                return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(obj, "SelectedIndex", static __o => ((global::Brivirel.ViewModels.Chart.ChartViewModelBase)__o!).SelectedIndex, useWeakReference: true);
            }
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty plugin = plugin_;
            global::Brivirel.ViewModels.Chart.ChartViewModelBase sender = obj;
            var senderParam = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Brivirel.ViewModels.Chart.ChartViewModelBase), "__e");
            // The expression body reaches get_SelectedIndex through the public-only GetMethod
            // overload, so it needs a public parameterless getter.
            return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(
                plugin,
                sender,
                global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Brivirel.ViewModels.Chart.ChartViewModelBase, int>>(global::System.Linq.Expressions.Expression.Property(senderParam, typeof(global::Brivirel.ViewModels.Chart.ChartViewModelBase).GetMethod("get_SelectedIndex", [])!), [senderParam]).Body,
                "SelectedIndex",
                static __o => ((global::Brivirel.ViewModels.Chart.ChartViewModelBase)__o!).SelectedIndex,
                weakReferenceAware: false,
                is1ParameterHomogenous: false);
        }
    }
}
