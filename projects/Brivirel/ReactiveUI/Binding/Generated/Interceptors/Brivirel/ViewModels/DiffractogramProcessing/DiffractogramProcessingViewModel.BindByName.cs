/*
 * Redirects three WhenAnyValue call sites on the diffractogram processing view model to fixed
 * observation chains that never read the property expressions they are handed. Each chain watches
 * the view model's SearchMatch property, either through a plugin returned by
 * ObservationAffinityChecker or through a plain PropertyObservable. It then switches to a change
 * stream exposed by whichever SearchMatchToolViewModel is current. The intercepting methods only
 * forward the monitored object, and in one case the selector, to private builders, so the
 * call-site lambdas and caller-info arguments have no effect on the result. The four-value builder
 * runs four such chains independently and merges them with CombineLatest.
 */
using System;
using System.Linq.Expressions;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// The InterceptsLocation attribute binds this method to the single call location named by its
    /// argument, so other WhenAnyValue calls are not affected. property1 and the caller-info
    /// parameters are there only to match the intercepted signature and are never read. The
    /// observable therefore follows SearchMatch and then SearchMatchPhaseChanged, whatever lambda
    /// the caller wrote.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+28PFAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> __Intercept_WhenAnyValue_000035091271DBAE(this Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Only the monitored instance is passed on; the expression and caller details are dropped
        // here.
        return __WhenAnyValue_000035091271DBAE(objectToMonitor);
    }

    /// <summary>
    /// Builds a SearchMatchPhase stream with the same shape as the builder further down: watch
    /// SearchMatch, switch into the current tool's SearchMatchPhaseChanged stream, then wrap the
    /// result in UniqueSignal with the default comparer.
    /// </summary>
    private static global::System.IObservable<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> __WhenAnyValue_000035099CA3B119(Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        // Fallback source for SearchMatch, built before the plugin lookup so it is ready if no
        // plugin is found. Its getter casts the untyped object back to
        // DiffractogramProcessingViewModel, which holds because obj has that parameter type.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> step1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        // The lookup uses the runtime type of obj, so a subclass may get a different plugin than
        // the declared type would. The ! only silences the nullable warning: a null obj throws
        // NullReferenceException at GetType.
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        // When a plugin is returned, PluginPropertyObservable gets the body of an expression tree
        // for __e.SearchMatch (the member access itself), plus the same property name and getter.
        // Otherwise step1 is used as is. Either way obs1 emits the SearchMatchToolViewModel
        // instances held in SearchMatch.
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs1 = plugin1 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step1;
        // SwitchMapSignal maps each emitted tool to that tool's SearchMatchPhaseChanged stream, so
        // when SearchMatch is given a new tool, the phases come from the new tool. The lambda
        // dereferences the tool directly. UniqueSignal judges equal values with
        // EqualityComparer<SearchMatchPhase>.Default, which means SearchMatchPhase's own Equals.
        global::System.IObservable<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> signal = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(obs1, __object => (__object)
                    .SearchMatchPhaseChanged),
            global::System.Collections.Generic.EqualityComparer<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>.Default);
        return signal;
    }

    /// <summary>
    /// Builder used by the interceptor above. Each call builds a fresh chain, so two intercepted
    /// calls yield independent pipelines with their own SearchMatch observation.
    /// </summary>
    private static global::System.IObservable<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> __WhenAnyValue_000035091271DBAE(Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> step1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs1 = plugin1 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step1;
        global::System.IObservable<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> signal = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(obs1, __object => (__object)
                    .SearchMatchPhaseChanged),
            global::System.Collections.Generic.EqualityComparer<Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>.Default);
        return signal;
    }

    /// <summary>
    /// Intercepts a four-property WhenAnyValue. The four expressions and their caller-argument
    /// strings are not read, so the result always combines FitModeChanged,
    /// IsPeakDisplayVisibleChanged, IsUsedByProgramChanged and IsReliabilityFactorVisibleChanged of
    /// the current SearchMatch tool, in that order, whichever properties the call site lists.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+28DHAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem, bool, bool, bool>> __Intercept_WhenAnyValue_0000350919C5BE94(this Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem>> property1, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property2, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property3, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property4, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property4")] string property4Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // As with the single-value interceptor, only objectToMonitor reaches the builder.
        return __WhenAnyValue_0000350919C5BE94(objectToMonitor);
    }

    /// <summary>
    /// Builds four independent chains, each with its own SearchMatch observation and plugin lookup.
    /// They differ only in which change stream of the tool they switch into and in the value type.
    /// Because no SearchMatch source is shared, each chain sees a replacement of SearchMatch on its
    /// own.
    /// </summary>
    private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem, bool, bool, bool>> __WhenAnyValue_0000350919C5BE94(Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        // First SearchMatch source, feeding the fit mode chain.
        global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> step1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs1 = plugin1 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin1, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step1;
        // Fit mode chain: it follows the same pattern as the single-value builder, but switches
        // into FitModeChanged and judges SearchMatchFitModeItem values through that type's Equals
        // via EqualityComparer.Default.
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem> signal1 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem>(obs1, __object => (__object)
                    .FitModeChanged),
            global::System.Collections.Generic.EqualityComparer<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem>.Default);
        // Second SearchMatch source, for the peak display chain. It repeats the same getter and
        // lookup arguments as the first, so plugin2 comes from the same query as plugin1.
        var step2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs2 = plugin2 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin2, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step2;
        // Peak display chain: it switches into IsPeakDisplayVisibleChanged of the current tool.
        // The bool comparer compares by value, so true and true count as equal.
        global::System.IObservable<bool> signal2 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, bool>(obs2, __object => (__object)
                    .IsPeakDisplayVisibleChanged),
            global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Third SearchMatch source, for the used-by-program chain, built the same way as the first
        // two.
        var step3 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin3 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs3 = plugin3 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin3, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step3;
        // Used-by-program chain: it switches into IsUsedByProgramChanged and is filtered with the
        // value comparer for bool.
        global::System.IObservable<bool> signal3 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, bool>(obs3, __object => (__object)
                    .IsUsedByProgramChanged),
            global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Fourth SearchMatch source, for the reliability factor chain.
        var step4 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(obj, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
        global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? plugin4 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj!.GetType(), "SearchMatch", 10, false);
        global::System.IObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel> obs4 = plugin4 is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(plugin4, obj, ((global::System.Linq.Expressions.LambdaExpression)((global::System.Linq.Expressions.Expression<global::System.Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(__e => __e.SearchMatch))!).Body, "SearchMatch", __o => ((Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true) : step4;
        // Reliability factor chain: it switches into IsReliabilityFactorVisibleChanged of the
        // current tool, with the same bool comparer.
        global::System.IObservable<bool> signal4 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(
            new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, bool>(obs4, __object => (__object)
                    .IsReliabilityFactorVisibleChanged),
            global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Merges the four signals into PropertyValues, with p1 to p4 taken in signal order.
        // Reordering the signals or the selector parameters changes which property lands in which
        // slot. For example, fit mode F, peak display true, used-by-program false and reliability
        // factor true give PropertyValues(F, true, false, true).
        return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(signal1, signal2, signal3, signal4, (Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem p1, bool p2, bool p3, bool p4) => new global::ReactiveUI.Binding.Reactive.PropertyValues<Brivirel.ViewModels.DiffractogramProcessing.SearchMatchFitModeItem, bool, bool, bool>(p1, p2, p3, p4));
    }

    /// <summary>
    /// Intercepts a three-property WhenAnyValue whose selector takes a bool and two strings. Like
    /// the other two, it ignores the three expressions and the caller info.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2/jSAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_00003509C4E2D278(this Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, string>> property2, Expression<Func<Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, string>> property3, Func<bool, string, string, bool> selector, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Forwards obj and the selector to the builder with the matching suffix. The selector is
        // the only caller-supplied behaviour that reaches the observable: how values are combined
        // comes from the call site, but which properties are watched cannot, because the
        // expressions are not passed on.
        return __WhenAnyValue_00003509C4E2D278(objectToMonitor, selector);
    }
}
