/*
 * Builds observables of the IsVisible (bool) and Color (byte[]) properties of a SeriesInfoModel.
 * Each internal extension method ignores its selector and caller details and passes only the
 * object to a private builder for one fixed property. The builder asks ObservationAffinityChecker
 * for a plugin for the runtime type and property name, passing 10. If none is found it falls back
 * to PropertyObservable, which goes through INotifyPropertyChanged. Otherwise it hands the plugin
 * a property-access expression and a typed getter through PluginPropertyObservable. Both paths set
 * beforeChange to false.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.LiveCharts;
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class __ReactiveUIGeneratedBindings
{
	[global::System.Runtime.CompilerServices.InterceptionData(version: 1, data: "wF2PPetbsXJ3+UQHo5vgPacFAABTZXJpZXNJbmZvTW9kZWwuY3M=")]
	internal static global::System.IObservable<bool> __Intercept_WhenAnyValue_7FFFE9251034C74B(
		this global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel objectToMonitor,
		global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel, bool>> property1,
		[global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
		[global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
		[global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
	{
		// The selector, its source text, caller file and line are all dropped, so this always
		// observes IsVisible whatever lambda the caller passed.
		return __WhenAnyValue_7FFFE9251034C74B(objectToMonitor);
	}
	private static global::System.IObservable<bool> __WhenAnyValue_7FFFE9251034C74B(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel obj)
	{
		var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsVisible", 10);
		// This fallback casts to INotifyPropertyChanged, so SeriesInfoModel must raise
		// PropertyChanged for IsVisible or no new values arrive; beforeChange is false here as
		// on the plugin path.
		if (plugin is null)	return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<bool>(obj, "IsVisible", static (global::System.ComponentModel.INotifyPropertyChanged __o) => 
			((global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel)__o).IsVisible, beforeChange: false);
		var plugin_local1 = plugin;
		var obj_local1 = obj;
		// Builds the lambda __e => __e.IsVisible from the getter found by reflection and keeps
		// only its Body, so the plugin receives the member-access node on parameter __e rather
		// than a compiled lambda. If get_IsVisible were not found, GetMethod would return null and
		// building the expression would fail at run time.
		var __e = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel), "__e");
		var propSelector = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel, bool>>(
			global::System.Linq.Expressions.Expression.Property(__e, typeof(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel).GetMethod("get_IsVisible")), __e).Body;
		// The getter takes object and casts back to SeriesInfoModel; obj is passed as the target,
		// so the cast matches the object being observed.
		return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<bool>(plugin_local1,
				obj_local1, 
				propSelector, 
				"IsVisible", 
				static (object __o) => 
				((global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel)__o).IsVisible, beforeChange: false);
	}
	[global::System.Runtime.CompilerServices.InterceptionData(version: 1, data: "wF2PPetbsXJ3+UQHo5vgPTgGAABTZXJpZXNJbmZvTW9kZWwuY3M=")]
	internal static global::System.IObservable<byte[]> __Intercept_WhenAnyValue_7FFFE9243BFCAE78(
		this global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel objectToMonitor,
		global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel, byte[]>> property1,
		[global::System.Runtime.CompilerServices.CallerArgumentExpression(nameof(property1))] string property1Expression = "",
		[global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
		[global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
	{
		// As with IsVisible, only objectToMonitor is used, so this always observes Color.
		return __WhenAnyValue_7FFFE9243BFCAE78(objectToMonitor);
	}
	private static global::System.IObservable<byte[]> __WhenAnyValue_7FFFE9243BFCAE78(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel obj)
	{
		var plugin = global::ReactiveUI.Binding.Reactive.Fallback.ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Color", 10);
		// This follows the same fallback rule as IsVisible, keyed on "Color". The value delivered
		// is the array reference the getter returns, so changing elements in place does not by
		// itself produce a new value here.
		if (plugin is null)	return new global::ReactiveUI.Binding.Reactive.Observables.PropertyObservable<byte[]>(obj, "Color", static (global::System.ComponentModel.INotifyPropertyChanged __o) => 
			((global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel)__o).Color, beforeChange: false);
		var plugin_local1 = plugin;
		var obj_local1 = obj;
		var __e = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel), "__e");
		// This is the same expression construction, bound to get_Color.
		var propSelector = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel, byte[]>>(
			global::System.Linq.Expressions.Expression.Property(__e, typeof(global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel).GetMethod("get_Color")), __e).Body;
		return new global::ReactiveUI.Binding.Reactive.Observables.PluginPropertyObservable<byte[]>(plugin_local1,
				obj_local1, 
				propSelector, 
				"Color", 
				static (object __o) => 
				((global::Brivirel.ViewModels.LiveCharts.SeriesInfoModel)__o).Color, beforeChange: false);
	}
}
