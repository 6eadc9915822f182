/*
 * Replaces WhenAnyValue calls on several diffractogram-processing view models with observables
 * built directly for the watched properties. Each internal extension method carries
 * InterceptsLocation attributes, so the calls at those locations bind to it at compile time, and
 * it passes the monitored object to a private builder. Every builder shown makes one observable
 * per property: it asks ObservationAffinityChecker whether a plugin claims that property, and if
 * none does, it watches INotifyPropertyChanged notifications by property name. Single-property
 * builders return that observable as is or map it through a selector, and multi-property builders
 * merge the streams into a PropertyValues tuple. No fields are shown, so each builder call creates
 * new observables and keeps nothing between calls.
 */
using System;
using System.Reactive;
using System.Linq.Expressions;
using ReactiveUI;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Primitives.Core;
using ReactiveUI.Binding.Reactive.Fallback;
using ReactiveUI.Primitives;
using ReactiveUI.Primitives.Reactive.Advanced;
using ReactiveUI.Primitives.Signals;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;
#nullable enable

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Builds a stream of RefineLatticeParameters, RefineUiso, StructureFactorThreshold and
    /// SearchMatchNoiseFactor from one SearchMatchToolViewModel. Each property goes through the
    /// same three steps: build a name-based PropertyObservable, query the affinity checker with the
    /// runtime type and the name, then keep the plugin observable if one comes back. The four
    /// results are combined at the end, and that combining step fixes their order in the tuple.
    /// </summary>
    private static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, bool, double, double>> __WhenAnyValue_000003F8207AC399(global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel obj)
    {
#pragma warning disable MA0138 // Use an override of 'OnNext' instead of 'Subscribe'
        // The hop through object lets this cast compile for any static type. If the instance does
        // not implement INotifyPropertyChanged, the cast throws InvalidCastException here, before
        // any plugin lookup, because this observable is built whether or not it ends up being
        // used.
        var __prop_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "RefineLatticeParameters", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)(object)o).RefineLatticeParameters, true);
        // The lookup uses obj.GetType() rather than the static parameter type, so a subclass
        // instance may get a different plugin. A null obj throws NullReferenceException at this
        // call. The threshold 10 and the false flag are passed unchanged to the checker.
        var __observationInfo_0_RefineLatticeParameters = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RefineLatticeParameters", 10, false);
        // A non-null result selects PluginPropertyObservable. It gets the member-access body of
        // __e => __e.RefineLatticeParameters, the property name and a getter delegate, and the
        // prebuilt __prop_0 is then discarded. The trailing flags are false, true here, while the
        // single-property builders below pass false, false.
        IObservable<global::System.Boolean> __obs_0_RefineLatticeParameters = __observationInfo_0_RefineLatticeParameters is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__observationInfo_0_RefineLatticeParameters, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, bool>>)(__e => __e.RefineLatticeParameters)).Body, "RefineLatticeParameters", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)o).RefineLatticeParameters, false, true) : __prop_0;
        // RefineUiso repeats the same pattern on its own. The plugin choice is made separately for
        // each property, so the four sources may mix plugin-based and name-based observation.
        var __prop_1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "RefineUiso", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)(object)o).RefineUiso, true);
        // The property name string keys both this lookup and the name-based observable above. The
        // lambdas only read the value, so the string and the property must refer to the same
        // member.
        var __observationInfo_1_RefineUiso = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RefineUiso", 10, false);
        IObservable<global::System.Boolean> __obs_1_RefineUiso = __observationInfo_1_RefineUiso is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__observationInfo_1_RefineUiso, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, bool>>)(__e => __e.RefineUiso)).Body, "RefineUiso", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)o).RefineUiso, false, true) : __prop_1;
        // StructureFactorThreshold is typed double. The generic argument, the lambda return type
        // and the Expression<Func<..., double>> cast must all agree, or the ternary below would
        // not type-check.
        var __prop_2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "StructureFactorThreshold", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)(object)o).StructureFactorThreshold, true);
        var __observationInfo_2_StructureFactorThreshold = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "StructureFactorThreshold", 10, false);
        // Both branches of the ternary are assigned to IObservable<double>, so the caller cannot
        // tell which observation path was chosen.
        IObservable<global::System.Double> __obs_2_StructureFactorThreshold = __observationInfo_2_StructureFactorThreshold is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Double>(__observationInfo_2_StructureFactorThreshold, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, double>>)(__e => __e.StructureFactorThreshold)).Body, "StructureFactorThreshold", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)o).StructureFactorThreshold, false, true) : __prop_2;
        // SearchMatchNoiseFactor is the fourth and last source. It is built eagerly like the other
        // three, so the cast rule noted for the first property applies here as well.
        var __prop_3 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "SearchMatchNoiseFactor", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)(object)o).SearchMatchNoiseFactor, true);
        var __observationInfo_3_SearchMatchNoiseFactor = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SearchMatchNoiseFactor", 10, false);
        // As with the others, a null lookup result falls back to __prop_3.
        IObservable<global::System.Double> __obs_3_SearchMatchNoiseFactor = __observationInfo_3_SearchMatchNoiseFactor is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Double>(__observationInfo_3_SearchMatchNoiseFactor, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, double>>)(__e => __e.SearchMatchNoiseFactor)).Body, "SearchMatchNoiseFactor", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)o).SearchMatchNoiseFactor, false, true) : __prop_3;

        // Each emitted PropertyValues is built from the latest value of every source. p1 to p4
        // line up with the argument order: RefineLatticeParameters, RefineUiso,
        // StructureFactorThreshold, SearchMatchNoiseFactor. The lambda is static and captures
        // nothing, so each tuple depends only on those four values.
        return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(__obs_0_RefineLatticeParameters, __obs_1_RefineUiso, __obs_2_StructureFactorThreshold, __obs_3_SearchMatchNoiseFactor, static (p1, p2, p3, p4) => new ReactiveUI.Binding.Reactive.PropertyValues<global::System.Boolean, global::System.Boolean, global::System.Double, global::System.Double>(p1, p2, p3, p4));
