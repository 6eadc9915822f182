/*
 * Builds property-change observables for DiffractionSimulatorViewModel and routes WhenAnyValue
 * calls to them. Each InterceptsLocation-marked method keeps the WhenAnyValue signature but uses
 * only objectToMonitor, which it passes to a private __WhenAnyValue_ helper with the same suffix.
 * Each helper asks ObservationAffinityChecker for a plugin for the named property on the object's
 * runtime type. If a plugin is found, the helper wraps it in a PluginPropertyObservable built from
 * the property's expression body; otherwise it falls back to a PropertyObservable. Helpers that
 * watch several properties build one observable per property and merge them, either through
 * CombineLatestSignal with a caller's selector or through LinqExtensions.CombineLatest into
 * PropertyValues.
 */
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Primitives.Reactive.Advanced;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools;

internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// Watches Model and IsDragging on obj and feeds both into the caller's selector, so the result
    /// is a bool stream derived from the pair rather than either raw value. Nothing here
    /// subscribes: the two property observables are only built and handed to CombineLatestSignal.
    /// </summary>
    private static IObservable<bool> __WhenAnyValue_000004800D7CF95E(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj, System.Func<Pelrenia.CIF.StructureModel, bool, bool> selector)
    {
        // The plugin lookup is keyed by obj.GetType(), the runtime type, so a subclass of the view
        // model may get a different plugin than the declared type would. In the plugin branch, the
        // cast lambda exists only to supply its Body, a member-access expression for Model. The
        // separate __o getter takes an untyped object and casts it back to the view model type to
        // read the value.
        IObservable<Pelrenia.CIF.StructureModel> model =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Model", 10, false) is { } modelPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Pelrenia.CIF.StructureModel>(modelPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, Pelrenia.CIF.StructureModel>>)(__e => __e.Model)).Body, "Model", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Model, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Pelrenia.CIF.StructureModel>(obj, "Model", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).Model, true);
        // Uses the same plugin-or-fallback choice as Model, applied to IsDragging. Each property
        // gets its own lookup, so the two streams may be backed by different observable types.
        IObservable<bool> isDragging =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsDragging", 10, false) is { } isDraggingPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(isDraggingPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, bool>>)(__e => __e.IsDragging)).Body, "IsDragging", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).IsDragging, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsDragging", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).IsDragging, true);
        // Argument order matters: model is the first input and isDragging the second, matching the
        // selector's parameter order of StructureModel then bool.
        return new CombineLatestSignal<Pelrenia.CIF.StructureModel, bool, bool>(model, isDragging, selector);
    }
    /// <summary>
    /// Calls at the source location recorded in the attribute are routed here in place of
    /// WhenAnyValue. Only objectToMonitor is used. The property1 lambda, its captured text and the
    /// caller file and line are accepted so the signature matches, then ignored. The watched
    /// property, SelectedRigidBody, is therefore fixed by the helper below, not by the lambda
    /// passed at the call site.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BckqAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
    internal static IObservable<string?> __Intercept_WhenAnyValue_0000047FC2C8A873(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, string?>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools.__ReactiveUIGeneratedBindings.__WhenAnyValue_0000047FC2C8A873(objectToMonitor);
    /// <summary>
    /// In this single-property form there is no combining step, and the chosen observable is
    /// returned directly. Unlike the multi-property helpers in this class, the last argument to
    /// PluginPropertyObservable is false here.
    /// </summary>
    private static IObservable<string?> __WhenAnyValue_0000047FC2C8A873(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj) =>
        global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedRigidBody", 10, false) is { } plugin
        ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string?>(plugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, string?>>)(__e => __e.SelectedRigidBody)).Body, "SelectedRigidBody", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedRigidBody, false, false)
        : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string?>(obj, "SelectedRigidBody", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).SelectedRigidBody, true);
    /// <summary>
    /// Two InterceptsLocation attributes route two separate call sites to this one method. Both
    /// sites therefore observe RigidDistortion, and any change to this method or its helper affects
    /// both.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BaAsAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BdkvAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
    internal static IObservable<Pelrenia.CIF.StructureDistortionKind> __Intercept_WhenAnyValue_000004800826689B(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, Pelrenia.CIF.StructureDistortionKind>> property1, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools.__ReactiveUIGeneratedBindings.__WhenAnyValue_000004800826689B(objectToMonitor);
    /// <summary>
    /// Returns RigidDistortion changes as StructureDistortionKind values. It uses the same
    /// plugin-or-fallback choice as SelectedRigidBody, including the false final argument to
    /// PluginPropertyObservable.
    /// </summary>
    private static IObservable<Pelrenia.CIF.StructureDistortionKind> __WhenAnyValue_000004800826689B(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj) =>
        global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidDistortion", 10, false) is { } plugin
        ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<Pelrenia.CIF.StructureDistortionKind>(plugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, Pelrenia.CIF.StructureDistortionKind>>)(__e => __e.RigidDistortion)).Body, "RigidDistortion", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidDistortion, false, false)
        : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<Pelrenia.CIF.StructureDistortionKind>(obj, "RigidDistortion", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidDistortion, true);
    /// <summary>
    /// Takes six property lambdas but forwards only objectToMonitor. The six doubles observed, and
    /// their order in the resulting PropertyValues, are fixed by the helper below rather than by
    /// the lambdas at the call site.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BR0xAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
    internal static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<double, double, double, double, double, double>> __Intercept_WhenAnyValue_0000047F86BFDA42(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property1, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property2, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property3, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property4, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property5, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property6, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property3))] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property4))] string property4Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property5))] string property5Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property6))] string property6Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools.__ReactiveUIGeneratedBindings.__WhenAnyValue_0000047F86BFDA42(objectToMonitor);
    /// <summary>
    /// Builds one observable per rigid-body parameter, three rotations then three shifts, and
    /// merges them into a single PropertyValues stream. Each lookup runs separately every time this
    /// method is called, so the six properties may use different plugins or a mix of plugin and
    /// fallback observables.
    /// </summary>
    private static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<double, double, double, double, double, double>> __WhenAnyValue_0000047F86BFDA42(global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel obj)
    {
        // RigidRotationX is the first input and fills slot p1 of the combined value.
        IObservable<double> rotationX =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidRotationX", 10, false) is { } rotationXPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(rotationXPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidRotationX)).Body, "RigidRotationX", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationX, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidRotationX", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationX, true);
        IObservable<double> rotationY =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidRotationY", 10, false) is { } rotationYPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(rotationYPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidRotationY)).Body, "RigidRotationY", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationY, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidRotationY", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationY, true);
        // RigidRotationZ is the third input and fills p3, the last rotation slot.
        IObservable<double> rotationZ =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidRotationZ", 10, false) is { } rotationZPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(rotationZPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidRotationZ)).Body, "RigidRotationZ", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationZ, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidRotationZ", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidRotationZ, true);
        // RigidShiftX is the fourth input, so it lands in p4 after the three rotations.
        IObservable<double> shiftX =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidShiftX", 10, false) is { } shiftXPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(shiftXPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidShiftX)).Body, "RigidShiftX", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftX, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidShiftX", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftX, true);
        IObservable<double> shiftY =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidShiftY", 10, false) is { } shiftYPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(shiftYPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidShiftY)).Body, "RigidShiftY", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftY, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidShiftY", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftY, true);
        // RigidShiftZ is the last input and fills p6.
        IObservable<double> shiftZ =
            global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RigidShiftZ", 10, false) is { } shiftZPlugin
            ? new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(shiftZPlugin, obj, ((Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>>)(__e => __e.RigidShiftZ)).Body, "RigidShiftZ", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftZ, false, true)
            : new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(obj, "RigidShiftZ", __o => ((global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel)__o).RigidShiftZ, true);
        // The positional arguments decide the slots: p1 to p3 are rotations X, Y and Z, and p4 to
        // p6 are shifts X, Y and Z. With combine-latest behaviour, suppose the six properties hold
        // 10, 20, 30, 0, 0 and 0 and RigidShiftY then changes to 2.5. The next value is
        // PropertyValues(10, 20, 30, 0, 2.5, 0). All six are double, so reordering these arguments
        // would compile but silently swap values for any subscriber that reads by position.
        return global::ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest<double, double, double, double, double, double, global::ReactiveUI.Binding.Reactive.PropertyValues<double, double, double, double, double, double>>(
            rotationX,
            rotationY,
            rotationZ,
            shiftX,
            shiftY,
            shiftZ,
            (p1, p2, p3, p4, p5, p6) => new global::ReactiveUI.Binding.Reactive.PropertyValues<double, double, double, double, double, double>(p1, p2, p3, p4, p5, p6));
    }
    /// <summary>
    /// Routes a call site that passes five lambdas, typed StructureDistortionKind, double, int, int
    /// and int, to __WhenAnyValue_0000047F9F554D18, passing only objectToMonitor. As with the other
    /// methods here, the lambdas and caller information are accepted but unused. The emitted
    /// PropertyValues keeps those five types in that order.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocation(1, "GeRR8OQ8KDbJmD8RWIX2BToyAABEaWZmcmFjdGlvblNpbXVsYXRvclZpZXdNb2RlbC5SaWdpZEJvZHkuY3M=")]
    internal static IObservable<global::ReactiveUI.Binding.Reactive.PropertyValues<Pelrenia.CIF.StructureDistortionKind, double, int, int, int>> __Intercept_WhenAnyValue_0000047F9F554D18(this global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, Pelrenia.CIF.StructureDistortionKind>> property1, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, double>> property2, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, int>> property3, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, int>> property4, Expression<Func<global::Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel, int>> property5, [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property2))] string property2Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property3))] string property3Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property4))] string property4Expression = "", [global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property5))] string property5Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0) =>ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools.__ReactiveUIGeneratedBindings.__WhenAnyValue_0000047F9F554D18(objectToMonitor);
}
