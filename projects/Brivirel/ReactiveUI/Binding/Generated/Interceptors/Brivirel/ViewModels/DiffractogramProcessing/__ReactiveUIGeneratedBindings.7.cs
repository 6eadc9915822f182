/*
 * Builds observables that report the current values of fixed sets of properties on the
 * diffractogram-processing tool view models, packed into one PropertyValues record per emission.
 * Each intercepting extension method replaces one WhenAnyValue call site, ignores its lambda and
 * caller-info arguments, and hands only the monitored object to a private helper. For each
 * property, a helper builds a change observable over the object's INotifyPropertyChanged events.
 * It swaps that observable for a plugin-backed one when ObservationAffinityChecker returns a
 * plugin for that runtime type and property name. A combine step then merges the per-property
 * streams, and its selector keeps argument order. Every call constructs new observables, so no
 * state is shared between calls.
 */
using System;
using System.ComponentModel;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

#nullable enable
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Fallback;
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Primitives.Reactive.Advanced;
using System.Linq.Expressions;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing
{
    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Observes seven BackgroundToolViewModel properties and yields records whose positions, in
        /// order, are the method item, four doubles, a bool and the custom function item.
        /// </summary>
        private static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem, double, double, double, double, bool, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>> __WhenAnyValue_00001B64465EB1D0(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel obj)
        {
            // The explicit cast to INotifyPropertyChanged runs here, before the plugin lookup, so
            // an object whose runtime type lacks the interface throws InvalidCastException even if
            // a plugin would have been chosen. The getter receives the source as object and casts
            // it back to read SelectedMethod.
            var observable0 = new PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(
                                (INotifyPropertyChanged)obj,
                                "SelectedMethod",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedMethod,
                                true);
            // The lookup uses the object's runtime type rather than the declared parameter type,
            // so a subclass can get a different plugin. A null obj fails here at the latest,
            // because GetType is called on it.
            var plugin0 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod");
            // A non-null plugin gets the body of an expression tree for __e.SelectedMethod, which
            // is a member access on the lambda parameter, plus the name and the same getter.
            // Otherwise the INotifyPropertyChanged-based observable0 is kept. Both branches are
            // typed IObservable of the property type, so the combine step does not depend on which
            // path was taken.
            IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem> prop0 = plugin0 is not null
                                        ? new PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>(plugin0, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedMethod, false, true)
                                        : observable0;
            // ArplsLambdaExponent follows the same build-then-maybe-replace pattern and fills the
            // record's second position.
            var observable1 = new PropertyObservable<double>(
                                (INotifyPropertyChanged)obj,
                                "ArplsLambdaExponent",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).ArplsLambdaExponent,
                                true);
            var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ArplsLambdaExponent");
            IObservable<double> prop1 = plugin1 is not null
                                        ? new PluginPropertyObservable<double>(plugin1, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>>)(__e => __e.ArplsLambdaExponent)).Body, "ArplsLambdaExponent", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).ArplsLambdaExponent, false, true)
                                        : observable1;
            // SnipMaxHalfWindow is read as a double and fills the third position.
            var observable2 = new PropertyObservable<double>(
                                (INotifyPropertyChanged)obj,
                                "SnipMaxHalfWindow",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SnipMaxHalfWindow,
                                true);
            var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SnipMaxHalfWindow");
            IObservable<double> prop2 = plugin2 is not null
                                        ? new PluginPropertyObservable<double>(plugin2, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>>)(__e => __e.SnipMaxHalfWindow)).Body, "SnipMaxHalfWindow", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SnipMaxHalfWindow, false, true)
                                        : observable2;
            // PolynomialDegree is observed as a double, not an integer, and fills the fourth
            // position.
            var observable3 = new PropertyObservable<double>(
                                (INotifyPropertyChanged)obj,
                                "PolynomialDegree",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).PolynomialDegree,
                                true);
            var plugin3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PolynomialDegree");
            IObservable<double> prop3 = plugin3 is not null
                                        ? new PluginPropertyObservable<double>(plugin3, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>>)(__e => __e.PolynomialDegree)).Body, "PolynomialDegree", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).PolynomialDegree, false, true)
                                        : observable3;
            // RCut fills the fifth position. It shares the double type with the three previous
            // values, so only argument order keeps them apart.
            var observable4 = new PropertyObservable<double>(
                                (INotifyPropertyChanged)obj,
                                "RCut",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).RCut,
                                true);
            var plugin4 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "RCut");
            IObservable<double> prop4 = plugin4 is not null
                                        ? new PluginPropertyObservable<double>(plugin4, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>>)(__e => __e.RCut)).Body, "RCut", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).RCut, false, true)
                                        : observable4;
            // UseLorchWindow is the only bool in this set and fills the sixth position.
            var observable5 = new PropertyObservable<bool>(
                                (INotifyPropertyChanged)obj,
                                "UseLorchWindow",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).UseLorchWindow,
                                true);
            var plugin5 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "UseLorchWindow");
            IObservable<bool> prop5 = plugin5 is not null
                                        ? new PluginPropertyObservable<bool>(plugin5, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, bool>>)(__e => __e.UseLorchWindow)).Body, "UseLorchWindow", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).UseLorchWindow, false, true)
                                        : observable5;
            // SelectedCustomFunction fills the seventh and last position.
            var observable6 = new PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>(
                                (INotifyPropertyChanged)obj,
                                "SelectedCustomFunction",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedCustomFunction,
                                true);
            var plugin6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedCustomFunction");
            IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem> prop6 = plugin6 is not null
                                        ? new PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>(plugin6, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>>)(__e => __e.SelectedCustomFunction)).Body, "SelectedCustomFunction", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).SelectedCustomFunction, false, true)
                                        : observable6;
            // Merges the seven streams, and the selector passes p1 to p7 straight through, so
            // record positions follow the prop0 to prop6 order. Reordering the arguments here
            // without changing the record's type arguments either fails to compile, where types
            // differ, or silently swaps same-typed doubles such as PolynomialDegree and RCut.
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(prop0, prop1, prop2, prop3, prop4, prop5, prop6, (p1, p2, p3, p4, p5, p6, p7) => new PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem, double, double, double, double, bool, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>(p1, p2, p3, p4, p5, p6, p7));
        }

        /// <summary>
        /// The attribute's location data ties this method to a single WhenAnyValue call site, which
        /// calls this method instead. The two expression parameters and the caller-info parameters
        /// only mirror that call's signature and none is read. The observed properties are
        /// therefore fixed by the helper and can fall out of step with lambdas edited at the call
        /// site.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"ffzZaDNctMWhnuqB9BwKxc8nAABQcm9jZXNzaW5nUGVyc2lzdGVuY2VTZXJ2aWNlLmNz")]
        internal static IObservable<PropertyValues<int, string>> __Intercept_WhenAnyValue_00001B64F35ED4D4(
                      this global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel objectToMonitor,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, int>> property1
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, string>> property2
,
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
                      [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
                      [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the monitored object is forwarded. The result watches AutoPointCount and
            // CustomInscription whatever lambdas the caller wrote.
            return __WhenAnyValue_00001B64F35ED4D4(objectToMonitor);
        }

        /// <summary>
        /// Two-property variant of the same pattern, producing records with AutoPointCount first
        /// and CustomInscription second.
        /// </summary>
        private static IObservable<PropertyValues<int, string>> __WhenAnyValue_00001B64F35ED4D4(global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel obj)
        {
            // Built before the plugin lookup, as with every property here. The int getter reads
            // AutoPointCount through the same object-to-view-model cast.
            var observable0 = new PropertyObservable<int>(
                                (INotifyPropertyChanged)obj,
                                "AutoPointCount",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).AutoPointCount,
                                true);
            // Looks up a plugin for AutoPointCount on the runtime type. A null result leaves the
            // INotifyPropertyChanged path in use.
            var plugin0 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "AutoPointCount");
            IObservable<int> prop0 = plugin0 is not null
                                        ? new PluginPropertyObservable<int>(plugin0, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, int>>)(__e => __e.AutoPointCount)).Body, "AutoPointCount", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).AutoPointCount, false, true)
                                        : observable0;
            // CustomInscription is observed as a string and becomes the record's second position.
            var observable1 = new PropertyObservable<string>(
                                (INotifyPropertyChanged)obj,
                                "CustomInscription",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).CustomInscription,
                                true);
            // Each property is looked up separately, so one property can use a plugin while the
            // other uses the INotifyPropertyChanged path.
            var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CustomInscription");
            IObservable<string> prop1 = plugin1 is not null
                                        ? new PluginPropertyObservable<string>(plugin1, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, string>>)(__e => __e.CustomInscription)).Body, "CustomInscription", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel)__o).CustomInscription, false, true)
                                        : observable1;
            // With two sources, CombineLatestSignal is constructed directly instead of the
            // LinqExtensions.CombineLatest call used by the three- and seven-property helpers
            // here. Its type arguments name the two source value types and the result type. The
            // selector keeps argument order, so p1 is AutoPointCount.
            return new CombineLatestSignal<int, string, PropertyValues<int, string>>(prop0, prop1, (p1, p2) => new PropertyValues<int, string>(p1, p2));
        }

        /// <summary>
        /// Intercepts a WhenAnyValue call on KStripToolViewModel with three lambdas. As with the
        /// other intercepting methods, the lambdas are unused and only the object decides the
        /// result.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"ffzZaDNctMWhnuqB9BwKxZUoAABQcm9jZXNzaW5nUGVyc2lzdGVuY2VTZXJ2aWNlLmNz")]
        internal static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem, bool, double>> __Intercept_WhenAnyValue_00000C9EC3B7F56C(
                      this global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel objectToMonitor,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>> property1
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, bool>> property2
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, double>> property3
,
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "",
                      [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
                      [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Forwards the object to the three-property helper for KStripToolViewModel.
            return __WhenAnyValue_00000C9EC3B7F56C(objectToMonitor);
        }

        /// <summary>
        /// Produces records of the K-strip method item, the AutoPenalty flag and the Penalty value,
        /// in that order.
        /// </summary>
        private static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem, bool, double>> __WhenAnyValue_00000C9EC3B7F56C(global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel obj)
        {
            // SelectedMethod here is read through KStripToolViewModel and is of type
            // KStripMethodItem. The plugin lookup below is still keyed by the name SelectedMethod
            // and the runtime type, so it stays separate from the background model's property of
            // the same name.
            var observable0 = new PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(
                                (INotifyPropertyChanged)obj,
                                "SelectedMethod",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).SelectedMethod,
                                true);
            var plugin0 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedMethod");
            IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem> prop0 = plugin0 is not null
                                        ? new PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>(plugin0, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).SelectedMethod, false, true)
                                        : observable0;
            // AutoPenalty is the bool in the second position.
            var observable1 = new PropertyObservable<bool>(
                                (INotifyPropertyChanged)obj,
                                "AutoPenalty",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).AutoPenalty,
                                true);
            var plugin1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "AutoPenalty");
            // The plugin branch passes the expression body and getter for AutoPenalty. The
            // fallback keeps observable1, so the stream type stays IObservable of bool either way.
            IObservable<bool> prop1 = plugin1 is not null
                                        ? new PluginPropertyObservable<bool>(plugin1, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, bool>>)(__e => __e.AutoPenalty)).Body, "AutoPenalty", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).AutoPenalty, false, true)
                                        : observable1;
            // Penalty is the double in the third position.
            var observable2 = new PropertyObservable<double>(
                                (INotifyPropertyChanged)obj,
                                "Penalty",
                                __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).Penalty,
                                true);
            var plugin2 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Penalty");
            // Same choice between plugin and INotifyPropertyChanged path for Penalty.
            IObservable<double> prop2 = plugin2 is not null
                                        ? new PluginPropertyObservable<double>(plugin2, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel, double>>)(__e => __e.Penalty)).Body, "Penalty", __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.KStripToolViewModel)__o).Penalty, false, true)
                                        : observable2;
            // Three-source merge. p1 to p3 map straight to record positions, matching the
            // interceptor's declared return type.
            return ReactiveUI.Primitives.Reactive.LinqExtensions.CombineLatest(prop0, prop1, prop2, (p1, p2, p3) => new PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.KStripMethodItem, bool, double>(p1, p2, p3));
        }

        /// <summary>
        /// Intercepts a WhenAnyValue call on PeakDetectionToolViewModel with four lambdas: the
        /// method item followed by three doubles. None of the lambdas or caller-info values is
        /// read.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"ffzZaDNctMWhnuqB9BwKxc0pAABQcm9jZXNzaW5nUGVyc2lzdGVuY2VTZXJ2aWNlLmNz")]
        internal static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem, double, double, double>> __Intercept_WhenAnyValue_000004ADBFE595A8(
                      this global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel objectToMonitor,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionMethodItem>> property1
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, double>> property2
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, double>> property3
,
                      Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.PeakDetectionToolViewModel, double>> property4
,
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "",
                      [global::System.Runtime.CompilerServices.CallerArgumentExpression("property4")] string property4Expression = "",
                      [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
                      [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        {
            // Only the object is forwarded. The record positions in the result come from the
            // helper's property order, which must match the three same-typed doubles in this
            // return type.
            return __WhenAnyValue_000004ADBFE595A8(objectToMonitor);
        }
    }
}
