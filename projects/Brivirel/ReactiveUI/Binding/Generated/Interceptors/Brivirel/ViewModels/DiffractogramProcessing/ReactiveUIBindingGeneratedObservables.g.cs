using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ReactiveUI.Binding.Observables;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Extensions;
using ReactiveUI.Binding.Reactive.Fallback;
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Primitives.Reactive;
using global::Brivirel.Models.DiffractogramProcessing;
using global::Brivirel.ViewModels.DiffractogramProcessing;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.DiffractogramProcessing;

internal static partial class __ReactiveUIGeneratedBindings
{

    #pragma warning disable 0114

private static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem, global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily, int, int, global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode, bool>> __WhenAnyValue_7FFFF96FEBA66250(global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel obj)
{
var getterSelectedMethodIObservable = new PropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(obj, "SelectedMethod", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SelectedMethod, true);
var higherAffiniltyObservableSelectedMethodIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SelectedMethod", 10, false);
IObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem> selectedMethodIObservable = (higherAffiniltyObservableSelectedMethodIObservable is not null) ? new PluginPropertyObservable<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>(higherAffiniltyObservableSelectedMethodIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem>>)(__e => __e.SelectedMethod)).Body, "SelectedMethod", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SelectedMethod, false, true) : getterSelectedMethodIObservable;
var getterFamilyIObservable = new PropertyObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>(obj, "Family", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Family, true);
var higherAffiniltyObservableFamilyIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Family", 10, false);
IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily> familyIObservable = (higherAffiniltyObservableFamilyIObservable is not null) ? new PluginPropertyObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>(higherAffiniltyObservableFamilyIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily>>)(__e => __e.Family)).Body, "Family", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Family, false, true) : getterFamilyIObservable;
var getterOrderIObservable = new PropertyObservable<int>(obj, "Order", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Order, true);
var higherAffiniltyObservableOrderIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Order", 10, false);
IObservable<int> orderIObservable = (higherAffiniltyObservableOrderIObservable is not null) ? new PluginPropertyObservable<int>(higherAffiniltyObservableOrderIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>>)(__e => __e.Order)).Body, "Order", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Order, false, true) : getterOrderIObservable;
var getterLevelsIObservable = new PropertyObservable<int>(obj, "Levels", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Levels, true);
var higherAffiniltyObservableLevelsIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Levels", 10, false);
IObservable<int> levelsIObservable = (higherAffiniltyObservableLevelsIObservable is not null) ? new PluginPropertyObservable<int>(higherAffiniltyObservableLevelsIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>>)(__e => __e.Levels)).Body, "Levels", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Levels, false, true) : getterLevelsIObservable;
var getterThresholdModeIObservable = new PropertyObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>(obj, "ThresholdMode", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).ThresholdMode, true);
var higherAffiniltyObservableThresholdModeIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "ThresholdMode", 10, false);
IObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode> thresholdModeIObservable = (higherAffiniltyObservableThresholdModeIObservable is not null) ? new PluginPropertyObservable<global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>(higherAffiniltyObservableThresholdModeIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode>>)(__e => __e.ThresholdMode)).Body, "ThresholdMode", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).ThresholdMode, false, true) : getterThresholdModeIObservable;
var getterPerLevelNoiseIObservable = new PropertyObservable<bool>(obj, "PerLevelNoise", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PerLevelNoise, true);
var higherAffiniltyObservablePerLevelNoiseIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PerLevelNoise", 10, false);
IObservable<bool> perLevelNoiseIObservable = (higherAffiniltyObservablePerLevelNoiseIObservable is not null) ? new PluginPropertyObservable<bool>(higherAffiniltyObservablePerLevelNoiseIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, bool>>)(__e => __e.PerLevelNoise)).Body, "PerLevelNoise", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PerLevelNoise, false, true) : getterPerLevelNoiseIObservable;
return LinqExtensions.CombineLatest(selectedMethodIObservable, familyIObservable, orderIObservable, levelsIObservable, thresholdModeIObservable, perLevelNoiseIObservable, static (p1, p2, p3, p4, p5, p6) => new PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseMethodItem, global::Brivirel.Models.DiffractogramProcessing.WaveletDenoiseFamily, int, int, global::Brivirel.Models.DiffractogramProcessing.WaveletThresholdMode, bool>(
p1,
p2,
p3,
p4,
p5,
p6));
}

        [InterceptsLocation(1, @"ffzZaDNctMWhnuqB9BwKxWwkAABQcm9jZXNzaW5nUGVyc2lzdGVuY2VTZXJ2aWNlLmNz")]
