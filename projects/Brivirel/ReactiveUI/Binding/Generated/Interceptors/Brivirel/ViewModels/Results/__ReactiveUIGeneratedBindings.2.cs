#nullable disable

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results;

using System;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using global::ReactiveUI.Binding.Reactive;
using global::ReactiveUI.Primitives.Reactive;
using global::ReactiveUI.Binding.Reactive.Observables;
using global::ReactiveUI.Binding.Reactive.Fallback;
using global::ReactiveUI.Primitives.Reactive.Advanced;
using global::System.Runtime.CompilerServices;
using global::System.ComponentModel;
using global::Brivirel.ViewModels.Results;
using global::Brivirel.Models.Results;
using global::Pelrenia.Analysis;

/// <summary>
/// Stub class for InterceptsLocation.
/// </summary>
internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Monitors properties on an object to produce a tuple.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <param name="selector">The result selector.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<bool> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsCompareViewModel obj, Func<bool, string, bool> selector)
    {
        // Item1 is built before the plugin check even when a plugin ends up winning, so an unused
        // PropertyObservable may be created. The trailing true is the same flag passed on every
        // default observable in this file.
        var Item1 = new PropertyObservable<bool>(
                obj as INotifyPropertyChanged,
                "CanKeep",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).CanKeep,
                true);
        // The affinity lookup runs per call against the runtime type of obj, not the declared view
        // model type, so a derived class can get a different observation plugin than its base. The
        // threshold of 10 is passed as given; only a plugin the checker reports above it replaces
        // the default INotifyPropertyChanged path.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanKeep", 10);
        // If a plugin is found, it observes CanKeep through the expression body built here, while
        // the name string and getter still have to match the same property. Renaming CanKeep means
        // changing the lambda, the string and the cast getter together, or the two paths will
        // watch different members. When no plugin is found, Item1 is used unchanged.
        IObservable<bool>? value1 = plugin1 is not null ? new PluginPropertyObservable<bool>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,bool>>)((__e) => __e.CanKeep)).Body, "CanKeep", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).CanKeep, false, true) : Item1;

        var Item2 = new PropertyObservable<string>(
                obj as INotifyPropertyChanged,
                "KeepName",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).KeepName,
                true);
        var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "KeepName", 10);
        IObservable<string>? value2 = plugin2 is not null ? new PluginPropertyObservable<string>(plugin2, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,string>>)((__e) => __e.KeepName)).Body, "KeepName", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).KeepName, false, true) : Item2;


        // CombineLatestSignal starts emitting only after both CanKeep and KeepName have produced a
        // value. After that, a change to either one reruns the selector with the latest pair. For
        // example, CanKeep=true then KeepName="a" gives one selector call with (true, "a").
        return new CombineLatestSignal<bool, string, bool>(value1, value2, selector);
    }

    /// <summary>
    /// Interception of WhenAnyValue for a CombineLatest with 2 values for Brivirel.ViewModels.Results.ResultsCompareViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property2">Property2.</param>
    /// <param name="selector">The result selector.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="property2Expression">The property expression for Property2.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the 2 properties, emitting the result of selector.</returns>
    [InterceptsLocation(version: 1, data: "ckR5aG0DGQErPVK7o3HBZaYbAABSZXN1bHRzQ29tcGFyZVZpZXdNb2RlbC5jcw==")]
    internal static IObservable<bool> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsCompareViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, RefinementModelSnapshot>> property1,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, RefinementModelSnapshot>> property2,
    Func<RefinementModelSnapshot, RefinementModelSnapshot, bool> selector,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerArgumentExpression(nameof(property2))] string property2Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor, selector);

    /// <summary>
    /// Monitors properties on an object to produce a tuple.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <param name="selector">The result selector.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<bool> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsCompareViewModel obj, Func<RefinementModelSnapshot, RefinementModelSnapshot, bool> selector)
    {
        // The getter casts the object back to ResultsCompareViewModel. It relies on the object
        // being that type, which holds because obj is typed as ResultsCompareViewModel.
        var Item1 = new PropertyObservable<RefinementModelSnapshot>(
                obj as INotifyPropertyChanged,
                "Simple",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Simple,
                true);
        // Simple and Complex are each checked for a plugin on their own, so one property may be
        // observed through a plugin and the other through property-change events within the same
        // stream.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Simple", 10);
        // The plugin observable here ends with true. The single-property methods below pass false
        // in that position, so the multi-value and single-value paths do not construct the plugin
        // observable the same way.
        IObservable<RefinementModelSnapshot>? value1 = plugin1 is not null ? new PluginPropertyObservable<RefinementModelSnapshot>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,RefinementModelSnapshot>>)((__e) => __e.Simple)).Body, "Simple", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Simple, false, true) : Item1;

        var Item2 = new PropertyObservable<RefinementModelSnapshot>(
                obj as INotifyPropertyChanged,
                "Complex",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Complex,
                true);
        var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Complex", 10);
        IObservable<RefinementModelSnapshot>? value2 = plugin2 is not null ? new PluginPropertyObservable<RefinementModelSnapshot>(plugin2, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,RefinementModelSnapshot>>)((__e) => __e.Complex)).Body, "Complex", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Complex, false, true) : Item2;


        // The selector receives Simple first and Complex second, which is the order of the
        // intercepted call's property1 and property2. Swapping the construction order here would
        // swap the selector's arguments.
        return new CombineLatestSignal<RefinementModelSnapshot, RefinementModelSnapshot, bool>(value1, value2, selector);
    }

    /// <summary>
    /// Interception of WhenAnyValue for a CombineLatest with 4 values for Brivirel.ViewModels.Results.ResultsCompareViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property2">Property2.</param>
    /// <param name="property3">Property3.</param>
    /// <param name="property4">Property4.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="property2Expression">The property expression for Property2.</param>
    /// <param name="property3Expression">The property expression for Property3.</param>
    /// <param name="property4Expression">The property expression for Property4.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the 4 properties.</returns>
    [InterceptsLocation(version: 1, data: "ckR5aG0DGQErPVK7o3HBZc0cAABSZXN1bHRzQ29tcGFyZVZpZXdNb2RlbC5jcw==")]
    internal static IObservable<PropertyValues<global::Brivirel.Models.Results.RefinementModelSnapshot, global::Brivirel.Models.Results.RefinementModelSnapshot, double, Pelrenia.Analysis.ObservationCount>> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsCompareViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, RefinementModelSnapshot>> property1,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, RefinementModelSnapshot>> property2,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, double>> property3,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel, ObservationCount>> property4,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerArgumentExpression(nameof(property2))] string property2Expression = "",
    [CallerArgumentExpression(nameof(property3))] string property3Expression = "",
    [CallerArgumentExpression(nameof(property4))] string property4Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor);

    /// <summary>
    /// Monitors properties on an object to produce a tuple.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<PropertyValues<RefinementModelSnapshot, RefinementModelSnapshot, double, ObservationCount>> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsCompareViewModel obj)
    {
        // This overload watches the same Simple and Complex properties as the selector overload
        // above, but it builds its own subscriptions, so each caller gets independent observers.
        var Item1 = new PropertyObservable<RefinementModelSnapshot>(
                obj as INotifyPropertyChanged,
                "Simple",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Simple,
                true);
        // This lookup repeats the one in the selector overload, because each method resolves
        // plugins on its own when it is called.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Simple", 10);
        IObservable<RefinementModelSnapshot>? value1 = plugin1 is not null ? new PluginPropertyObservable<RefinementModelSnapshot>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,RefinementModelSnapshot>>)((__e) => __e.Simple)).Body, "Simple", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Simple, false, true) : Item1;

        var Item2 = new PropertyObservable<RefinementModelSnapshot>(
                obj as INotifyPropertyChanged,
                "Complex",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Complex,
                true);
        var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Complex", 10);
        IObservable<RefinementModelSnapshot>? value2 = plugin2 is not null ? new PluginPropertyObservable<RefinementModelSnapshot>(plugin2, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,RefinementModelSnapshot>>)((__e) => __e.Complex)).Body, "Complex", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Complex, false, true) : Item2;

        var Item3 = new PropertyObservable<double>(
                obj as INotifyPropertyChanged,
                "Alpha",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Alpha,
                true);
        var plugin3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Alpha", 10);
        // Alpha is a double, so equal-looking values that differ in the last bit still count as
        // distinct values for observation.
        IObservable<double>? value3 = plugin3 is not null ? new PluginPropertyObservable<double>(plugin3, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,double>>)((__e) => __e.Alpha)).Body, "Alpha", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Alpha, false, true) : Item3;

        var Item4 = new PropertyObservable<ObservationCount>(
                obj as INotifyPropertyChanged,
                "Observations",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Observations,
                true);
        // ObservationCount is watched like the other three properties. A change to it alone is
        // enough to produce a new tuple once all four have emitted.
        var plugin4 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Observations", 10);
        IObservable<ObservationCount>? value4 = plugin4 is not null ? new PluginPropertyObservable<ObservationCount>(plugin4, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompareViewModel ,ObservationCount>>)((__e) => __e.Observations)).Body, "Observations", __o => ((global::Brivirel.ViewModels.Results.ResultsCompareViewModel)__o).Observations, false, true) : Item4;


        // The static lambda packs the four latest values into PropertyValues in the order Simple,
        // Complex, Alpha, Observations, which matches the return type's generic arguments. Nothing
        // is emitted until all four have produced a value. After that, each change to any one of
        // them yields a new PropertyValues holding the other three unchanged. For example, an
        // Alpha change from 0.5 to 0.7 produces (Simple, Complex, 0.7, Observations).
        return LinqExtensions.CombineLatest(value1, value2, value3, value4, static (p1, p2, p3, p4) => new PropertyValues<RefinementModelSnapshot, RefinementModelSnapshot, double, ObservationCount>(p1, p2, p3, p4));
    }

    /// <summary>
    /// Interception of WhenAnyValue for a single value for Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the single property, emitting the value of prop1.</returns>
    [InterceptsLocation(version: 1, data: "2ru9wUPQBMByKfVgA7OrqSAMAABSZXN1bHRzQ29tcG9zaXRpb25IaXN0b2dyYW1WaWV3TW9kZWwuY3M=")]
    internal static IObservable<string> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel, string>> property1,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor);

    /// <summary>
    /// Monitors a single property on an object to produce a value.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<string> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel obj)
    {
        // In the single-property shape the plugin is looked up first, and the default observable
        // is built only when no plugin qualifies, so nothing is constructed that goes unused.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedFraction", 10);
        // With no plugin, SelectedFraction is observed through INotifyPropertyChanged, and the
        // returned stream emits the raw string with no selector applied. A null SelectedFraction
        // is passed through as is.
        if (plugin1 is null)
        {
            // The getter is a cast lambda rather than reflection, so it reads SelectedFraction
            // directly on each notification.
            return new PropertyObservable<string>(
                obj as INotifyPropertyChanged,
                "SelectedFraction",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel)__o).SelectedFraction,
                true);
        }

        // The plugin path passes false as its last argument, unlike the combined methods above.
        // Any change to the plugin observable's behaviour therefore has to be checked separately
        // for the single-value and multi-value shapes.
        return new PluginPropertyObservable<string>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel ,string>>)((__e) => __e.SelectedFraction)).Body, "SelectedFraction", __o => ((global::Brivirel.ViewModels.Results.ResultsCompositionHistogramViewModel)__o).SelectedFraction, false, false);
    }

    /// <summary>
    /// Interception of WhenAnyValue for a single value for Brivirel.ViewModels.Results.ResultsCorrelationViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the single property, emitting the value of prop1.</returns>
    [InterceptsLocation(version: 1, data: "8hPt/taifP/U6xCYPKsTqtYLAABSZXN1bHRzQ29ycmVsYXRpb25WaWV3TW9kZWwuY3M=")]
    [InterceptsLocation(version: 1, data: "8hPt/taifP/U6xCYPKsTqmgMAABSZXN1bHRzQ29ycmVsYXRpb25WaWV3TW9kZWwuY3M=")]
    internal static IObservable<double> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel, double>> property1,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor);

    /// <summary>
    /// Monitors a single property on an object to produce a value.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<double> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel obj)
    {
        // Both interception sites in ResultsCorrelationViewModel that observe a double route here,
        // so the same Threshold observation serves each of them. Every caller subscribes to a
        // fresh observable.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Threshold", 10);
        if (plugin1 is null)
        {
            // Threshold changes are forwarded one by one with no filtering. Rounding or
            // deduplication, if wanted, has to happen downstream.
            return new PropertyObservable<double>(
                obj as INotifyPropertyChanged,
                "Threshold",
                __o => ((global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel)__o).Threshold,
                true);
        }

        // The expression body and the name "Threshold" must both refer to the same property for
        // the plugin to track the value that the getter reads back.
        return new PluginPropertyObservable<double>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel ,double>>)((__e) => __e.Threshold)).Body, "Threshold", __o => ((global::Brivirel.ViewModels.Results.ResultsCorrelationViewModel)__o).Threshold, false, false);
    }

    /// <summary>
    /// Interception of WhenAnyValue for a CombineLatest with 2 values for Brivirel.ViewModels.Results.ResultsFitChartViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property2">Property2.</param>
    /// <param name="selector">The result selector.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="property2Expression">The property expression for Property2.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the 2 properties, emitting the result of selector.</returns>
    [InterceptsLocation(version: 1, data: "sep7nvjHlBMnSHLzSvsdUssPAABSZXN1bHRzRml0Q2hhcnRWaWV3TW9kZWwuY3M=")]
    internal static IObservable<bool> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsFitChartViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsFitChartViewModel, bool>> property1,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsFitChartViewModel, bool>> property2,
    Func<bool, bool, bool> selector,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerArgumentExpression(nameof(property2))] string property2Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor, selector);

    /// <summary>
    /// Monitors properties on an object to produce a tuple.
    /// Sends an initial notification on subscribing.
    /// </summary>
    /// <param name="obj">The object to monitor.</param>
    /// <param name="selector">The result selector.</param>
    /// <returns>An observable sequence of values that is caused by the source property changing.</returns>
    private static IObservable<bool> WhenAnyValueGeneratedBinding(global::Brivirel.ViewModels.Results.ResultsFitChartViewModel obj, Func<bool, bool, bool> selector)
    {
        // IsOpen and HasData are observed independently. Either may come from a plugin while the
        // other comes from property-change events.
        var Item1 = new PropertyObservable<bool>(
                obj as INotifyPropertyChanged,
                "IsOpen",
                __o => ((global::Brivirel.ViewModels.Results.ResultsFitChartViewModel)__o).IsOpen,
                true);
        // As in the other methods, the lookup uses obj.GetType(), so a subclass of
        // ResultsFitChartViewModel may resolve a different plugin.
        var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsOpen", 10);
        // When a plugin exists, the Item1 built above is discarded. Its only effect is that it was
        // constructed.
        IObservable<bool>? value1 = plugin1 is not null ? new PluginPropertyObservable<bool>(plugin1, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsFitChartViewModel ,bool>>)((__e) => __e.IsOpen)).Body, "IsOpen", __o => ((global::Brivirel.ViewModels.Results.ResultsFitChartViewModel)__o).IsOpen, false, true) : Item1;

        var Item2 = new PropertyObservable<bool>(
                obj as INotifyPropertyChanged,
                "HasData",
                __o => ((global::Brivirel.ViewModels.Results.ResultsFitChartViewModel)__o).HasData,
                true);
        var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasData", 10);
        IObservable<bool>? value2 = plugin2 is not null ? new PluginPropertyObservable<bool>(plugin2, obj, ((global::System.Linq.Expressions.Expression<System.Func<global::Brivirel.ViewModels.Results.ResultsFitChartViewModel ,bool>>)((__e) => __e.HasData)).Body, "HasData", __o => ((global::Brivirel.ViewModels.Results.ResultsFitChartViewModel)__o).HasData, false, true) : Item2;


        // The selector sees (IsOpen, HasData) in that order, and it runs only after both have
        // emitted. For example, IsOpen=false and HasData=true give a single call with (false,
        // true). A later IsOpen=true then gives (true, true).
        return new CombineLatestSignal<bool, bool, bool>(value1, value2, selector);
    }

    /// <summary>
    /// Interception of WhenAnyValue for a single value for Brivirel.ViewModels.Results.ResultsFitChartViewModel.
    /// </summary>
    /// <param name="objectToMonitor">The object to monitor.</param>
    /// <param name="property1">Property1.</param>
    /// <param name="property1Expression">The property expression for Property1.</param>
    /// <param name="callerFilePath">The path of the calling file.</param>
    /// <param name="callerLineNumber">The line number of the call to this method.</param>
    /// <returns>An observable that tracks the changing value of the single property, emitting the value of prop1.</returns>
    [InterceptsLocation(version: 1, data: "sep7nvjHlBMnSHLzSvsdUvMQAABSZXN1bHRzRml0Q2hhcnRWaWV3TW9kZWwuY3M=")]
    [InterceptsLocation(version: 1, data: "0k5ZX2fSQ5iGmpoWAFRrlLlsAABSZXN1bHRzVmlld01vZGVsLmNz")]
    internal static IObservable<bool> InterceptWhenAnyValue(
    this global::Brivirel.ViewModels.Results.ResultsFitChartViewModel objectToMonitor,
    Expression<Func<global::Brivirel.ViewModels.Results.ResultsFitChartViewModel, bool>> property1,
    [CallerArgumentExpression(nameof(property1))] string property1Expression = "",
    [CallerFilePath] string callerFilePath = "",
    [CallerLineNumber] int callerLineNumber = 0) => WhenAnyValueGeneratedBinding(objectToMonitor);
}
