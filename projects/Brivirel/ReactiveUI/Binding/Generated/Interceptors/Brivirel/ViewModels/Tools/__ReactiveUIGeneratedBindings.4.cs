/*
 * Lets callers read several view-model properties in three ways: as an observable of the value
 * over time, or directly from an owner passed as object or as INotifyPropertyChanged. Each
 * observable accessor follows the same path. A null owner gets the empty signal. Otherwise
 * ObservationAffinityChecker is asked about the owner's runtime type and property name, and its
 * answer chooses between a name-based PropertyObservable and a PluginPropertyObservable that also
 * carries the member expression. The only state is the instance held in bye, so the methods can be
 * called in any order. dor and dpd are identical; both observe Mode on AnalyticProfileViewModel.
 */
#pragma warning disable
using ReactiveUI.Binding;
using ReactiveUI.Primitives.Advanced;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
#pragma warning restore

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        private sealed partial class ah
        {
            /// <summary>
            /// The one shared instance that callers reach the accessors through. The class has no
            /// other fields, so this instance carries no per-binding state.
            /// </summary>
            public readonly static ah bye = new ah();
            /// <summary>
            /// The constructor does nothing. A second instance would behave exactly like bye,
            /// because there is nothing to initialise.
            /// </summary>
            public ah()
            {
            }
            /// <summary>
            /// Observable accessor for "IsDetached" (is_detached) property.
            /// </summary>
            internal global::System.IObservable<bool> dib(global::Brivirel.ViewModels.Base.DetachToWindowViewModel? __propObs2_p1)
            {
                // A null owner has no property to watch. The early return also keeps control from
                // reaching GetType below, which would throw NullReferenceException on null.
                if (__propObs2_p1 == null)
                {
                    // Returns the empty signal from ReactiveUI.Primitives.Advanced, typed for bool
                    // to match the declared IObservable<bool>.
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<bool>.Instance;
                }

                // GetType gives the runtime type, so a subclass of DetachToWindowViewModel is
                // looked up as that subclass. The name, the 10 and false are passed on unchanged,
                // and the code below only tests the result against null.
                var __propObs2_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs2_p1.GetType(), "IsDetached", 10, false);
                // A null result means no plugin was found for this type and name, so the
                // name-based observable is used instead.
                if (__propObs2_disc is null)
                {
                    // The static lambda captures nothing and casts whatever object it is given. It
                    // reads IsDetached correctly only because the owner passed alongside it is
                    // always a DetachToWindowViewModel.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(__propObs2_p1, "IsDetached", static __o => ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o).IsDetached, false);
                }

                // A plugin was found, so it goes in together with the owner, the body of an
                // expression tree for __e.IsDetached, the name, the same getter and two false
                // flags. That body is the member-access node for IsDetached. The expression tree
                // is built again on every call to dib.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(
                    __propObs2_disc,
                    __propObs2_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Base.DetachToWindowViewModel, bool>>)(__e => __e.IsDetached)).Body,
                    "IsDetached",
                    static __o => ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o).IsDetached,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal bool dic(object __o)
            {
                // Casts, then reads. An argument of another type throws InvalidCastException, and
                // a null argument passes the cast but throws NullReferenceException on the
                // property read, so callers must pass a real DetachToWindowViewModel.
                return ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o).IsDetached;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal bool did(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same read as dic. The INotifyPropertyChanged parameter narrows what compiles,
                // but whether the cast succeeds is still decided at run time.
                return ((global::Brivirel.ViewModels.Base.DetachToWindowViewModel)__o).IsDetached;
            }
            /// <summary>
            /// Observable accessor for "Mode" (mode) property.
            /// </summary>
            internal global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> dor(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel? __propObs1_p1)
            {
                // Same null guard as dib, here for an AnalyticProfileViewModel that owns Mode.
                if (__propObs1_p1 == null)
                {
                    // The empty signal is typed for InscriptionMode so that it fits the declared
                    // return type.
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>.Instance;
                }

                // The lookup is keyed on the runtime type and the literal "Mode". The string is
                // not tied to the property the lambdas below read, so renaming Mode needs this
                // literal updated by hand.
                var __propObs1_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs1_p1.GetType(), "Mode", 10, false);
                if (__propObs1_disc is null)
                {
                    // With no plugin, PropertyObservable receives the owner, "Mode" and a getter
                    // that re-reads Mode from the owner each time it runs.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(__propObs1_p1, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode, false);
                }

                // With a plugin, the __e.Mode expression body lets the plugin see the member
                // itself. The name string and getter are the same as on the fallback path.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(
                    __propObs1_disc,
                    __propObs1_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>>)(__e => __e.Mode)).Body,
                    "Mode",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode dos(object __o)
            {
                // Reads Mode after a cast to AnalyticProfileViewModel. Any other type throws
                // InvalidCastException.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode dot(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Identical to dos apart from the parameter type.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode;
            }
            /// <summary>
            /// Observable accessor for "State" (state) property.
            /// </summary>
            internal global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState> dow(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel? __propObs2_p1)
            {
                // State is watched on the same owner type as Mode. Each accessor makes its own
                // lookup and its own observable, so watching both properties performs two separate
                // lookups.
                if (__propObs2_p1 == null)
                {
                    // The empty signal is typed for AnalyticProfileState to match the return type.
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>.Instance;
                }

                // For an AnalyticProfileViewModel owner this asks about the pair (runtime type,
                // "State"). A null answer sends control to PropertyObservable, and any other
                // answer to PluginPropertyObservable.
                var __propObs2_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs2_p1.GetType(), "State", 10, false);
                if (__propObs2_disc is null)
                {
                    // The fallback getter casts and reads State afresh on each call.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(__propObs2_p1, "State", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State, false);
                }

                // The plugin path passes the __e.State body, "State", the same getter and two
                // false flags.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>(
                    __propObs2_disc,
                    __propObs2_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState>>)(__e => __e.State)).Body,
                    "State",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState dox(object __o)
            {
                // Casts to AnalyticProfileViewModel and returns State as the property holds it.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileState doy(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same read as dox through the INotifyPropertyChanged parameter.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).State;
            }
            /// <summary>
            /// Observable accessor for "Mode" (mode) property.
            /// </summary>
            internal global::System.IObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode> dpd(global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel? __propObs1_p1)
            {
                // dpd repeats dor line for line, so either can back a Mode binding. An edit made
                // to one and not the other would make the two accessors behave differently.
                if (__propObs1_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>.Instance;
                }

                // Same lookup as dor, on the runtime type and "Mode".
                var __propObs1_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs1_p1.GetType(), "Mode", 10, false);
                if (__propObs1_disc is null)
                {
                    // Same name-based fallback as dor.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(__propObs1_p1, "Mode", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode, false);
                }

                // Same plugin path as dor, with the __e.Mode body.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>(
                    __propObs1_disc,
                    __propObs1_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel, global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode>>)(__e => __e.Mode)).Body,
                    "Mode",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode dpe(object __o)
            {
                // Same as dos: cast, then read Mode.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal global::Brivirel.ViewModels.Tools.Diffractometer.InscriptionMode dpf(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same as dot.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.AnalyticProfileViewModel)__o).Mode;
            }
            /// <summary>
            /// Observable accessor for "Brand" (brand) property.
            /// </summary>
            internal global::System.IObservable<string> dpk(global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel? __propObs0_p1)
            {
                // A null DiffractometerLibraryViewModel owner gets the empty signal for string.
                if (__propObs0_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<string>.Instance;
                }

                // The lookup uses the runtime type and "Brand".
                var __propObs0_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs0_p1.GetType(), "Brand", 10, false);
                if (__propObs0_disc is null)
                {
                    // The fallback getter passes Brand through unchanged, null included, because
                    // Brand is a string.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>(__propObs0_p1, "Brand", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Brand, false);
                }

                // The plugin path passes the __e.Brand body alongside the name and getter.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(
                    __propObs0_disc,
                    __propObs0_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel, string>>)(__e => __e.Brand)).Body,
                    "Brand",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Brand,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal string dpl(object __o)
            {
                // Returns Brand after the cast. Nothing here replaces a null Brand with another
                // value.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Brand;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal string dpm(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same read as dpl through the INotifyPropertyChanged parameter.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Brand;
            }
            /// <summary>
            /// Observable accessor for "Model" (model) property.
            /// </summary>
            internal global::System.IObservable<string> dpp(global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel? __propObs1_p1)
            {
                // Model follows the Brand pattern on the same owner type; only the name literal
                // and the property read differ.
                if (__propObs1_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<string>.Instance;
                }

                // The lookup uses the runtime type and "Model".
                var __propObs1_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs1_p1.GetType(), "Model", 10, false);
                if (__propObs1_disc is null)
                {
                    // Name-based fallback that re-reads Model on each call of the getter.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>(__propObs1_p1, "Model", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Model, false);
                }

                // The plugin path passes the __e.Model body.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(
                    __propObs1_disc,
                    __propObs1_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel, string>>)(__e => __e.Model)).Body,
                    "Model",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Model,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal string dpq(object __o)
            {
                // Casts, then reads Model. A wrong type throws InvalidCastException.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Model;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal string dpr(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same as dpq.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Model;
            }
            /// <summary>
            /// Observable accessor for "Tag" (tag) property.
            /// </summary>
            internal global::System.IObservable<string> dpu(global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel? __propObs2_p1)
            {
                // Tag is the third string property observed on DiffractometerLibraryViewModel,
                // after Brand and Model.
                if (__propObs2_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<string>.Instance;
                }

                // The lookup uses the runtime type and "Tag".
                var __propObs2_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs2_p1.GetType(), "Tag", 10, false);
                if (__propObs2_disc is null)
                {
                    // The fallback getter returns Tag unchanged.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<string>(__propObs2_p1, "Tag", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Tag, false);
                }

                // The plugin path passes the __e.Tag body.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<string>(
                    __propObs2_disc,
                    __propObs2_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel, string>>)(__e => __e.Tag)).Body,
                    "Tag",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Tag,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal string dpv(object __o)
            {
                // Casts, then reads Tag.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Tag;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal string dpw(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same as dpv.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.DiffractometerLibraryViewModel)__o).Tag;
            }
            /// <summary>
            /// Observable accessor for "ExperimentalNames" (experimental_names) property.
            /// </summary>
            internal global::System.IObservable<global::System.Collections.Generic.IReadOnlyList<string>> dpz(global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel? __propObs3_p1)
            {
                // A null DiffractometerActiveWorkViewModel gets the empty signal for
                // IReadOnlyList<string>.
                if (__propObs3_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<global::System.Collections.Generic.IReadOnlyList<string>>.Instance;
                }

                // The lookup uses the runtime type and "ExperimentalNames".
                var __propObs3_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs3_p1.GetType(), "ExperimentalNames", 10, false);
                if (__propObs3_disc is null)
                {
                    // The getter returns the list reference the property currently holds. This
                    // accessor only reads the property and has no step that looks inside the list.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::System.Collections.Generic.IReadOnlyList<string>>(__propObs3_p1, "ExperimentalNames", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).ExperimentalNames, false);
                }

                // The plugin path passes the __e.ExperimentalNames body, with the same getter and
                // flags.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::System.Collections.Generic.IReadOnlyList<string>>(
                    __propObs3_disc,
                    __propObs3_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel, global::System.Collections.Generic.IReadOnlyList<string>>>)(__e => __e.ExperimentalNames)).Body,
                    "ExperimentalNames",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).ExperimentalNames,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal global::System.Collections.Generic.IReadOnlyList<string> dqa(object __o)
            {
                // Returns the list object as held by ExperimentalNames, with no copy made here.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).ExperimentalNames;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal global::System.Collections.Generic.IReadOnlyList<string> dqb(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same read as dqa.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).ExperimentalNames;
            }
            /// <summary>
            /// Observable accessor for "SelectedExperimentalIndex" (selected_experimental_index) property.
            /// </summary>
            internal global::System.IObservable<int> dqe(global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel? __propObs4_p1)
            {
                // SelectedExperimentalIndex is observed on the same owner as ExperimentalNames,
                // through a separate lookup.
                if (__propObs4_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<int>.Instance;
                }

                // The lookup uses the runtime type and "SelectedExperimentalIndex".
                var __propObs4_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs4_p1.GetType(), "SelectedExperimentalIndex", 10, false);
                if (__propObs4_disc is null)
                {
                    // The int is read as is. Nothing here checks it against the length of
                    // ExperimentalNames, so a value such as -1 passes straight through.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<int>(__propObs4_p1, "SelectedExperimentalIndex", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).SelectedExperimentalIndex, false);
                }

                // The plugin path passes the __e.SelectedExperimentalIndex body.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<int>(
                    __propObs4_disc,
                    __propObs4_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel, int>>)(__e => __e.SelectedExperimentalIndex)).Body,
                    "SelectedExperimentalIndex",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).SelectedExperimentalIndex,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal int dqf(object __o)
            {
                // Casts, then returns the index as a plain int.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).SelectedExperimentalIndex;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal int dqg(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same as dqf.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.ActiveWork.DiffractometerActiveWorkViewModel)__o).SelectedExperimentalIndex;
            }
            /// <summary>
            /// Observable accessor for "ExportScale" (export_scale) property.
            /// </summary>
            internal global::System.IObservable<double> dqj(global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel? __propObs5_p1)
            {
                // A null DiffractometerFigureViewModel owner gets the empty signal for double.
                if (__propObs5_p1 == null)
                {
                    return global::ReactiveUI.Primitives.Advanced.ImmutableEmptySignal<double>.Instance;
                }

                // The lookup uses the runtime type and "ExportScale".
                var __propObs5_disc = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(__propObs5_p1.GetType(), "ExportScale", 10, false);
                if (__propObs5_disc is null)
                {
                    // The getter returns ExportScale with no rounding or bounds applied.
                    return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<double>(__propObs5_p1, "ExportScale", static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel)__o).ExportScale, false);
                }

                // The plugin path passes the __e.ExportScale body.
                return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<double>(
                    __propObs5_disc,
                    __propObs5_p1,
                    ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel, double>>)(__e => __e.ExportScale)).Body,
                    "ExportScale",
                    static __o => ((global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel)__o).ExportScale,
                    false,
                    false);
            }
            /// <summary>
            ///   Bindings to get the value of a property.
            /// </summary>
            internal double dqk(object __o)
            {
                // Casts, then returns ExportScale unchanged.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel)__o).ExportScale;
            }
            /// <summary>
            ///   Binds the specified instance to get the value of a property.
            /// </summary>
            internal double dql(global::System.ComponentModel.INotifyPropertyChanged __o)
            {
                // Same read as dqk through the INotifyPropertyChanged parameter.
                return ((global::Brivirel.ViewModels.Tools.Diffractometer.Figure.DiffractometerFigureViewModel)__o).ExportScale;
            }
        }
    }
}