internal static IObservable<PropertyValues<bool, double, int, int, int>> __Intercept_WhenAnyValue_7FFFF96F74689B24(
    this global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel objectToMonitor,
 Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, double>> property2, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>> property3, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>> property4, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>> property5,
    [CallerArgumentExpression("property1")]string property1Expression = "",[CallerArgumentExpression("property2")]string property2Expression = "",[CallerArgumentExpression("property3")]string property3Expression = "",[CallerArgumentExpression("property4")]string property4Expression = "",[CallerArgumentExpression("property5")]string property5Expression = "",[CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
{
return __WhenAnyValue_7FFFF96F74689B24(objectToMonitor);
}

private static IObservable<PropertyValues<bool, double, int, int, int>> __WhenAnyValue_7FFFF96F74689B24(global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel obj)
{
var getterPenalizedAutoLambdaIObservable = new PropertyObservable<bool>(obj, "PenalizedAutoLambda", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PenalizedAutoLambda, true);
var higherAffiniltyObservablePenalizedAutoLambdaIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PenalizedAutoLambda", 10, false);
IObservable<bool> penalizedAutoLambdaIObservable = (higherAffiniltyObservablePenalizedAutoLambdaIObservable is not null) ? new PluginPropertyObservable<bool>(higherAffiniltyObservablePenalizedAutoLambdaIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, bool>>)(__e => __e.PenalizedAutoLambda)).Body, "PenalizedAutoLambda", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PenalizedAutoLambda, false, true) : getterPenalizedAutoLambdaIObservable;
var getterPenalizedLambdaIObservable = new PropertyObservable<double>(obj, "PenalizedLambda", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PenalizedLambda, true);
var higherAffiniltyObservablePenalizedLambdaIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "PenalizedLambda", 10, false);
IObservable<double> penalizedLambdaIObservable = (higherAffiniltyObservablePenalizedLambdaIObservable is not null) ? new PluginPropertyObservable<double>(higherAffiniltyObservablePenalizedLambdaIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, double>>)(__e => __e.PenalizedLambda)).Body, "PenalizedLambda", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).PenalizedLambda, false, true) : getterPenalizedLambdaIObservable;
var getterSavitzkyGolayWindowIObservable = new PropertyObservable<int>(obj, "SavitzkyGolayWindow", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SavitzkyGolayWindow, true);
var higherAffiniltyObservableSavitzkyGolayWindowIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SavitzkyGolayWindow", 10, false);
IObservable<int> savitzkyGolayWindowIObservable = (higherAffiniltyObservableSavitzkyGolayWindowIObservable is not null) ? new PluginPropertyObservable<int>(higherAffiniltyObservableSavitzkyGolayWindowIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>>)(__e => __e.SavitzkyGolayWindow)).Body, "SavitzkyGolayWindow", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SavitzkyGolayWindow, false, true) : getterSavitzkyGolayWindowIObservable;
var getterSavitzkyGolayPolynomialOrderIObservable = new PropertyObservable<int>(obj, "SavitzkyGolayPolynomialOrder", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SavitzkyGolayPolynomialOrder, true);
var higherAffiniltyObservableSavitzkyGolayPolynomialOrderIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "SavitzkyGolayPolynomialOrder", 10, false);
IObservable<int> savitzkyGolayPolynomialOrderIObservable = (higherAffiniltyObservableSavitzkyGolayPolynomialOrderIObservable is not null) ? new PluginPropertyObservable<int>(higherAffiniltyObservableSavitzkyGolayPolynomialOrderIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>>)(__e => __e.SavitzkyGolayPolynomialOrder)).Body, "SavitzkyGolayPolynomialOrder", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).SavitzkyGolayPolynomialOrder, false, true) : getterSavitzkyGolayPolynomialOrderIObservable;
var getterGr2rMonteCarloSamplesIObservable = new PropertyObservable<int>(obj, "Gr2rMonteCarloSamples", (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Gr2rMonteCarloSamples, true);
var higherAffiniltyObservableGr2rMonteCarloSamplesIObservable = ObservationAffinityChecker.FindHigherAffinityPlugin(((object)obj).GetType(), "Gr2rMonteCarloSamples", 10, false);
IObservable<int> gr2rMonteCarloSamplesIObservable = (higherAffiniltyObservableGr2rMonteCarloSamplesIObservable is not null) ? new PluginPropertyObservable<int>(higherAffiniltyObservableGr2rMonteCarloSamplesIObservable, (object)obj, ((System.Linq.Expressions.Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel, int>>)(__e => __e.Gr2rMonteCarloSamples)).Body, "Gr2rMonteCarloSamples", static (__o) => ((global::Brivirel.ViewModels.DiffractogramProcessing.DenoiseToolViewModel)__o).Gr2rMonteCarloSamples, false, true) : getterGr2rMonteCarloSamplesIObservable;
return LinqExtensions.CombineLatest(penalizedAutoLambdaIObservable, penalizedLambdaIObservable, savitzkyGolayWindowIObservable, savitzkyGolayPolynomialOrderIObservable, gr2rMonteCarloSamplesIObservable, static (p1, p2, p3, p4, p5) => new PropertyValues<bool, double, int, int, int>(
p1,
p2,
p3,
p4,
p5));
}

        [InterceptsLocation(1, @"ffzZaDNctMWhnuqB9BwKxeElAABQcm9jZXNzaW5nUGVyc2lzdGVuY2VTZXJ2aWNlLmNz")]
internal static IObservable<PropertyValues<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem, double, double, double, double, bool, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>> __Intercept_WhenAnyValue_00001B64465EB1D0(
    this global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel objectToMonitor,
 Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundMethodItem>> property1, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>> property2, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>> property3, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>> property4, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, double>> property5, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, bool>> property6, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.BackgroundToolViewModel, global::Brivirel.ViewModels.DiffractogramProcessing.CustomFunctionItem>> property7,
    [CallerArgumentExpression("property1")]string property1Expression = "",[CallerArgumentExpression("property2")]string property2Expression = "",[CallerArgumentExpression("property3")]string property3Expression = "",[CallerArgumentExpression("property4")]string property4Expression = "",[CallerArgumentExpression("property5")]string property5Expression = "",[CallerArgumentExpression("property6")]string property6Expression = "",[CallerArgumentExpression("property7")]string property7Expression = "",[CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
{
return __WhenAnyValue_00001B64465EB1D0(objectToMonitor);
}

    #pragma warning restore 0114
}
