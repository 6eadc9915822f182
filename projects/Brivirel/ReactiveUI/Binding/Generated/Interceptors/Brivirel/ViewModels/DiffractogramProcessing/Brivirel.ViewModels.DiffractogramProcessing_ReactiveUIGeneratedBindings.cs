/*
 * Builds five private factories that each take a DiffractogramProcessingViewModel and a
 * two-argument bool selector, and return a stream of that selector's results. Each method observes
 * exactly two bool values and passes both streams, with the selector, to a CombineLatestSignal. A
 * value can be a property of the view model itself, or a property of an object held in one of the
 * view model's properties. For each view-model property observed, the code asks
 * ObservationAffinityChecker for a plugin matching the runtime type and property name, and uses a
 * PluginPropertyObservable when one is found or a plain PropertyObservable when none is. A nested
 * value feeds the parent property's stream into a SwitchMapSignal and wraps the result in a
 * UniqueSignal with the default bool comparer. The class has no fields, so calls share no state
 * and each call builds a fresh set of observables.
 */
#nullable enable
#pragma warning disable CA1822, CS0618

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The attribute excludes the whole class, including all five methods, from code-coverage
/// measurement.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Combines Curves.HasData, read through whatever ChartSeriesViewModel Curves holds, with the
    /// view model's own IsBusy. The selector receives them in that order: with HasData true and
    /// IsBusy false it is called as selector(true, false).
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_0000350999739631(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // This is the fallback observer of Curves. It is built before the plugin lookup but is the
        // chain's source only when that lookup returns null.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel> _head0 = new(obj, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false);
        // The lookup keys on the runtime type returned by GetType, so a subclass of the view model
        // can match a different plugin than the declared type would. If obj is null, this call
        // throws NullReferenceException.
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Curves", 10, false);
        // The Curves stream drives the SwitchMapSignal, whose static factory builds a new HasData
        // observer for each ChartSeriesViewModel it is handed. On the plugin path, the observable
        // also gets the body of the expression e => e.Curves, the property name and a getter, with
        // beforeChange false and replayLatest true.
        global::System.IObservable<bool> _chain0 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>(
            _plugin0 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(_plugin0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>>)(__e => __e.Curves)).Body, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, beforeChange: false, replayLatest: true)
                : _head0,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "HasData", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).HasData, true)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // IsBusy sits directly on the view model, so it needs no switching step, only the same
        // choice between plugin and fallback.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool> _head1 = new(obj, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, true);
        // This is a separate lookup for IsBusy, because a plugin found for Curves is not assumed
        // to cover another property.
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "IsBusy", 10, false);
        // This leaf is not wrapped in UniqueSignal and reaches the combiner as the chosen
        // observable emits it.
        global::System.IObservable<bool> _leaf1 = _plugin1 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(_plugin1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.IsBusy)).Body, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, beforeChange: false, replayLatest: true)
                : _head1;
        // chain0 is passed first and leaf1 second, which fixes the selector's argument order.
        // Swapping them would change the result of any selector that is not symmetric.
        return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(_chain0, _leaf1, selector);
    }
    /// <summary>
    /// Both inputs come through the same Curves object: HasData first, InsufficientCurveCount
    /// second. The HasData observer here passes false as its last argument where the first method
    /// passes true, so the two methods are not interchangeable even for their HasData half.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003509C6A71223(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // Curves gets its own fallback and plugin lookup for the first input, the same as in the
        // first method.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel> _head0 = new(obj, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Curves", 10, false);
        global::System.IObservable<bool> _chain0 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>(
            _plugin0 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(_plugin0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>>)(__e => __e.Curves)).Body, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, beforeChange: false, replayLatest: true)
                : _head0,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "HasData", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).HasData, false)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Curves is observed a second time, with a new fallback and a second lookup, so the two
        // inputs keep independent subscriptions to one property instead of sharing a stream.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel> _head1 = new(obj, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Curves", 10, false);
        // When Curves is replaced, this chain moves its InsufficientCurveCount observer to the new
        // object, just as chain0 moves its HasData observer.
        global::System.IObservable<bool> _leaf1 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>(
            _plugin1 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(_plugin1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>>)(__e => __e.Curves)).Body, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, beforeChange: false, replayLatest: true)
                : _head1,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "InsufficientCurveCount", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).InsufficientCurveCount, false)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // The selector is called as selector(HasData, InsufficientCurveCount). Because both values
        // come through Curves, replacing Curves can update both inputs.
        return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(_chain0, _leaf1, selector);
    }
    /// <summary>
    /// Pairs SearchMatchMode.HasFiles with the view model's own IsBusy. The layout matches the
    /// first method, with SearchMatchModeViewModel in place of ChartSeriesViewModel.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_0000350966C2EB51(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // This is the fallback observer for SearchMatchMode, used only when no plugin is found.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel> _head0 = new(obj, "SearchMatchMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, false);
        // The plugin lookup for SearchMatchMode follows the same rule as every other view-model
        // property in this class.
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SearchMatchMode", 10, false);
        // Each SearchMatchModeViewModel that arrives gets a fresh HasFiles observer from the
        // static factory, which casts its object argument back to SearchMatchModeViewModel to read
        // the value.
        global::System.IObservable<bool> _chain0 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel, bool>(
            _plugin0 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>(_plugin0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>>)(__e => __e.SearchMatchMode)).Body, "SearchMatchMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, beforeChange: false, replayLatest: true)
                : _head0,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "HasFiles", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel)__o).HasFiles, true)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // IsBusy is observed exactly as in the first method, with its own fallback.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool> _head1 = new(obj, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, true);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "IsBusy", 10, false);
        // The IsBusy stream is again passed straight to the combiner, without deduplication.
        global::System.IObservable<bool> _leaf1 = _plugin1 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(_plugin1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.IsBusy)).Body, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, beforeChange: false, replayLatest: true)
                : _head1;
        // The selector is called as selector(HasFiles, IsBusy): for example, with HasFiles true
        // and IsBusy true it is called as selector(true, true).
        return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(_chain0, _leaf1, selector);
    }
    /// <summary>
    /// Both inputs are nested, through two different view-model properties: SearchMatchMode.HasData
    /// first and Instrument.Is2DValid second. Each has its own plugin lookup, switching chain and
    /// UniqueSignal wrapper.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003509B6FE292F(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // This is the fallback observer for SearchMatchMode, used for the HasData chain.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel> _head0 = new(obj, "SearchMatchMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SearchMatchMode", 10, false);
        // The HasData observer for SearchMatchModeViewModel passes false as its last argument.
        global::System.IObservable<bool> _chain0 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel, bool>(
            _plugin0 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>(_plugin0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>>)(__e => __e.SearchMatchMode)).Body, "SearchMatchMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, beforeChange: false, replayLatest: true)
                : _head0,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "HasData", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel)__o).HasData, false)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Instrument is a second parent property, so it gets a separate fallback observer and
        // lookup.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel> _head1 = new(obj, "Instrument", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Instrument, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Instrument", 10, false);
        // Each InstrumentalToolViewModel that Instrument holds gets a new Is2DValid observer, so
        // replacing Instrument affects only this input and not the SearchMatchMode chain.
        global::System.IObservable<bool> _leaf1 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, bool>(
            _plugin1 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel>(_plugin1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel>>)(__e => __e.Instrument)).Body, "Instrument", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Instrument, beforeChange: false, replayLatest: true)
                : _head1,
            static __e => new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__e, "Is2DValid", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).Is2DValid, false)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // The selector is called as selector(HasData, Is2DValid): for example, with
        // SearchMatchMode.HasData false and Instrument.Is2DValid true it is called as
        // selector(false, true).
        return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(_chain0, _leaf1, selector);
    }
    /// <summary>
    /// Both inputs, HasFiles and IsBusy, are plain properties of the view model, so neither goes
    /// through SwitchMapSignal or UniqueSignal.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_000035090B2F59F1(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // HasFiles is read here from the view model itself, unlike the third method, which reads
        // HasFiles from the SearchMatchMode object.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool> _head0 = new(obj, "HasFiles", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasFiles, true);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "HasFiles", 10, false);
        // As with every direct property in this class, the plugin-backed observable wins whenever
        // the lookup returns one.
        global::System.IObservable<bool> _chain0 = _plugin0 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(_plugin0, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.HasFiles)).Body, "HasFiles", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasFiles, beforeChange: false, replayLatest: true)
                : _head0;
        // IsBusy gets its own fallback and lookup, the same as in the first and third methods.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool> _head1 = new(obj, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, true);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? _plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "IsBusy", 10, false);
        // The chosen IsBusy observable is passed to the combiner as it is.
        global::System.IObservable<bool> _leaf1 = _plugin1 is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(_plugin1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.IsBusy)).Body, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, beforeChange: false, replayLatest: true)
                : _head1;
        // The selector is called as selector(HasFiles, IsBusy), with both values taken from the
        // same view model.
        return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(_chain0, _leaf1, selector);
    }
}
