/*
 * Builds observables that follow a property of a property on a DiffractogramProcessingViewModel,
 * and holds compile-time interceptors that send two WhenAnyValue call sites to such builders. Each
 * builder watches one tool property on the view model: PeakDetection, Denoise, Background, KStrip,
 * SearchMatch or SearchMatchMode. It uses a plugin-backed observable when
 * ObservationAffinityChecker returns a plugin, and the property-changed observable otherwise. For
 * every tool view model that outer chain yields, SwitchMapSignal gets a new PropertyObservable for
 * the inner property, and the inner values pass through UniqueSignal with the type's default
 * equality comparer. The two-property builder runs two such chains and joins them with
 * CombineLatestSignal through the caller's selector, and every call builds a fresh chain with no
 * state shared between calls.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using global::Brivirel.Models.DiffractogramProcessing;
    using global::Brivirel.ViewModels.DiffractogramProcessing;
    using ReactiveUI.Binding;
    using ReactiveUI.Binding.Reactive;
    using ReactiveUI.Binding.Reactive.Observables;
    using ReactiveUI.Binding.Reactive.Fallback;
    using ReactiveUI.Primitives.Reactive;
    using ReactiveUI.Primitives.Reactive.Advanced;

    /// <summary>
    /// Interception methods for ReactiveUI WhenAnyValue calls.
    /// </summary>
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Observes obj.PeakDetection.ProminenceMinimumPercent as doubles. The inner source is
        /// rebuilt whenever the outer PeakDetection property reports a new tool. For example, if
        /// PeakDetection is reassigned from tool A to tool B, the switch map receives B and
        /// _select_T0 creates a new observable on B's ProminenceMinimumPercent. Values read for the
        /// result then come from B's property.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_000035097042ADFD(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            // The explicit cast to INotifyPropertyChanged throws InvalidCastException here if the
            // runtime type of obj does not implement that interface. The static getter receives
            // the sender as object and casts it back, so it captures nothing from this method.
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "PeakDetection", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection, false);
            // The lookup uses the runtime type of obj, not the declared parameter type, so a
            // derived view model can be matched to a different plugin. The same property name and
            // the same trailing arguments, 10 and false, are passed in every chain below.
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PeakDetection", 10, false);
            // When a plugin was found it takes over observation of PeakDetection and the
            // observable built just above is left out of the chain. The expression tree is created
            // only for its Body, which is the member access __e.PeakDetection. The plugin receives
            // that body together with the property name and the same static getter.
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>>)(static __e => __e.PeakDetection)).Body, "PeakDetection", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>)_source_Chain1;
            // This is a static local function, so it cannot capture obj. It only reads from the
            // tool view model it is given, and each call yields a separate observable of that
            // tool's ProminenceMinimumPercent.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "ProminenceMinimumPercent", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel)__o).ProminenceMinimumPercent, false);
            // SwitchMapSignal passes each PeakDetection value to _select_T0. UniqueSignal then
            // compares the inner doubles with EqualityComparer<double>.Default, under which NaN
            // equals NaN and 0.0 equals -0.0, unlike the == operator.
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Same shape as the PeakDetection chain above, but the outer property is Denoise and the
        /// inner property is NoiseReductionProminenceMinimumPercent. A reassignment of Denoise
        /// moves the inner subscription to the new tool.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_000035095042ADCE(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise, false);
            // Plugin lookup for Denoise on the runtime type of obj; a null result leaves the
            // property-changed observable in charge.
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Denoise", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(static __e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>)_source_Chain1;
            // The getter casts the sender to DenoiseToolViewModel, so this selector only fits
            // values produced by the Denoise chain.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "NoiseReductionProminenceMinimumPercent", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).NoiseReductionProminenceMinimumPercent, false);
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Follows obj.Background.ProminenceMinimumPercent. The inner property has the same name as
        /// the one in the PeakDetection chain, but here it is read from BackgroundToolViewModel
        /// through its own cast.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_0000350981783972(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            // Each Background chain here creates its own outer observable. Four separate
            // subscriptions to Background exist if all four builders are used.
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Background", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(static __e => __e.Background)).Body, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>)_source_Chain1;
            // The cast targets BackgroundToolViewModel, so a ProminenceMinimumPercent change on
            // the PeakDetection tool does not reach this chain.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "ProminenceMinimumPercent", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).ProminenceMinimumPercent, false);
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Follows obj.Background.WindowSize, emitted as double. Only the inner property differs
        /// from the Background chain above.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_0000350942BD7E89(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            // The lookup is repeated per builder rather than shared, so each chain makes its own
            // plugin decision for the Background property.
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Background", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(static __e => __e.Background)).Body, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>)_source_Chain1;
            // WindowSize is observed on whichever BackgroundToolViewModel the outer chain most
            // recently produced.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "WindowSize", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).WindowSize, false);
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Follows obj.Background.IterationsCount and emits it as double. The outer part is
        /// identical to the other Background chains.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_00003509666011B4(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Background", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(static __e => __e.Background)).Body, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>)_source_Chain1;
            // The getter's result goes into a PropertyObservable<double>, so the emitted values
            // are doubles whatever the UI shows for an iteration count.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "IterationsCount", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).IterationsCount, false);
            // Equal consecutive counts are compared with the double default comparer before
            // reaching subscribers.
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Follows obj.Background.CompressionWidth as double. It is the fourth Background chain and
        /// differs only in the inner property name and getter.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_00003509A7E37290(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false);
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Background", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(static __e => __e.Background)).Body, "Background", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>)_source_Chain1;
            // A new PropertyObservable on CompressionWidth is created for each Background tool the
            // outer chain yields.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "CompressionWidth", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).CompressionWidth, false);
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }
        /// <summary>
        /// Follows obj.KStrip.SearchMatchRangeMinimumPercent as double, with the same
        /// plugin-or-default outer chain and switch-and-compare inner stage as the chains above.
        /// </summary>
        private static IObservable<double> __WhenAnyValue_00003508DE605C4E(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "KStrip", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip, false);
            // Plugin lookup for the KStrip property on the runtime type of obj.
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "KStrip", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>>)(static __e => __e.KStrip)).Body, "KStrip", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>)_source_Chain1;
            // The getter casts to KStripToolViewModel, so it reads SearchMatchRangeMinimumPercent
            // only from the current KStrip tool.
            static IObservable<double> _select_T0(global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel x) => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)x, "SearchMatchRangeMinimumPercent", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).SearchMatchRangeMinimumPercent, false);
            return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<double>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, double>(_result_Chain1, x => _select_T0(x)), EqualityComparer<double>.Default);
        }

        /// <summary>
        /// Marks this method as the replacement for one WhenAnyValue call site. The first argument
        /// selects the location format and the string holds the opaque location data, which the
        /// compiler matches against the call it rewrites.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+23/DAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<(global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase Item1, bool Item2)> __Intercept_WhenAnyValue_00003509A5F932CC(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>> property1, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property2, Func<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase, bool, (global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase, bool)> selector, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerArgumentExpression("property2")] string property2Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            // Only objectToMonitor and selector are forwarded. property1, property2, their
            // caller-argument strings and the caller file and line go unused, so the observed
            // paths come from the helper rather than from the expressions passed in.
            return __WhenAnyValue_00003509A5F932CC(objectToMonitor, selector);
        }
        /// <summary>
        /// Builds two independent chains on obj: SearchMatch.Phase and
        /// SearchMatchMode.ColorSearchEnabled. It then joins them into one tuple stream through
        /// selector.
        /// </summary>
        private static IObservable<(global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase Item1, bool Item2)> __WhenAnyValue_00003509A5F932CC(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj, Func<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase, bool, (global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase, bool)> selector)
        {
            // The first chain starts from the SearchMatch property and follows the same
            // plugin-or-default pattern as the single-value builders.
            var _source_Chain1 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "SearchMatch", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false);
            var _binding_Chain1 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SearchMatch", 10, false);
            var _result_Chain1 = _binding_Chain1 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>(_binding_Chain1, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>>)(static __e => __e.SearchMatch)).Body, "SearchMatch", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatch, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel>)_source_Chain1;
            // The inner selector is an inline lambda instead of a static local function, and it
            // still captures nothing because it uses only x. The Phase values are compared with
            // the default comparer for SearchMatchPhase before being combined.
            var __aux1_combined = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel, global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>(_result_Chain1, x => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>((global::System.ComponentModel.INotifyPropertyChanged)x, "Phase", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchToolViewModel)__o).Phase, false)), EqualityComparer<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>.Default);
            // The second chain starts from SearchMatchMode and is built after and separately from
            // the first. A change to SearchMatch leaves this chain's subscription untouched.
            var _source_Chain2 = new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "SearchMatchMode", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, false);
            // This lookup is independent of the one for SearchMatch, so the two outer properties
            // can end up with different observation mechanisms.
            var _binding_Chain2 = ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SearchMatchMode", 10, false);
            var _result_Chain2 = _binding_Chain2 is not null ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>(_binding_Chain2, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>>)(static __e => __e.SearchMatchMode)).Body, "SearchMatchMode", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).SearchMatchMode, false, true): (IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel>)_source_Chain2;
            // ColorSearchEnabled is tracked on the current SearchMatchModeViewModel. Its bool
            // values pass through UniqueSignal with EqualityComparer<bool>.Default.
            var __aux2_combined = new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel, bool>(_result_Chain2, x => new ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)x, "ColorSearchEnabled", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.SearchMatchModeViewModel)__o).ColorSearchEnabled, false)), EqualityComparer<bool>.Default);
            // CombineLatestSignal receives both filtered chains and the caller's selector. The
            // selector maps a Phase and a ColorSearchEnabled value to the (Item1, Item2) tuple.
            // With Phase P and ColorSearchEnabled false, the selector is handed (P, false).
            return new ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase, bool, (global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase Item1, bool Item2)>(__aux1_combined, __aux2_combined, selector);
        }

        /// <summary>
        /// Second interception point, for a single-expression WhenAnyValue call on
        /// DiffractogramProcessingViewModel that yields SearchMatchPhase values. Its location
        /// string is opaque like the one above.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "WgS0bsrjnG7dLKpXoSz+2+PEAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase> __Intercept_WhenAnyValue_000035099CA3B119(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.Models.DiffractogramProcessing.SearchMatchPhase>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            // Only objectToMonitor is forwarded. property1, its caller-argument string and the
            // caller file and line are ignored here.
            return __WhenAnyValue_000035099CA3B119(objectToMonitor);
        }
    }
}