#pragma warning restore MA0138 // Use an override of 'OnNext' instead of 'Subscribe'
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.State'
    /// <summary>
    /// Gets the intercepted observable the property "State" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "HC7t1Vsceiqu3QkgUd1sOp0FAABQcm9jZXNzaW5nU3RlcFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState> __Intercept_WhenAnyValue_7FFFF140338BB5DC(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState>> property1,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // An interceptor's signature must match the call it replaces, so property1 and the
        // caller-info parameters are present but never read. The watched property is fixed to
        // State inside the builder, so editing the expression at the call site would have no
        // effect here.
        return __WhenAnyValue_7FFFF140338BB5DC(objectToMonitor);
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.DisabledReason,objectToMonitor.IsRunning'
    /// <summary>
    /// Gets the intercepted observable the property "DisabledReason" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "HC7t1Vsceiqu3QkgUd1sOhAHAABQcm9jZXNzaW5nU3RlcFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>> __Intercept_WhenAnyValue_7FFFF13FE3C8D561(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, string>> property1,
        System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>> property2,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // This method replaces a two-property WhenAnyValue on ProcessingStepViewModel. Both
        // expressions and the caller-info values are ignored, and the builder hard-wires
        // DisabledReason first and IsRunning second.
        return __WhenAnyValue_7FFFF13FE3C8D561(objectToMonitor);
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.StepDisabledReason,objectToMonitor.IsRunning'
    /// <summary>
    /// Gets the intercepted observable the property "StepDisabledReason" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "HC7t1Vsceiqu3QkgUd1sOu8HAABQcm9jZXNzaW5nU3RlcFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>> __Intercept_WhenAnyValue_7FFFF1402759BD07(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, string>> property1,
        System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>> property2,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // This has the same shape as the DisabledReason interceptor above, but it is bound to a
        // different call site and a builder that reads StepDisabledReason instead. Its result type
        // is also PropertyValues<string, bool>.
        return __WhenAnyValue_7FFFF1402759BD07(objectToMonitor);
    }

    /// <summary>
    /// Builds the State stream alone. With no combining step, the caller receives
    /// ProcessingStepState values directly rather than a tuple.
    /// </summary>
    private static IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState> __WhenAnyValue_7FFFF140338BB5DC(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
    {
#pragma warning disable MA0138 // Use an override of 'OnNext' instead of 'Subscribe'
        // Unlike the multi-property builders, nothing is built before this lookup. The name-based
        // observable exists only in the fallback branch of the ternary below.
        var __observationInfo_0_State = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "State", 10, false);
        // On the plugin path the trailing flags are false, false. The fallback casts obj to
        // INotifyPropertyChanged, so InvalidCastException is possible only when no plugin was
        // found and the instance lacks that interface.
        IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState> __obs_0_State = __observationInfo_0_State is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState>(__observationInfo_0_State, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState>>)(__e => __e.State)).Body, "State", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)o).State, false, false) : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepState>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "State", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)(object)o).State, true);

        // The chosen observable is returned with no selector and no further operator applied in
        // this method.
        return __obs_0_State;
