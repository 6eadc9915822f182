#pragma warning disable // Disable all warnings to avoid conflicts with user code.
#nullable disable // Disable nullable to avoid conflicts with user code.
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Provides generated binding interceptors for ReactiveUI observables and commands.
/// </summary>
internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Builds one bool stream from two nested members: the IsHidden of whatever Curves holds, and
    /// the IsCalculationCompleted of whatever ProfileFit holds. Both are combined through the
    /// caller's selector. The selector runs only after each side has produced at least one value,
    /// because CombineLatest waits for every input before its first output. After that, it runs
    /// again on each new value from either side.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_000035098FE5C7E8(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool> selector)
    {
        // The plain property observable is always constructed here, even when a plugin is found
        // below and this instance goes unused. This differs from the single-property methods
        // further down, which build the fallback only in the else branch.
        var fullNamePropertyOavbl = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(obj, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false);
        // An observation plugin for this type and property, if one is found, wins over the plain
        // property observable. The same priorityOffset of 10 and isExpression false are passed for
        // every property in this file, so all of them resolve by the same rule.
        var fullNamePropertyP = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Curves", priorityOffset: 10, isExpression: false);
        // The expression body handed to the plugin must name the same member as the string and the
        // getter beside it. If one of the three is renamed alone, the plugin and the fallback
        // would observe different members.
        var fullNameOp = fullNamePropertyP is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>(fullNamePropertyP, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel>>)(__e => __e.Curves)).Body, "Curves", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Curves, false, true)
                : fullNamePropertyOavbl;
        // The switch-map follows the current Curves instance. When Curves is replaced, the
        // subscription to the old instance's IsHidden.Changed is dropped and the new one's is
        // used, so a stale series can no longer drive the result. UniqueSignal with the default
        // bool comparer then holds back a value equal to the one just sent. For example, true,
        // true, false reaches the combiner as true, false.
        var fullNameOdk = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>(fullNameOp, static fullNameEd => fullNameEd.IsHidden.Changed), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Same pattern for ProfileFit: watch the reference itself first, then switch into the
        // inner boolean of whichever instance it currently holds.
        var fullNamePropertyOkyuc = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel>(obj, "ProfileFit", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).ProfileFit, false);
        var fullNamePropertyPp = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ProfileFit", priorityOffset: 10, isExpression: false);
        var fullNameOuq = fullNamePropertyPp is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel>(fullNamePropertyPp, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel>>)(__e => __e.ProfileFit)).Body, "ProfileFit", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).ProfileFit, false, true)
                : fullNamePropertyOkyuc;
        // Deduplicated like the Curves branch. A repeated IsCalculationCompleted value, or an
        // equal value coming from a newly assigned ProfileFit, does not re-run the selector.
        var fullNameOxn = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>(fullNameOuq, static fullNameOg => fullNameOg.IsCalculationCompleted.Changed), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // Order matters here: the Curves-derived value is the selector's first argument and the
        // ProfileFit-derived value is its second. Swapping them swaps the meaning of the two
        // parameters in the caller's lambda.
        var fullNameOce = new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, bool>(fullNameOdk, fullNameOxn, selector);
        return fullNameOce;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property2">Second property expression.</param>
    /// <param name="property3">Third property expression.</param>
    /// <param name="selector">Function to transform the combined values.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="property2Expression">The expression string for the second property (automatically captured).</param>
    /// <param name="property3Expression">The expression string for the third property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the triple property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+2wyWAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_00003508E234AD67
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property2,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property3,
        global::System.Func<bool, bool, bool, bool> selector,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property3))] string property3Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_00003508E234AD67(objectToMonitor, selector);

    /// <summary>
    /// Combines three inputs into one bool: HasSelection, IsBusy, and
    /// IsInstrumentalCorrectionEnabled on the current Instrument. The result is fed in that order
    /// to the caller's selector. As with any CombineLatest, nothing is emitted until all three
    /// inputs have produced a value.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003508E234AD67(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, global::System.Func<bool, bool, bool, bool> selector)
    {
        // HasSelection and IsBusy are read straight off the view model. Unlike Instrument, they
        // need no switch-map, because they are plain booleans rather than references to a nested
        // object.
        var fullNamePropertyOyhwu = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "HasSelection", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasSelection, true);
        // Plugin lookup is done per property, so HasSelection, IsBusy and Instrument may each end
        // up with a different observation mechanism on the same object.
        var fullNameP = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasSelection", priorityOffset: 10, isExpression: false);
        var fullNameOag = fullNameP is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(fullNameP, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.HasSelection)).Body, "HasSelection", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasSelection, false, true)
                : fullNamePropertyOyhwu;
        // Built the same way as HasSelection. Only the property name, the expression body and the
        // getter change.
        var fullNamePropertyOzp = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, true);
        var fullNamePropertyPi = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsBusy", priorityOffset: 10, isExpression: false);
        var fullNameOxx = fullNamePropertyPi is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(fullNamePropertyPi, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.IsBusy)).Body, "IsBusy", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).IsBusy, false, true)
                : fullNamePropertyOzp;
        // Instrument is observed as a reference, so assigning a new InstrumentalToolViewModel is
        // seen and rerouted below.
        var fullNamePropertyPak = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel>(obj, "Instrument", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Instrument, false);
        var fullNamePropertyPj = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Instrument", priorityOffset: 10, isExpression: false);
        var fullNamePad = fullNamePropertyPj is not null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel>(fullNamePropertyPj, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel>>)(__e => __e.Instrument)).Body, "Instrument", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Instrument, false, true)
                : fullNamePropertyPak;
        // When Instrument changes, the switch-map drops the old instance's
        // IsInstrumentalCorrectionEnabled.Changed and follows the new one. Only this nested input
        // is passed through UniqueSignal; HasSelection and IsBusy go to the combiner without that
        // filter.
        var fullNamePaf = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, bool>(fullNamePad, static fullNameAc => fullNameAc.IsInstrumentalCorrectionEnabled.Changed), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        // The argument order HasSelection, IsBusy, correction flag must stay matched to the
        // selector's parameter order.
        var fullNamePae = global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest<bool, bool, bool, bool>(fullNameOag, fullNameOxx, fullNamePaf, selector);
        return fullNamePae;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+2xqsAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "t3nqpMOU+bV/Xx/j4gGaFiskAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFEB4860547550
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_7FFFEB4860547550(objectToMonitor);

    /// <summary>
    /// Single-property watcher for IsCustomMode on a ProfileFitToolViewModel. This one method
    /// serves two intercepted call sites, because the interceptor above carries two
    /// InterceptsLocation attributes.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_7FFFEB4860547550(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // The plugin is consulted first. The plain property observable is constructed only when no
        // plugin is returned, so exactly one observable object is created per call.
        var fullNamePropertyPm = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsCustomMode", priorityOffset: 10, isExpression: false);
        // The two branches pass different trailing flags: false, false to the plugin observable
        // and true to the property observable. Keep each set as it stands when editing one branch,
        // since they are not interchangeable.
        var fullNamecn = fullNamePropertyPm is not null
                    ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(fullNamePropertyPm, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>>)(__e => __e.IsCustomMode)).Body, "IsCustomMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsCustomMode, false, false)
                    : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsCustomMode", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsCustomMode, true);
        return fullNamecn;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "t3nqpMOU+bV/Xx/j4gGaFgkgAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFEB491D5165EA
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_7FFFEB491D5165EA(objectToMonitor);

    /// <summary>
    /// Single-property watcher for IsAutoRefinement. It is built like the IsCustomMode watcher;
    /// only the property name, the expression body and the getter change.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_7FFFEB491D5165EA(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // The lookup key is the runtime type from obj.GetType(). A subclass of
        // ProfileFitToolViewModel can therefore resolve to a different plugin than the declared
        // type would.
        var fullNamePropertyPo = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsAutoRefinement", priorityOffset: 10, isExpression: false);
        var fullNamecs = fullNamePropertyPo is not null
                    ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(fullNamePropertyPo, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>>)(__e => __e.IsAutoRefinement)).Body, "IsAutoRefinement", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsAutoRefinement, false, false)
                    : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsAutoRefinement", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsAutoRefinement, true);
        return fullNamecs;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+21WsAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<string> __Intercept_WhenAnyValue_7FFFEB48A64B4C18
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_7FFFEB48A64B4C18(objectToMonitor);

    /// <summary>
    /// Watches CustomScript as a string. No deduplication is applied in this method, so any
    /// filtering of repeated text is left to the caller.
    /// </summary>
    private static global::System.IObservable<string> __WhenAnyValue_7FFFEB48A64B4C18(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // Same plugin-first rule as the other ProfileFitToolViewModel watchers. The string name
        // must match the member used in the expression and the getter.
        var fullNamePropertyPs = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CustomScript", priorityOffset: 10, isExpression: false);
        var fullNamect = fullNamePropertyPs is not null
                    ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(fullNamePropertyPs, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>>)(__e => __e.CustomScript)).Body, "CustomScript", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).CustomScript, false, false)
                    : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>(obj, "CustomScript", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).CustomScript, true);
        return fullNamect;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "t3nqpMOU+bV/Xx/j4gGaFjolAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<string> __Intercept_WhenAnyValue_7FFFEB48A352BEFC
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_7FFFEB48A352BEFC(objectToMonitor);

    /// <summary>
    /// Watches RefinedScript in the same way as CustomScript. The two are kept as separate methods
    /// because each is tied to its own intercepted call site.
    /// </summary>
    private static global::System.IObservable<string> __WhenAnyValue_7FFFEB48A352BEFC(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // With no plugin for RefinedScript, the fallback reads the property through the static
        // getter. It does no reflection on the name at that point.
        var fullNamePropertyP = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RefinedScript", priorityOffset: 10, isExpression: false);
        var fullNamech = fullNamePropertyP is not null
                    ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(fullNamePropertyP, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>>)(__e => __e.RefinedScript)).Body, "RefinedScript", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).RefinedScript, false, false)
                    : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>(obj, "RefinedScript", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).RefinedScript, true);
        return fullNamech;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+29WwAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<double> __Intercept_WhenAnyValue_7FFFE84BB9BD83E2
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, double>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_7FFFE84BB9BD83E2(objectToMonitor);

    /// <summary>
    /// Watches Lambda1 on an InstrumentalToolViewModel as a double. Values pass through unchanged,
    /// with no equality filtering in this method, so equal successive values are not dropped here.
    /// </summary>
    private static global::System.IObservable<double> __WhenAnyValue_7FFFE84BB9BD83E2(global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel obj)
    {
        // Lookup is done against the InstrumentalToolViewModel's runtime type, not the processing
        // view model. This is because the call being intercepted was made on the instrument object
        // itself.
        var fullNamePropertyWe = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Lambda1", priorityOffset: 10, isExpression: false);
        // Keep the property name, the expression body and the getter on Lambda1 together when
        // renaming. A mismatch would make the plugin and fallback paths watch different members.
        var fullName = fullNamePropertyWe is not null
                    ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(fullNamePropertyWe, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, double>>)(__e => __e.Lambda1)).Body, "Lambda1", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).Lambda1, false, false)
                    : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "Lambda1", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel)__o).Lambda1, true);
        return fullName;
    }

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+21m5AABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<double> __Intercept_WhenAnyValue_000035096C29E1F0
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, double>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_000035096C29E1F0(objectToMonitor);

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+287KAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<double> __Intercept_WhenAnyValue_00003508D7E9C8EC
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, double>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_00003508D7E9C8EC(objectToMonitor);

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+29GEAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<double> __Intercept_WhenAnyValue_00003509133308E9
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, double>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_00003509133308E9(objectToMonitor);

    /// <summary>
    /// Intercepts a WhenAnyValue call and provides an optimized observable implementation.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor for property changes.</param>
    /// <param name="property1">First property expression.</param>
    /// <param name="property1Expression">The expression string for the first property (automatically captured).</param>
    /// <param name="callerFilePath">The path of the source file where this method is called (automatically captured).</param>
    /// <param name="callerLineNumber">The line number where this method is called (automatically captured).</param>
    /// <returns>Generated observable for the property changes.</returns>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+2zSFAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<double> __Intercept_WhenAnyValue_00003509301E69A6
    (
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, double>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0
    ) => __WhenAnyValue_00003509301E69A6(objectToMonitor);
}
