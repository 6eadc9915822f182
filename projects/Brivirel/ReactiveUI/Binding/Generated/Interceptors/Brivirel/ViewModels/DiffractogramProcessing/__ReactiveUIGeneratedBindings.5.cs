/*
 * Turns lambda-based WhenAnyValue calls on a DiffractogramProcessingViewModel into direct
 * observable chains that read a value from the view model's Denoise tool, such as its
 * SelectedMethod, WaveletFamily or ChebyshevDegree. Each method marked with InterceptsLocation
 * stands in for one call site and passes only the monitored object to a helper whose name ends in
 * the same hex suffix. Every helper shown follows one pipeline: it watches Denoise, uses a
 * plugin-backed observer if ObservationAffinityChecker finds one for the runtime type, maps each
 * Denoise instance to an observable of its inner property, and wraps the result in UniqueSignal
 * with the type's default equality comparer. The class has no fields, so every call builds a new,
 * independent chain.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Brivirel.Models.DiffractogramProcessing;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Observables;

#nullable enable

#pragma warning disable
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
 using System;

 using System.Diagnostics.CodeAnalysis;

 using System.Linq.Expressions;


 using System.Runtime.CompilerServices;



 internal static partial class __ReactiveUIGeneratedBindings

 {
  /// <summary>
  /// Produces the stream of the Denoise tool's SelectedMethod. It has the same shape as the other
  /// helpers and differs only in the inner property and its element type, DenoiseMethodItem.
  /// </summary>
  private static global::System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>

  __WhenAnyValue_000035092934D7BB(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {
   // Default observer for Denoise on obj. The static lambda casts the untyped source back to the
   // view model to read the current value, and it captures nothing. It is built before the plugin
   // check, so it exists on both paths but is returned only when no plugin is found.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // The lookup uses the runtime type of obj, not the declared type, so a subclass can get a
   // different answer than the base view model. The property is named by the string "Denoise",
   // which has to stay in step with the getter lambdas and the expression tree if the property is
   // renamed.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // A non-null plugin wins. In that case the plugin observer gets the plugin, the object, the
   // member-access body of a typed expression tree, the property name and the same getter.
   // Otherwise the default observer from above is used. Either way the result is typed as an
   // observable of DenoiseToolViewModel.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // SwitchMapSignal maps each DenoiseToolViewModel emitted for Denoise to that tool's own
   // WhenAnyValue stream of SelectedMethod, so observation follows whichever tool object Denoise
   // currently holds. UniqueSignal receives EqualityComparer<DenoiseMethodItem>.Default, so
   // whatever equality DenoiseMethodItem defines decides which values count as the same.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(__e0r, static __x => __x.WhenAnyValue(__y => __y.SelectedMethod)),

    EqualityComparer<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>.Default);

  }

  

  /// <summary>
  /// The attribute binds one WhenAnyValue call site to this method, so that call runs here instead.
  /// The encoded string identifies the location and is used as is. The arguments property1,
  /// property1Expression, callerFilePath and callerLineNumber are never read. The observed path is
  /// fixed inside the helper, so the lambda written at the call site does not change what is
  /// watched.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+22SNAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>

  __Intercept_WhenAnyValue_00003508D1B1270F(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Only the monitored object is passed on. The helper below builds a fresh
   // Denoise-to-WaveletFamily chain on every call.
   return __WhenAnyValue_00003508D1B1270F(objectToMonitor);

  }

  

  /// <summary>
  /// Same pipeline as the SelectedMethod helper, ending in the tool's WaveletFamily value of type
  /// WaveletDenoiseFamily.
  /// </summary>
  static global::System.IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>

  __WhenAnyValue_00003508D1B1270F(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // Default Denoise observer, created anew for each call, so separate chains never share an
   // observer instance.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // The plugin lookup runs again on every call, keyed by the runtime type and the name "Denoise".
   // The same callerLine argument is passed in every helper shown.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // Uses the plugin-backed observer when the lookup returned a plugin, and the default observer
   // built above otherwise.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Switches into each Denoise tool's WaveletFamily. Values are compared with
   // EqualityComparer<WaveletDenoiseFamily>.Default.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>(__e0r, static __x => __x.WhenAnyValue(__y => __y.WaveletFamily)),

    EqualityComparer<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>.Default);

  }

  

  /// <summary>
  /// Intercepts an int-valued WhenAnyValue call. Like the four int interceptors after it, it
  /// returns a Denoise.ChebyshevDegree stream whatever lambda was passed as property1, because that
  /// argument is not read.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+28GNAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<int>

  __Intercept_WhenAnyValue_00003508FE15DCE9(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, int>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Forwards the object to the helper with the same suffix; each call yields a new chain.
   return __WhenAnyValue_00003508FE15DCE9(objectToMonitor);

  }

  

  /// <summary>
  /// Reroutes a second int-valued call site. The five int interceptors differ only in the encoded
  /// location and in which helper they call.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2x2OAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<int>

  __Intercept_WhenAnyValue_00003508FAD1D2DC(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, int>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Forwards to its own ChebyshevDegree helper, so this call site gets a chain separate from the
   // others.
   return __WhenAnyValue_00003508FAD1D2DC(objectToMonitor);

  }

  

  /// <summary>
  /// Third int-valued call site, handled in the same way: the expression and caller details are
  /// ignored.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2xKQAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<int>

  __Intercept_WhenAnyValue_000035099C202484(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, int>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Delegates to the matching helper, which rebuilds the full Denoise pipeline.
   return __WhenAnyValue_000035099C202484(objectToMonitor);

  }

  

  /// <summary>
  /// Fourth int-valued call site. Its encoded string is what ties it to one specific call in the
  /// view model source.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+23yQAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<int>

  __Intercept_WhenAnyValue_0000350918F89CA6(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, int>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Passes only objectToMonitor; nothing about the call site reaches the helper.
   return __WhenAnyValue_0000350918F89CA6(objectToMonitor);

  }

  

  /// <summary>
  /// Fifth int-valued call site, again resolved to a ChebyshevDegree stream.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+2++QAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<int>

  __Intercept_WhenAnyValue_00003509253E2C0D(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, int>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // Delegates to the last of the five identical ChebyshevDegree helpers.
   return __WhenAnyValue_00003509253E2C0D(objectToMonitor);

  }

  

  /// <summary>
  /// Builds the ChebyshevDegree stream: Denoise is observed on obj, then each tool's degree. The
  /// four helpers after this one have the same body, so any change to the pipeline has to be made
  /// in all five to keep the call sites consistent.
  /// </summary>
  static global::System.IObservable<int>

  __WhenAnyValue_00003508FE15DCE9(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // Default Denoise observer, reading the property through a static cast-and-get lambda.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // Plugin lookup for the runtime type of obj and the name "Denoise".
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // The plugin observer replaces the default one only when a plugin was found.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Example: if the current tool's degree goes 3, 3, 5, EqualityComparer<int>.Default treats the
   // two 3s as equal and 3 and 5 as different. That is the test UniqueSignal is given for telling
   // repeats from new values. If Denoise is then replaced by a tool whose degree is also 5, the
   // switched stream reads from the new tool, and the comparer again finds 5 equal to 5.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<int>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>(__e0r, static __x => __x.WhenAnyValue(__y => __y.ChebyshevDegree)),

    EqualityComparer<int>.Default);

  }

  

  /// <summary>
  /// Same ChebyshevDegree pipeline as the helper above, reached from its own interceptor.
  /// </summary>
  static global::System.IObservable<int>

  __WhenAnyValue_00003508FAD1D2DC(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // A fresh default Denoise observer for this chain.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // The lookup is repeated here, not cached in the class; the class has no fields to hold a
   // result.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // Chooses the plugin or the default observer, as in every helper.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Switches to the current tool's ChebyshevDegree and compares ints by value.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<int>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>(__e0r, static __x => __x.WhenAnyValue(__y => __y.ChebyshevDegree)),

    EqualityComparer<int>.Default);

  }

  

  /// <summary>
  /// A third copy of the ChebyshevDegree pipeline, reached from its own interceptor.
  /// </summary>
  static global::System.IObservable<int>

  __WhenAnyValue_000035099C202484(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // The default Denoise observer for this copy.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // Plugin lookup with the same type, name and callerLine as the other copies.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // Falls back to the default observer when the lookup returns null.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Same switch and int comparison as the other ChebyshevDegree copies.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<int>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>(__e0r, static __x => __x.WhenAnyValue(__y => __y.ChebyshevDegree)),

    EqualityComparer<int>.Default);

  }

  

  /// <summary>
  /// A fourth copy of the ChebyshevDegree pipeline.
  /// </summary>
  static global::System.IObservable<int>

  __WhenAnyValue_0000350918F89CA6(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // The default Denoise observer, built per call.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // Plugin lookup keyed on the runtime type of obj.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // Prefers the plugin observer when one is available.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Maps each Denoise tool to its ChebyshevDegree stream.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<int>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>(__e0r, static __x => __x.WhenAnyValue(__y => __y.ChebyshevDegree)),

    EqualityComparer<int>.Default);

  }

  

  /// <summary>
  /// The fifth and last ChebyshevDegree copy.
  /// </summary>
  static global::System.IObservable<int>

  __WhenAnyValue_00003509253E2C0D(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)

  {

   // The default Denoise observer for this chain.
   var __e0t0 = new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(obj, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise);



   // The same plugin lookup as in the other helpers.
   var __e0p = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Denoise", callerLine: 10);



   // Uses the plugin observer or the default, decided per call.
   System.IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>

    __e0r = __e0p is not null

            ? new ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>(__e0p, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel>>)(__e => __e.Denoise)).Body, "Denoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).Denoise)

            : __e0t0;



   // Ends the chain in UniqueSignal<int> over the switched ChebyshevDegree stream.
   return new ReactiveUI.Primitives.Reactive.Advanced.UniqueSignal<int>(

    new global::ReactiveUI.Primitives.Reactive.Advanced.SwitchMapSignal<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>(__e0r, static __x => __x.WhenAnyValue(__y => __y.ChebyshevDegree)),

    EqualityComparer<int>.Default);

  }

  

  /// <summary>
  /// Intercepts a WhenAnyValue call typed as WaveletThresholdMode. As with the other interceptors,
  /// the encoded string picks the call site, and the expression and caller arguments are not read.
  /// </summary>
  [InterceptsLocation(1, "WgS0bsrjnG7dLKpXoSz+23qOAQBEaWZmcmFjdG9ncmFtUHJvY2Vzc2luZ1ZpZXdNb2RlbC5jcw==")]

  internal static global::System.IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>

  __Intercept_WhenAnyValue_000035097B732B49(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>> property1, [CallerArgumentExpression("property1")] string property1Expression = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)

  {

   // The result comes entirely from the helper with the suffix 000035097B732B49, which builds the
   // chain for this call site.
   return __WhenAnyValue_000035097B732B49(objectToMonitor);

  }

 }

}