#pragma warning restore MA0138 // Use an override of 'OnNext' instead of 'Subscribe'
    }

    /// <summary>
    /// Builds a stream of DisabledReason and IsRunning pairs. In the final lambda, p1 is
    /// DisabledReason and p2 is IsRunning.
    /// </summary>
    private static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>> __WhenAnyValue_7FFFF13FE3C8D561(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
    {
        // This is built eagerly, as in the four-property builder, so the InvalidCastException case
        // applies even when a plugin is found on the next line.
        var __prop_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "DisabledReason", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)(object)o).DisabledReason, true);
        var __observationInfo_0_DisabledReason = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "DisabledReason", 10, false);
        // A non-null lookup result replaces __prop_0 with a PluginPropertyObservable that receives
        // the DisabledReason member expression and getter.
        IObservable<global::System.String> __obs_0_DisabledReason = __observationInfo_0_DisabledReason is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.String>(__observationInfo_0_DisabledReason, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, string>>)(__e => __e.DisabledReason)).Body, "DisabledReason", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)o).DisabledReason, false, true) : __prop_0;
        // IsRunning is also watched by the StepDisabledReason builder below. Each builder call
        // creates its own IsRunning observable, so the two streams share no observable instance.
        var __prop_1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "IsRunning", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)(object)o).IsRunning, true);
        var __observationInfo_1_IsRunning = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", 10, false);
        // Both branches produce IObservable<bool>, so the combining step below does not depend on
        // which path was taken.
        IObservable<global::System.Boolean> __obs_1_IsRunning = __observationInfo_1_IsRunning is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__observationInfo_1_IsRunning, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)o).IsRunning, false, true) : __prop_1;

        // CombineLatestSignal is constructed directly here, not through the
        // LinqExtensions.CombineLatest call the four-property builder uses. Its third type
        // argument, PropertyValues<string, bool>, must match the builder's return type.
        return new CombineLatestSignal<string, bool, global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>>(__obs_0_DisabledReason, __obs_1_IsRunning, static (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<global::System.String, global::System.Boolean>(p1, p2));
    }

    /// <summary>
    /// This is identical to the DisabledReason builder except for the first property, which here is
    /// StepDisabledReason.
    /// </summary>
    private static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>> __WhenAnyValue_7FFFF1402759BD07(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
    {
        // StepDisabledReason is read through the ProcessingStepViewModel cast. The name string
        // keys the notification filter and is passed unchanged to the plugin lookup.
        var __prop_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "StepDisabledReason", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)(object)o).StepDisabledReason, true);
        var __observationInfo_0_StepDisabledReason = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "StepDisabledReason", 10, false);
        // The fallback is __prop_0, which was built one line earlier whether or not a plugin is
        // found.
        IObservable<global::System.String> __obs_0_StepDisabledReason = __observationInfo_0_StepDisabledReason is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.String>(__observationInfo_0_StepDisabledReason, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, string>>)(__e => __e.StepDisabledReason)).Body, "StepDisabledReason", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)o).StepDisabledReason, false, true) : __prop_0;
        var __prop_1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "IsRunning", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)(object)o).IsRunning, true);
        // IsRunning is looked up again for this call and not reused from the other builder.
        var __observationInfo_1_IsRunning = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", 10, false);
        IObservable<global::System.Boolean> __obs_1_IsRunning = __observationInfo_1_IsRunning is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__observationInfo_1_IsRunning, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)o).IsRunning, false, true) : __prop_1;

        // Each emitted PropertyValues holds StepDisabledReason as its first value and IsRunning as
        // its second.
        return new CombineLatestSignal<string, bool, global::ReactiveUI.Binding.Reactive.PropertyValues<string, bool>>(__obs_0_StepDisabledReason, __obs_1_IsRunning, static (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<global::System.String, global::System.Boolean>(p1, p2));
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.RefinedScript'
    /// <summary>
    /// Gets the intercepted observable the property "RefinedScript" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "t3nqpMOU+bV/Xx/j4gGaFnYXAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<bool> __Intercept_WhenAnyValue_7FFFEB48A352BEFC(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>> property1,

        global::System.Func<string, bool> selector,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Unlike the other interceptors, this one passes on the caller's selector, so the
        // conversion from RefinedScript to bool is still decided at the call site. Only the
        // property expression and the caller-info parameters are ignored.
        return __WhenAnyValue_7FFFEB48A352BEFC(objectToMonitor, selector);
    }

    /// <summary>
    /// Builds the RefinedScript string stream and maps each value through selector to a bool, so no
    /// raw strings reach the caller.
    /// </summary>
    private static IObservable<bool> __WhenAnyValue_7FFFEB48A352BEFC(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj, global::System.Func<string, bool> selector)
    {
        // The plugin lookup uses the runtime type of the ProfileFitToolViewModel instance and the
        // name RefinedScript.
        var __observationInfo_0_RefinedScript = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RefinedScript", 10, false);
        // As in the other single-property builders, the name-based observable is created only when
        // the lookup returns null.
        IObservable<global::System.String> __obs_0_RefinedScript = __observationInfo_0_RefinedScript is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.String>(__observationInfo_0_RefinedScript, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string>>)(__e => __e.RefinedScript)).Body, "RefinedScript", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)o).RefinedScript, false, false) : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "RefinedScript", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)(object)o).RefinedScript, true);

        // MapSignal applies selector to each RefinedScript value. For example, a selector s =>
        // !string.IsNullOrEmpty(s) would turn a null or empty script into false and "x" into true.
        return new MapSignal<string, bool>(__obs_0_RefinedScript, selector);
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.SelectedMode'
    /// <summary>
    /// Gets the intercepted observable the property "SelectedMode" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "t3nqpMOU+bV/Xx/j4gGaFhYZAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem> __Intercept_WhenAnyValue_7FFFEB48C12D140A(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem>> property1,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Passes only the monitored object on. The SelectedMode stream is returned without
        // mapping, so the caller receives ProfileFitModeItem values.
        return __WhenAnyValue_7FFFEB48C12D140A(objectToMonitor);
    }

    /// <summary>
    /// Builds the SelectedMode observable for a ProfileFitToolViewModel, choosing between the
    /// plugin path and the name-based path in the same way as the State builder.
    /// </summary>
    private static IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem> __WhenAnyValue_7FFFEB48C12D140A(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // The plugin search is keyed by the runtime type and the name SelectedMode.
        var __observationInfo_0_SelectedMode = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMode", 10, false);
        // The plugin path passes false, false as trailing flags. The fallback cast to
        // INotifyPropertyChanged runs only when no plugin is found.
        IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem> __obs_0_SelectedMode = __observationInfo_0_SelectedMode is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem>(__observationInfo_0_SelectedMode, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem>>)(__e => __e.SelectedMode)).Body, "SelectedMode", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)o).SelectedMode, false, false) : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModeItem>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "SelectedMode", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)(object)o).SelectedMode, true);

        // The single observable is returned unchanged, with no combining step.
        return __obs_0_SelectedMode;
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.SelectedShapeModel'
    /// <summary>
    /// Gets the intercepted observable the property "SelectedShapeModel" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "t3nqpMOU+bV/Xx/j4gGaFp0cAABQcm9maWxlRml0VG9vbFZpZXdNb2RlbC5jcw==")]
    internal static System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem> __Intercept_WhenAnyValue_7FFFEB48FEB80B6B(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem>> property1,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Replaces the SelectedShapeModel call site. The expression and caller-info parameters are
        // ignored, and the builder fixes the property.
        return __WhenAnyValue_7FFFEB48FEB80B6B(objectToMonitor);
    }

    /// <summary>
    /// Builds the SelectedShapeModel observable, yielding ProfileFitShapeItem values, with the same
    /// plugin-or-fallback choice as the SelectedMode builder.
    /// </summary>
    private static IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem> __WhenAnyValue_7FFFEB48FEB80B6B(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
    {
        // The runtime-type lookup lets a subclass of ProfileFitToolViewModel get its own plugin.
        var __observationInfo_0_SelectedShapeModel = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedShapeModel", 10, false);
        // A null result falls back to name-based INotifyPropertyChanged observation, built only in
        // this branch.
        IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem> __obs_0_SelectedShapeModel = __observationInfo_0_SelectedShapeModel is not null ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem>(__observationInfo_0_SelectedShapeModel, obj, ((global::System.Linq.Expressions.LambdaExpression)(global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem>>)(__e => __e.SelectedShapeModel)).Body, "SelectedShapeModel", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)o).SelectedShapeModel, false, false) : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitShapeItem>((global::System.ComponentModel.INotifyPropertyChanged)(object)obj, "SelectedShapeModel", (o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)(object)o).SelectedShapeModel, true);

        // The observable is returned directly, so each call of the interceptor yields a new
        // observable.
        return __obs_0_SelectedShapeModel;
    }

    // RUISG004: Intercepted WhenAnyValue for 'objectToMonitor.SelectedStructure'
    /// <summary>
    /// Gets the intercepted observable the property "SelectedStructure" of "objectToMonitor".
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "4VcEWjHsjNYy2dXEQ2rtfEoOAABTZWFyY2hNYXRjaE1vZGVWaWV3TW9kZWwuY3M=")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: "4VcEWjHsjNYy2dXEQ2rtfN4RAABTZWFyY2hNYXRjaE1vZGVWaWV3TW9kZWwuY3M=")]
    internal static System.IObservable<bool> __Intercept_WhenAnyValue_0000102D5EF4ADCD(
        this global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel objectToMonitor,

        global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel, bool>> property1,

        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Two InterceptsLocation attributes bind this one method to two WhenAnyValue call sites,
        // so both sites are sent to the same SelectedStructure builder and both receive a bool
        // stream. The caller-info parameters differ per site but are never read.
        return __WhenAnyValue_0000102D5EF4ADCD(objectToMonitor);
    }
}
