/*
 * Builds the observables behind WhenAnyValue calls on diffractogram-processing view models and a
 * chart export view model, and redirects specific call sites to them through InterceptsLocation
 * attributes. Each property is watched through a plugin from ObservationAffinityChecker when one
 * qualifies for the object's runtime type; otherwise a PropertyObservable listens to
 * INotifyPropertyChanged. Chained lookups first watch a tool property on
 * DiffractogramProcessingViewModel, then switch to a bool on whichever tool instance it holds, and
 * de-duplicate the result. Two-property lookups merge both streams with CombineLatestSignal and a
 * caller-supplied selector. The intercept methods drop the expression and caller-info arguments
 * and forward only the monitored object, plus any selector, to the __WhenAnyValue_ method with the
 * same suffix.
 */
#pragma warning disable CS0067, CS0078, CS0108, CS0109, CS0114, CS0162, CS0164, CS0169, CS0219, CS0414, CS0649, CS1570, CS1574, CS1580, CS1581, CS1584, CS1591, CS1573, CS8000, CS8014, CS8019, CS8600, CS8601, CS8602, CS8603, CS8604, CS8605, CS8607, CS8618, CS8619, CS8620, CS8622, CS8624, CS8625, CS8629, CS8631, CS8632, CS8633, CS8643, CS8644, CS8645, CS8647, CS8653, CS8654, CS8655, CS8656, CS8657, CS8658, CS8659, CS8660, CS8661, CS8662, CS8663, CS8664, CS8665, CS8667, CS8668, CS8669, CS8670, CS8671, CS8673, CS8674, CS8675, CS8677, CS8679, CS8681, CS8699, CS9057, IDE0005
using Brivirel.ViewModels.DiffractogramProcessing;
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;

internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Observes IsExited on the tool held in PeakDetection, following the property when a different
    /// tool instance is assigned, and returns the de-duplicated bool stream.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_000035098EBF98E3(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        // Outer step that watches the PeakDetection property itself. The explicit interface cast
        // throws InvalidCastException at this point if the runtime object does not implement
        // INotifyPropertyChanged. This instance is built before the plugin lookup below, whatever
        // that lookup returns.
        var __step_000035098EBF98E3_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "PeakDetection",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection,
            mayBeInitial: false);
        // Looks for a plugin registered for obj's runtime type and this property name, with
        // minimumAffinity 10 and fallback plugins excluded. A null result means the
        // INotifyPropertyChanged step above carries the outer value.
        var __plugin_000035098EBF98E3_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PeakDetection", minimumAffinity: 10, includeFallback: false);
        // When a plugin qualifies it replaces the outer step. It receives the member-access body
        // of the lambda (__e.PeakDetection) together with the name and the same getter, and is
        // flagged fromMethodCall: true, unlike the single-property builders further down, which
        // pass false.
        var __step_000035098EBF98E3_1 = __plugin_000035098EBF98E3_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>(
                __plugin_000035098EBF98E3_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel>>)(__e => __e.PeakDetection)).Body,
                "PeakDetection",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).PeakDetection,
                mayBeInitial: false,
                fromMethodCall: true)
            : __step_000035098EBF98E3_0;
        // Inner step: each tool emitted by the outer step goes to the lambda, which returns that
        // tool's own WhenAnyValue(IsExited) stream, so the output tracks IsExited on whichever
        // tool PeakDetection currently holds. The ! only silences the nullability analyzer;
        // nothing here guards against a null tool reaching the lambda. UniqueSignal with
        // EqualityComparer<bool>.Default keeps an unchanged value from being pushed again, for
        // example when a new tool is swapped in whose IsExited is also false.
        var __rawObservable_000035098EBF98E3 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, bool>(__step_000035098EBF98E3_1, __v => __v!.WhenAnyValue(x => x.IsExited)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        return __rawObservable_000035098EBF98E3;
    }
    /// <summary>
    /// Same outer-watch, optional-plugin, switch and de-duplicate sequence as the PeakDetection
    /// observer, applied to the Denoise tool and its IsExited flag.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003509CB8068F6(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        var __step_00003509CB8068F6_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "Denoise",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise,
            mayBeInitial: false);
        var __plugin_00003509CB8068F6_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Denoise", minimumAffinity: 10, includeFallback: false);
        var __step_00003509CB8068F6_1 = __plugin_00003509CB8068F6_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(
                __plugin_00003509CB8068F6_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body,
                "Denoise",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise,
                mayBeInitial: false,
                fromMethodCall: true)
            : __step_00003509CB8068F6_0;
        var __rawObservable_00003509CB8068F6 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, bool>(__step_00003509CB8068F6_1, __v => __v!.WhenAnyValue(x => x.IsExited)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        return __rawObservable_00003509CB8068F6;
    }
    /// <summary>
    /// Also watches the Denoise tool but reads IsAnchorMode from it. It builds its own outer
    /// PropertyObservable and its own plugin lookup rather than reusing those of the Denoise
    /// IsExited method.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_0000350917DF49E1(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        var __step_0000350917DF49E1_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "Denoise",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise,
            mayBeInitial: false);
        var __plugin_0000350917DF49E1_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Denoise", minimumAffinity: 10, includeFallback: false);
        var __step_0000350917DF49E1_1 = __plugin_0000350917DF49E1_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(
                __plugin_0000350917DF49E1_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body,
                "Denoise",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise,
                mayBeInitial: false,
                fromMethodCall: true)
            : __step_0000350917DF49E1_0;
        // Only the inner lambda differs from the Denoise IsExited builder: the stream switched to
        // reads IsAnchorMode, and de-duplication again uses the default bool comparer.
        var __rawObservable_0000350917DF49E1 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, bool>(__step_0000350917DF49E1_1, __v => __v!.WhenAnyValue(x => x.IsAnchorMode)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        return __rawObservable_0000350917DF49E1;
    }
    /// <summary>
    /// Background tool, IsExited flag. It uses the same outer-property, optional-plugin, switch and
    /// de-duplicate sequence as the other tool observers.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003509084CC039(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        var __step_00003509084CC039_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "Background",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background,
            mayBeInitial: false);
        var __plugin_00003509084CC039_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Background", minimumAffinity: 10, includeFallback: false);
        var __step_00003509084CC039_1 = __plugin_00003509084CC039_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>(
                __plugin_00003509084CC039_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel>>)(__e => __e.Background)).Body,
                "Background",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Background,
                mayBeInitial: false,
                fromMethodCall: true)
            : __step_00003509084CC039_0;
        var __rawObservable_00003509084CC039 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, bool>(__step_00003509084CC039_1, __v => __v!.WhenAnyValue(x => x.IsExited)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        return __rawObservable_00003509084CC039;
    }
    /// <summary>
    /// KStrip tool, IsExited flag. The shape is the same as the other tool observers, and the outer
    /// step is typed to KStripToolViewModel so that the inner lambda can read IsExited.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_00003509BC204A73(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
    {
        var __step_00003509BC204A73_0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "KStrip",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip,
            mayBeInitial: false);
        var __plugin_00003509BC204A73_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "KStrip", minimumAffinity: 10, includeFallback: false);
        var __step_00003509BC204A73_1 = __plugin_00003509BC204A73_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>(
                __plugin_00003509BC204A73_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel>>)(__e => __e.KStrip)).Body,
                "KStrip",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).KStrip,
                mayBeInitial: false,
                fromMethodCall: true)
            : __step_00003509BC204A73_0;
        var __rawObservable_00003509BC204A73 = new global::ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<bool>(new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, bool>(__step_00003509BC204A73_1, __v => __v!.WhenAnyValue(x => x.IsExited)), global::System.Collections.Generic.EqualityComparer<bool>.Default);
        return __rawObservable_00003509BC204A73;
    }
    /// <summary>
    /// Each InterceptsLocation attribute makes the compiler route one WhenAnyValue call site to
    /// this method, so four call sites share it. The encoded location data is tied to the content
    /// of the calling files, so editing those files means the attribute values must be replaced as
    /// well.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2yJqAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+29dsAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2zluAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "HC7t1Vsceiqu3QkgUd1sOmwFAABQcm9jZXNzaW5nU3RlcFZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFF1400784CF2E(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel objectToMonitor,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Only objectToMonitor is forwarded. property1, its expression text, and the caller file
        // and line exist only to match the intercepted signature and are never read, so the
        // watched property is fixed as IsRunning whatever lambda a call site passes.
        return __WhenAnyValue_7FFFF1400784CF2E(
            objectToMonitor);
    }

    /// <summary>
    /// Single-property observer for IsRunning. There is no chaining and no de-duplication step, so
    /// repeated values pass through as the chosen observable emits them.
    /// </summary>
    private static global::System.IObservable<bool> __WhenAnyValue_7FFFF1400784CF2E(global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel obj)
    {
        // Unlike the chained builders, the plugin lookup comes first here, and the
        // INotifyPropertyChanged observable is only constructed when no plugin meets
        // minimumAffinity 10.
        var __plugin_7FFFF1400784CF2E_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", minimumAffinity: 10, includeFallback: false);
        // The INotifyPropertyChanged branch passes mayBeInitial: true while the plugin branch
        // passes false. The plugin branch is flagged fromMethodCall: false, in contrast to the
        // true used in the chained and two-property lookups.
        var __rawObservable_7FFFF1400784CF2E = __plugin_7FFFF1400784CF2E_1 is null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(
                (global::System.ComponentModel.INotifyPropertyChanged)obj,
                "IsRunning",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).IsRunning,
                mayBeInitial: true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                __plugin_7FFFF1400784CF2E_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel, bool>>)(__e => __e.IsRunning)).Body,
                "IsRunning",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProcessingStepViewModel)__o).IsRunning,
                mayBeInitial: false,
                fromMethodCall: false);
        return __rawObservable_7FFFF1400784CF2E;
    }
    /// <summary>
    /// Routes one call site to this method. That call site watches a bool and a string? on
    /// ProfileFitToolViewModel and projects them into a pair of bools.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+27JrAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<(bool, bool)> __Intercept_WhenAnyValue_7FFFEB48E234BCAB(
        this global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel objectToMonitor,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>> property1,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string?>> property2,
         global::System.Func<bool, string?, (bool, bool)> selector,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // The selector is forwarded and applied later by CombineLatestSignal. Both property
        // lambdas and the caller details are dropped, so the watched properties are fixed as
        // IsCustomMode and CustomScript.
        return __WhenAnyValue_7FFFEB48E234BCAB(
            objectToMonitor,
            selector);
    }

    /// <summary>
    /// Builds one stream per property, each using either a plugin or INotifyPropertyChanged, then
    /// merges the two. The choice is made separately for each property, so one stream may come from
    /// a plugin while the other does not.
    /// </summary>
    private static global::System.IObservable<(bool, bool)> __WhenAnyValue_7FFFEB48E234BCAB(global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel obj, global::System.Func<bool, string?, (bool, bool)> selector)
    {
        // Built up front with mayBeInitial: true, and kept only if no plugin qualifies for
        // IsCustomMode on obj's runtime type.
        var __value1_7FFFEB48E234BCAB = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "IsCustomMode",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsCustomMode,
            mayBeInitial: true);
        var __plugin_7FFFEB48E234BCAB_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsCustomMode", minimumAffinity: 10, includeFallback: false);
        // A qualifying plugin replaces the IsCustomMode observable with one flagged mayBeInitial:
        // false and fromMethodCall: true.
        var __rawObservable_7FFFEB48E234BCAB_value1 = __plugin_7FFFEB48E234BCAB_1 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                __plugin_7FFFEB48E234BCAB_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, bool>>)(__e => __e.IsCustomMode)).Body,
                "IsCustomMode",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).IsCustomMode,
                mayBeInitial: false,
                fromMethodCall: true)
            : __value1_7FFFEB48E234BCAB;
        // Same pattern for CustomScript. The stream is typed string?, so the selector has to
        // handle a null script value.
        var __value2_7FFFEB48E234BCAB = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(
            (global::System.ComponentModel.INotifyPropertyChanged)obj,
            "CustomScript",
            static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).CustomScript,
            mayBeInitial: true);
        var __plugin_7FFFEB48E234BCAB_2 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CustomScript", minimumAffinity: 10, includeFallback: false);
        // The plugin lookup for CustomScript is independent of the one for IsCustomMode; its
        // result decides only this second stream.
        var __rawObservable_7FFFEB48E234BCAB_value2 = __plugin_7FFFEB48E234BCAB_2 is not null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(
                __plugin_7FFFEB48E234BCAB_2,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel, string?>>)(__e => __e.CustomScript)).Body,
                "CustomScript",
                static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.ProfileFitToolViewModel)__o).CustomScript,
                mayBeInitial: false,
                fromMethodCall: true)
            : __value2_7FFFEB48E234BCAB;
        // Merges the latest value from each stream through selector. Example: with IsCustomMode
        // true and CustomScript "fit.py", changing CustomScript to "fit2.py" calls selector(true,
        // "fit2.py"), and the resulting tuple is emitted.
        var __rawObservable_7FFFEB48E234BCAB = new global::ReactiveUI.Primitives.Reactive.Advanced.CombineLatestSignal<bool, string?, (bool, bool)>(__rawObservable_7FFFEB48E234BCAB_value1, __rawObservable_7FFFEB48E234BCAB_value2, selector);
        return __rawObservable_7FFFEB48E234BCAB;
    }
    /// <summary>
    /// Routes two call sites on ChartExportViewModel to this method. property1 and the caller data
    /// are ignored, so each of these call sites observes Status.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+20uQAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+23uQAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<string> __Intercept_WhenAnyValue_7FFFE8634F296450(
        this global::Brivirel.ViewModels.Chart.ChartExportViewModel objectToMonitor,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Chart.ChartExportViewModel, string?>> property1,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        return __WhenAnyValue_7FFFE8634F296450(
            objectToMonitor);
    }

    /// <summary>
    /// Status observer. It uses the same plugin-first choice as the IsRunning builder, with
    /// mayBeInitial: true only on the INotifyPropertyChanged branch.
    /// </summary>
    private static global::System.IObservable<string?> __WhenAnyValue_7FFFE8634F296450(global::Brivirel.ViewModels.Chart.ChartExportViewModel obj)
    {
        // The lookup uses ChartExportViewModel's runtime type, so a derived type registered with
        // its own plugin can take the plugin branch.
        var __plugin_7FFFE8634F296450_1 = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Status", minimumAffinity: 10, includeFallback: false);
        // A PropertyObservable is created only when no plugin qualifies. Otherwise the plugin gets
        // the Status member expression and getter, with fromMethodCall: false.
        var __rawObservable_7FFFE8634F296450 = __plugin_7FFFE8634F296450_1 is null
            ? new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(
                (global::System.ComponentModel.INotifyPropertyChanged)obj,
                "Status",
                static __o => ((global::Brivirel.ViewModels.Chart.ChartExportViewModel)__o).Status,
                mayBeInitial: true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(
                __plugin_7FFFE8634F296450_1,
                obj,
                ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Chart.ChartExportViewModel, string?>>)(__e => __e.Status)).Body,
                "Status",
                static __o => ((global::Brivirel.ViewModels.Chart.ChartExportViewModel)__o).Status,
                mayBeInitial: false,
                fromMethodCall: false);
        return __rawObservable_7FFFE8634F296450;
    }
    /// <summary>
    /// Routes one call site that reduces a bool and a string? on DiffractogramProcessingViewModel
    /// to a string through selector. Its expressions and caller data are discarded, so which two
    /// properties are watched is decided solely by the method it forwards to.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+296SAABEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<string> __Intercept_WhenAnyValue_0000350945EBDCF8(
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, string?>> property2,
         global::System.Func<bool, string?, string> selector,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // Passes along only the monitored object and the selector. The selector's bool and string?
        // arguments follow the order of property1 and property2 in the signature.
        return __WhenAnyValue_0000350945EBDCF8(
            objectToMonitor,
            selector);
    }
    /// <summary>
    /// A separate call site with the same parameter list as the one above. It forwards to a method
    /// with a different suffix, so the two sites can observe different properties even though their
    /// signatures are identical.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2yHcAgBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]
    internal static global::System.IObservable<string> __Intercept_WhenAnyValue_00003509B5DD1ABE(
        this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1,
         global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, string?>> property2,
         global::System.Func<bool, string?, string> selector,
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
        [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "",
        [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
        [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
    {
        // As with the other intercepts, only objectToMonitor and selector reach the target method;
        // the property expressions and caller information go unused.
        return __WhenAnyValue_00003509B5DD1ABE(
            objectToMonitor,
            selector);
    }
}
