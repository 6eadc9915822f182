#nullable enable
#pragma warning disable

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static partial class __ReactiveUIGeneratedBindings
    {
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"r6B5rc1zbltRRMcXVhU2DkoQAABBbmFseXRpY1Byb2ZpbGVWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFE260FEF79055(
            this global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>> property2,
            global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState, bool> selector,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))]
            string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_7FFFE260FEF79055(objectToMonitor, selector);
        
        private static global::System.IObservable<bool> __WhenAnyValue_7FFFE260FEF79055(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel obj, global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState, bool> selector)
        {
            global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> __prop_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)(object)__o).Mode, beforeChanged: true);
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Mode", 10);
            global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> __sig_0 = __plugin_0 is null ? __prop_0 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>>)(static __e => __e.Mode)).Body, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode, false, hasInitialValue: true);
            
            global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> __prop_1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>((global::System.ComponentModel.INotifyPropertyChanged)obj, "State", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)(object)__o).State, beforeChanged: true);
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "State", 10);
            global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> __sig_1 = __plugin_1 is null ? __prop_1 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(__plugin_1, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>>)(static __e => __e.State)).Body, "State", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State, false, hasInitialValue: true);
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<
                 global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, 
                 global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState, 
                bool>(
                __sig_0, 
                __sig_1, 
                selector);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"r6B5rc1zbltRRMcXVhU2DuUQAABBbmFseXRpY1Byb2ZpbGVWaWV3TW9kZWwuY3M=")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"r6B5rc1zbltRRMcXVhU2DrURAABBbmFseXRpY1Byb2ZpbGVWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> __Intercept_WhenAnyValue_7FFFE2605F02BECF(
            this global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_7FFFE2605F02BECF(objectToMonitor);
        
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> __WhenAnyValue_7FFFE2605F02BECF(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel obj)
        {
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Mode", 10);
            return __plugin_0 is null ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)(object)__o).Mode, beforeChanged: true) : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>>)(static __e => __e.Mode)).Body, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode, false, hasInitialValue: false);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"r6B5rc1zbltRRMcXVhU2DhMSAABBbmFseXRpY1Byb2ZpbGVWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> __Intercept_WhenAnyValue_7FFFE260C891DA51(
            this global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_7FFFE260C891DA51(objectToMonitor);
        
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> __WhenAnyValue_7FFFE260C891DA51(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel obj)
        {
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "State", 10);
            return __plugin_0 is null ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>((global::System.ComponentModel.INotifyPropertyChanged)obj, "State", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)(object)__o).State, beforeChanged: true) : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>>)(static __e => __e.State)).Body, "State", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State, false, hasInitialValue: false);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"WRzs48hAnd5zk8oHa5ZPceAFAABBbmdsZVNsaWRlclZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<double> __Intercept_WhenAnyValue_00001D5211DB8D5F(
            this global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel, double>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_00001D5211DB8D5F(objectToMonitor);
        
        private static global::System.IObservable<double> __WhenAnyValue_00001D5211DB8D5F(global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel obj)
        {
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Value", 10);
            return __plugin_0 is null ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>((global::System.ComponentModel.INotifyPropertyChanged)obj, "Value", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel)(object)__o).Value, beforeChanged: true) : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel, double>>)(static __e => __e.Value)).Body, "Value", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AngleSliderViewModel)__o).Value, false, hasInitialValue: false);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"DcvncseECHfc5tVmRDZGBYcdAABEaWZmcmFjdG9tZXRlckNoYXJ0c1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000029EB213AD04B(
            this global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel, bool>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_000029EB213AD04B(objectToMonitor);
        
        private static global::System.IObservable<bool> __WhenAnyValue_000029EB213AD04B(global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel obj)
        {
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "ShowRawFractions", 10);
            return __plugin_0 is null ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>((global::System.ComponentModel.INotifyPropertyChanged)obj, "ShowRawFractions", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel)(object)__o).ShowRawFractions, beforeChanged: true) : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel, bool>>)(static __e => __e.ShowRawFractions)).Body, "ShowRawFractions", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Charts.DiffractometerChartsViewModel)__o).ShowRawFractions, false, hasInitialValue: false);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"QGkm4NQuWDqyog4OjtmO7UgtAABEaWZmcmFjdG9tZXRlclRvb2xWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_00001128B8E4CE10(
            this global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, string>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>> property2,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>> property3,
            global::System.Func<string, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState, bool> selector,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))]
            string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property3))]
            string property3Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_00001128B8E4CE10(objectToMonitor, selector);
        
        private static global::System.IObservable<bool> __WhenAnyValue_00001128B8E4CE10(global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel obj, global::System.Func<string, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState, bool> selector)
        {
            global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string> __prop_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>((global::System.ComponentModel.INotifyPropertyChanged)obj, "InscriptionText", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)(object)__o).InscriptionText, beforeChanged: true);
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_0 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "InscriptionText", 10);
            global::System.IObservable<string> __sig_0 = __plugin_0 is null ? __prop_0 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(__plugin_0, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, string>>)(static __e => __e.InscriptionText)).Body, "InscriptionText", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)__o).InscriptionText, false, hasInitialValue: true);
            
            global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel> __prop_1 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "AnalyticProfile", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)(object)__o).AnalyticProfile, beforeChanged: false);
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "AnalyticProfile", 10);
            global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> __sig_1 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(__plugin_1 is null ? __prop_1 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>(__plugin_1, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>>)(static __e => __e.AnalyticProfile)).Body, "AnalyticProfile", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)__o).AnalyticProfile, false, hasInitialValue: true), static value => value is null ? new global::ReactiveUI.Binding.Reactive.Observables.EmptyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>() : new global::ReactiveUI.Binding.Property<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(value.Mode, "Mode", static (__o) => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode, false)), global::System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>.Default);
            global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel> __prop_2 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>((global::System.ComponentModel.INotifyPropertyChanged)obj, "AnalyticProfile", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)(object)__o).AnalyticProfile, beforeChanged: false);
            global::ReactiveUI.Binding.Reactive.ICreatesObservableForProperty? __plugin_2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "AnalyticProfile", 10);
            global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> __sig_2 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(__plugin_2 is null ? __prop_2 : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>(__plugin_2, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel>>)(static __e => __e.AnalyticProfile)).Body, "AnalyticProfile", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel)__o).AnalyticProfile, false, hasInitialValue: true), static value => value is null ? new global::ReactiveUI.Binding.Reactive.Observables.EmptyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>() : new global::ReactiveUI.Binding.Property<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(value.State, "State", static (__o) => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State, false)), global::System.Collections.Generic.EqualityComparer<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>.Default);
            return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(__sig_0, __sig_1, __sig_2, selector);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(version: 1, data: @"QGkm4NQuWDqyog4OjtmO7f0vAABEaWZmcmFjdG9tZXRlclRvb2xWaWV3TW9kZWwuY3M=")]
        internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_000011296653CDCC(
            this global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, string>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.DiffractometerToolViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>> property2,
            global::System.Func<string, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode, bool> selector,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))]
            string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))]
            string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath]
            string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber]
            int callerLineNumber = 0) => __WhenAnyValue_000011296653CDCC(objectToMonitor, selector);
        
    }
}
