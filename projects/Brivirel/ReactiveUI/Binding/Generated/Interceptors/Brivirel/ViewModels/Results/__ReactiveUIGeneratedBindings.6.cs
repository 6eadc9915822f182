/*
 * Wraps observables on the Results view models into ObservableAsPropertyHelper instances that
 * notify one fixed property name on their owner. Each public intercept method is bound by
 * InterceptsLocationAttribute to one ToProperty call site and forwards to a private helper with
 * fixed settings: initial value false or null, subscription not deferred, and a null scheduler.
 * The helper passes two callbacks to Create. Each callback casts its owner argument back to the
 * concrete view model type and raises PropertyChanged or PropertyChanging by name. Neither
 * callback uses the value.
 */
using System.Reactive.Concurrency;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Reactive;
using Brivirel.ViewModels.Results;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Results;

internal static partial class __ReactiveUIGeneratedBindings
{
    /// <summary>
    /// The HasProfiles name is a string literal, so renaming the property on
    /// ResultsPhaseGeneralViewModel without changing it here would notify a name that no longer
    /// exists. Initial value, deferral and scheduler come from the caller.
    /// </summary>
    private static ObservableAsPropertyHelper<bool> __ToProperty_00000ACFF8B7D4A9(
        global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel source,
        bool initialValue,
        bool deferSubscription,
        IScheduler scheduler) => ObservableAsPropertyHelper<bool>.Create(target, source, (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel)__owner).RaisePropertyChanged("HasProfiles"), (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel)__owner).RaisePropertyChanging("HasProfiles"), initialValue, deferSubscription, scheduler);

    /// <summary>
    /// This is the same shape as the HasProfiles helper, but it notifies HasPOrientation on
    /// ResultsPhaseGeneralViewModel.
    /// </summary>
    private static ObservableAsPropertyHelper<bool> __ToProperty_00000AD028F68A3E(
        global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel source,
        bool initialValue,
        bool deferSubscription,
        IScheduler scheduler) => ObservableAsPropertyHelper<bool>.Create(target, source, (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel)__owner).RaisePropertyChanged("HasPOrientation"), (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseGeneralViewModel)__owner).RaisePropertyChanging("HasPOrientation"), initialValue, deferSubscription, scheduler);

    /// <summary>
    /// The property string from the call site is ignored, because the notified name is fixed in the
    /// helper below. The helper's result is both written to the out parameter and returned, so the
    /// call site gets the same instance either way.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "uZrVYNtgOK7bv2IpdVczpaQVAABSZXN1bHRzUGhhc2VWaWV3TW9kZWwuY3M=")]
    internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_000014EEE4FC912E(
        this global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsPhaseViewModel source,
        string property,
        out ObservableAsPropertyHelper<bool> result) => result = __ToProperty_000014EEE4FC912E(target, source, false, false, null);

    /// <summary>
    /// This notifies Has3DImage on ResultsPhaseViewModel. With initialValue false, the property
    /// reads false until the target observable first emits.
    /// </summary>
    private static ObservableAsPropertyHelper<bool> __ToProperty_000014EEE4FC912E(
        global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsPhaseViewModel source,
        bool initialValue,
        bool deferSubscription,
        IScheduler scheduler) => ObservableAsPropertyHelper<bool>.Create(target, source, (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseViewModel)__owner).RaisePropertyChanged("Has3DImage"), (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsPhaseViewModel)__owner).RaisePropertyChanging("Has3DImage"), initialValue, deferSubscription, scheduler);

    /// <summary>
    /// This intercepts a ToProperty call on ResultsReflectionViewModel. As with the others, it
    /// passes false, false and null for initial value, deferral and scheduler.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "gOaigufniC8PAxMhj2cHoukJAABSZXN1bHRzUmVmbGVjdGlvblZpZXdNb2RlbC5jcw==")]
    internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFEF8087F1C413(
        this global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsReflectionViewModel source,
        string property,
        out ObservableAsPropertyHelper<bool> result) => result = __ToProperty_7FFFEF8087F1C413(target, source, false, false, null);

    /// <summary>
    /// The owner is cast to ResultsReflectionViewModel, so an owner of another type would throw
    /// InvalidCastException at notification time.
    /// </summary>
    private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFEF8087F1C413(
        global::System.IObservable<bool> target,
        global::Brivirel.ViewModels.Results.ResultsReflectionViewModel source,
        bool initialValue,
        bool deferSubscription,
        IScheduler scheduler) => ObservableAsPropertyHelper<bool>.Create(target, source, (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsReflectionViewModel)__owner).RaisePropertyChanged("HasReflections"), (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsReflectionViewModel)__owner).RaisePropertyChanging("HasReflections"), initialValue, deferSubscription, scheduler);

    /// <summary>
    /// This is the only intercept here over a reference type. Its initial value is null rather than
    /// false, so ResultsVMToShow reads null until the observable emits a ViewModelBase.
    /// </summary>
    [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, "0k5ZX2fSQ5iGmpoWAFRrlGdvAABSZXN1bHRzVmlld01vZGVsLmNz")]
    internal static ObservableAsPropertyHelper<global::Brivirel.ViewModels.Base.ViewModelBase> __Intercept_ToProperty_00000F2A106C30A5(
        this global::System.IObservable<global::Brivirel.ViewModels.Base.ViewModelBase> target,
        global::Brivirel.ViewModels.Results.ResultsViewModel source,
        string property,
        out ObservableAsPropertyHelper<global::Brivirel.ViewModels.Base.ViewModelBase> result) => result = __ToProperty_00000F2A106C30A5(target, source, null, false, null);

    /// <summary>
    /// The notified name is ResultsVMToShow on ResultsViewModel, and the helper's type parameter is
    /// ViewModelBase, matching the observable's element type.
    /// </summary>
    private static ObservableAsPropertyHelper<global::Brivirel.ViewModels.Base.ViewModelBase> __ToProperty_00000F2A106C30A5(
        global::System.IObservable<global::Brivirel.ViewModels.Base.ViewModelBase> target,
        global::Brivirel.ViewModels.Results.ResultsViewModel source,
        global::Brivirel.ViewModels.Base.ViewModelBase initialValue,
        bool deferSubscription,
        IScheduler scheduler) => ObservableAsPropertyHelper<global::Brivirel.ViewModels.Base.ViewModelBase>.Create(target, source, (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsViewModel)__owner).RaisePropertyChanged("ResultsVMToShow"), (__owner, __value) => ((global::Brivirel.ViewModels.Results.ResultsViewModel)__owner).RaisePropertyChanging("ResultsVMToShow"), initialValue, deferSubscription, scheduler);
}
