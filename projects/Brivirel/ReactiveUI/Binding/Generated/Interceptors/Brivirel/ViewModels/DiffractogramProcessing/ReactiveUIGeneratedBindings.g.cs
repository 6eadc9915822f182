#pragma warning disable 649

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    internal static partial class __ReactiveUIGeneratedBindings
    {
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "HmF9/Oypiu5DpnnbzQHB80QJAABDaGFydFNlcmllc1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, bool>> __Intercept_WhenAnyValue_7FFFCABCF10AFF15(this global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>> property1, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>> property2, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] global::System.String property2Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFCABCF10AFF15(objectToMonitor);
        }

        private static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<bool, bool>> __WhenAnyValue_7FFFCABCF10AFF15(global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel obj)
        {
            var __prop_ShowBackground = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::System.Boolean>(obj, "ShowBackground", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).ShowBackground, true);
            var __prop1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowBackground", 10, false);
            global::System.IObservable<global::System.Boolean> __prop1_observable = __prop1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__prop1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>>)(__e => __e.ShowBackground)).Body, "ShowBackground", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).ShowBackground, false, true)
                : (global::System.IObservable<global::System.Boolean>)__prop_ShowBackground;
            var __prop_ShowCorrected = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::System.Boolean>(obj, "ShowCorrected", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).ShowCorrected, true);
            var __prop2_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowCorrected", 10, false);
            global::System.IObservable<global::System.Boolean> __prop2_observable = __prop2_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Boolean>(__prop2_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel, bool>>)(__e => __e.ShowCorrected)).Body, "ShowCorrected", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ChartSeriesViewModel)__o).ShowCorrected, false, true)
                : (global::System.IObservable<global::System.Boolean>)__prop_ShowCorrected;
            return new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, bool, global::ReactiveUI.Binding.Reactive.PropertyValues<bool, bool>>(__prop1_observable, __prop2_observable, (p1, p2) => new global::ReactiveUI.Binding.Reactive.PropertyValues<bool, bool>(p1, p2));
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+21dhAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem> __Intercept_WhenAnyValue_7FFFF970516D918B(this global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFF970516D918B(objectToMonitor);
        }

        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem> __WhenAnyValue_7FFFF970516D918B(global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SelectedMethod, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(obj, "SelectedMethod", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SelectedMethod, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+28JhAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem> __Intercept_WhenAnyValue_00001B6507E48814(this global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_00001B6507E48814(objectToMonitor);
        }

        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem> __WhenAnyValue_00001B6507E48814(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedMethod, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(obj, "SelectedMethod", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedMethod, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2yxiAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem> __Intercept_WhenAnyValue_00000C9EBA17C841(this global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_00000C9EBA17C841(objectToMonitor);
        }

        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem> __WhenAnyValue_00000C9EBA17C841(global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).SelectedMethod, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(obj, "SelectedMethod", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).SelectedMethod, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+25piAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem> __Intercept_WhenAnyValue_000004AE995E646E(this global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_000004AE995E646E(objectToMonitor);
        }

        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem> __WhenAnyValue_000004AE995E646E(global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel)__o).SelectedMethod, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>(obj, "SelectedMethod", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel)__o).SelectedMethod, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2wNjAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem> __Intercept_WhenAnyValue_7FFFEB486C072832(this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFEB486C072832(objectToMonitor);
        }

        private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem> __WhenAnyValue_7FFFEB486C072832(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedModel", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem>>)(__e => __e.SelectedModel)).Body, "SelectedModel", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).SelectedModel, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitModelItem>(obj, "SelectedModel", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).SelectedModel, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "HC7t1Vsceiqu3QkgUd1sOtQIAABQcm9jZXNzaW5nU3RlcFZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::System.String> __Intercept_WhenAnyValue_7FFFF13FF57E8231(this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::System.String>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFF13FF57E8231(objectToMonitor);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+29xjAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2+FkAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+21BlAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::System.String> __Intercept_WhenAnyValue_7FFFF13F8AEC5297(this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::System.String>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFF13F8AEC5297(objectToMonitor);
        }

        private static global::System.IObservable<global::System.String> __WhenAnyValue_7FFFF13F8AEC5297(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "StaleHint", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.String>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::System.String>>)(__e => __e.StaleHint)).Body, "StaleHint", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).StaleHint, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::System.String>(obj, "StaleHint", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).StaleHint, true);
        }

        private static global::System.IObservable<global::System.String> __WhenAnyValue_7FFFF13FF57E8231(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
        {
            var __prop_1_showAffinityResolver = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "MethodName", 10, false);
            return __prop_1_showAffinityResolver != null
                ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.String>(__prop_1_showAffinityResolver, obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, global::System.String>>)(__e => __e.MethodName)).Body, "MethodName", (object __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).MethodName, false, false)
                : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::System.String>(obj, "MethodName", (global::System.ComponentModel.INotifyPropertyChanged __o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).MethodName, true);
        }

        [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2+VmAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
        internal static global::System.IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<double, double, double, bool>> __Intercept_WhenAnyValue_7FFFE84B5AFE8A8B(this global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, double>> property1, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, double>> property2, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, double>> property3, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.InstrumentalToolViewModel, bool>> property4, [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] global::System.String property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] global::System.String property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] global::System.String property3Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression("property4")] global::System.String property4Expression = "", [global::System.Runtime.CompilerServices.CallerFilePath] global::System.String callerFilePath = "", [global::System.Runtime.CompilerServices.CallerLineNumber] global::System.Int32 callerLineNumber = 0)
        {
            return __WhenAnyValue_7FFFE84B5AFE8A8B(objectToMonitor);
        }
    }
}
