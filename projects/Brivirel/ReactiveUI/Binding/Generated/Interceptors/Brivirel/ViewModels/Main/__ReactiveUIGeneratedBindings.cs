/*
 * Redirects specific WhenAnyValue and ToProperty call sites in the Brivirel view models to fixed
 * per-property methods, so the caller's expression arguments are never inspected. Each
 * WhenAnyValue interceptor passes only the monitored instance to a private builder, plus the
 * selector where the call has one. The builder asks ObservationAffinityChecker for a plugin on the
 * instance's runtime type, then wraps a static getter in either a PropertyObservable or a
 * PluginPropertyObservable. Multi-property builders make one such stream per property and combine
 * them into a PropertyValues value or through the caller's selector. The Pool builder chains from
 * Pool into its LastFolderOpened, and each ToProperty interceptor builds an
 * ObservableAsPropertyHelper whose callbacks raise change events under a hard-coded name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Reactive;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Primitives.Advanced;
using ReactiveUI.Primitives.Reactive;
using ReactiveUI.Primitives.Reactive.Advanced;
using ReactiveUI.Binding.Reactive;
using ReactiveUI.Binding.Reactive.Fallback;
using ReactiveUI.Binding.Reactive.Observables;
using ReactiveUI.Reactive;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Pelrenia;
using Brivirel.ViewModels.LiveCharts;

namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Main
{
    /// <summary>Generated interceptor methods and supporting code.</summary>
    [ExcludeFromCodeCoverage]
    internal static class __ReactiveUIGeneratedBindings
    {
        /// <summary>Intercept call to WhenAnyValue for AboutViewModel.SelectedIndex.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"YQb2kLjxPTlJXGjQH7l0eSAjAABBYm91dFZpZXdNb2RlbC5jcw==")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFF72F24AA8B8F(this global::Brivirel.ViewModels.Main.AboutViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.AboutViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// The property1 lambda, its captured text, the caller file path and the caller line
        	// number are not read; they exist so this signature matches the WhenAnyValue call it
        	// replaces. The builder fixes the observed member to SelectedIndex. objectToMonitor is
        	// passed through unchanged, so the returned stream is tied to that one AboutViewModel
        	// instance.
        	return __WhenAnyValue_7FFFF72F24AA8B8F(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for AboutViewModel.SelectedIndex.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFF72F24AA8B8F(global::Brivirel.ViewModels.Main.AboutViewModel obj)
        {
            // The lookup is keyed by obj.GetType(), the runtime type, so a subclass of
            // AboutViewModel is looked up under its own type. The preferred affinity of 10 and
            // suppressWarnings false are constants. A null obj throws NullReferenceException at
            // GetType before any stream exists. The lookup runs once per WhenAnyValue call, so its
            // answer stays fixed for the life of the returned stream.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedIndex", preferredAffinity: 10, suppressWarnings: false);
            // When no plugin claims the property, the built-in change-notification observable is
            // used. When a plugin does claim it, the plugin wrapper below is used instead. Both
            // paths are given beforeChange false, so the stream is driven by the notification after
            // the change.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "SelectedIndex", static __o => ((global::Brivirel.ViewModels.Main.AboutViewModel)__o).SelectedIndex, beforeChange: false);
            // The plugin branch receives the plugin found above, the object, and the Body of the
            // lambda __e => __e.SelectedIndex, which is a MemberExpression naming SelectedIndex.
            // It also gets the name as a string and the same static getter the built-in branch
            // uses, so both branches read the int the same way. The getter is a static lambda that
            // casts its object argument back to AboutViewModel, so it captures nothing.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.AboutViewModel, int>>)(__e => __e.SelectedIndex)).Body, "SelectedIndex", static __o => ((global::Brivirel.ViewModels.Main.AboutViewModel)__o).SelectedIndex, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for AgentActivityViewModel.CanGoToWork.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"x+SBnKtiCcM7ZC2QQswLgnULAABBZ2VudEFjdGl2aXR5Vmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_0000132454CE968D(this global::Brivirel.ViewModels.Main.AgentActivityViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.AgentActivityViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Only the AgentActivityViewModel instance crosses to the builder. The caller's lambda
        	// is dropped, so the stream always follows CanGoToWork, whatever the lambda text at
        	// the call site reads.
        	return __WhenAnyValue_0000132454CE968D(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for AgentActivityViewModel.CanGoToWork.</summary>
        private static IObservable<bool> __WhenAnyValue_0000132454CE968D(global::Brivirel.ViewModels.Main.AgentActivityViewModel obj)
        {
            // The name CanGoToWork appears as a literal in this lookup and in both constructors,
            // and as a member access in the lambda and the getter. The compiler checks only the
            // member accesses, not the strings, so renaming the property means changing all of
            // them together.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CanGoToWork", preferredAffinity: 10, suppressWarnings: false);
            // With no plugin, the built-in observable reads CanGoToWork through the getter after
            // each change. A switch from false to true is therefore reported as true.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "CanGoToWork", static __o => ((global::Brivirel.ViewModels.Main.AgentActivityViewModel)__o).CanGoToWork, beforeChange: false);
            // When a plugin is found, the bool is still read through the same static getter, and
            // the plugin is also handed the member expression for CanGoToWork.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.AgentActivityViewModel, bool>>)(__e => __e.CanGoToWork)).Body, "CanGoToWork", static __o => ((global::Brivirel.ViewModels.Main.AgentActivityViewModel)__o).CanGoToWork, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for HelpPageViewModel.SelectedSection.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"esV57S3InAnb0Nzew/QPDGMIAABIZWxwUGFnZVZpZXdNb2RlbC5jcw==")]
        internal static IObservable<global::Brivirel.ViewModels.Main.HelpSectionItem?> __Intercept_WhenAnyValue_00000C565627967B(this global::Brivirel.ViewModels.Main.HelpPageViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.HelpPageViewModel, global::Brivirel.ViewModels.Main.HelpSectionItem?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// The element type keeps the nullable annotation HelpSectionItem?. Nothing here
        	// filters values, so a null SelectedSection reaches subscribers as a null element.
        	return __WhenAnyValue_00000C565627967B(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for HelpPageViewModel.SelectedSection.</summary>
        private static IObservable<global::Brivirel.ViewModels.Main.HelpSectionItem?> __WhenAnyValue_00000C565627967B(global::Brivirel.ViewModels.Main.HelpPageViewModel obj)
        {
            // This HelpPageViewModel lookup for SelectedSection picks one of the two constructors
            // below, and it is not consulted again after the stream is built.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedSection", preferredAffinity: 10, suppressWarnings: false);
            // The built-in branch uses the nullable HelpSectionItem? as its generic argument to
            // match the interceptor's return type, so no conversion is needed on return.
            if (affinity_1 is null)
                return new PropertyObservable<global::Brivirel.ViewModels.Main.HelpSectionItem?>(obj, "SelectedSection", static __o => ((global::Brivirel.ViewModels.Main.HelpPageViewModel)__o).SelectedSection, beforeChange: false);
            // The cast lambda is typed Expression<Func<HelpPageViewModel, HelpSectionItem?>>, so
            // its Body has the same static type as the property it names.
            return new PluginPropertyObservable<global::Brivirel.ViewModels.Main.HelpSectionItem?>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.HelpPageViewModel, global::Brivirel.ViewModels.Main.HelpSectionItem?>>)(__e => __e.SelectedSection)).Body, "SelectedSection", static __o => ((global::Brivirel.ViewModels.Main.HelpPageViewModel)__o).SelectedSection, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for HomeViewModel.ShowDownloadCod.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"cjK/qy0EbmuOoKKkEC2TgD0aAABIb21lVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFCEFA4C3FCC31(this global::Brivirel.ViewModels.Main.HomeViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.HomeViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Redirects the HomeViewModel call that watches ShowDownloadCod. As with the other
        	// single-property interceptors, only the instance is passed on.
        	return __WhenAnyValue_7FFFCEFA4C3FCC31(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for HomeViewModel.ShowDownloadCod.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFCEFA4C3FCC31(global::Brivirel.ViewModels.Main.HomeViewModel obj)
        {
            // The literal ShowDownloadCod has to match the property name exactly, here and in both
            // constructors below, because the strings are the only link to the plugin lookup.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowDownloadCod", preferredAffinity: 10, suppressWarnings: false);
            // When no plugin answers for HomeViewModel, the built-in stream is returned at once
            // and the plugin constructor below is not reached.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "ShowDownloadCod", static __o => ((global::Brivirel.ViewModels.Main.HomeViewModel)__o).ShowDownloadCod, beforeChange: false);
            // The plugin branch for ShowDownloadCod passes suppressWarnings false. The builders
            // that combine several properties pass true at this point instead.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.HomeViewModel, bool>>)(__e => __e.ShowDownloadCod)).Body, "ShowDownloadCod", static __o => ((global::Brivirel.ViewModels.Main.HomeViewModel)__o).ShowDownloadCod, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.WorkTitle, MainViewModel.IsRunning.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gopjAABNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<PropertyValues<string, bool>> __Intercept_WhenAnyValue_7FFFF3F25772A24B(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, string?>> property1, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property2, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerArgumentExpression(nameof(property2))]string property2Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two expressions are accepted, WorkTitle typed string? and IsRunning typed bool, but
        	// neither is read. The builder fixes both properties and their order, so
        	// PropertyValues always holds WorkTitle first and IsRunning second.
        	return __WhenAnyValue_7FFFF3F25772A24B(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.WorkTitle, MainViewModel.IsRunning.</summary>
        private static IObservable<PropertyValues<string, bool>> __WhenAnyValue_7FFFF3F25772A24B(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // In a combined observation, each property gets its own built-in stream, its own
            // lookup and its own choice of branch. prop_1 is made first and becomes loq_2 only
            // when affinity_3 is null. Its element type is string although the interceptor's
            // lambda returns string?, because nullable annotations do not change the runtime type.
            var prop_1 = new PropertyObservable<string>(obj, "WorkTitle", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WorkTitle, beforeChange: false);
            // This lookup is for the first member, WorkTitle, on the runtime type of obj. Whatever
            // it returns has no bearing on how IsRunning is observed, because that lookup is done
            // separately.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "WorkTitle", preferredAffinity: 10, suppressWarnings: false);
            // The conditional chooses per property, so WorkTitle can come from a plugin while
            // IsRunning uses the built-in path, or the other way round. The plugin stream gets
            // suppressWarnings true, while the lookup just above passes false.
            IObservable<string> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<string>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, string>>)(__e => __e.WorkTitle)).Body, "WorkTitle", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WorkTitle, beforeChange: false, suppressWarnings: true);
            // The second member, IsRunning, is built the same way as WorkTitle but typed bool, and
            // it does not depend on the branch chosen for WorkTitle.
            var prop_4 = new PropertyObservable<bool>(obj, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false);
            // The separate IsRunning lookup uses the same runtime type and the same preferred
            // affinity of 10.
            var affinity_6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", preferredAffinity: 10, suppressWarnings: false);
            // loq_5 holds whichever IsRunning stream was chosen. It is the second input of the
            // combination below, so it fills the second slot of PropertyValues.
            IObservable<bool> loq_5 = affinity_6 is null ? prop_4 : new PluginPropertyObservable<bool>(affinity_6, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false, suppressWarnings: true);
            // A static lambda pairs the latest WorkTitle and IsRunning values into
            // PropertyValues<string, bool>. For example, WorkTitle "Report" with IsRunning true
            // becomes PropertyValues("Report", true). Swapping loq_2 and loq_5 would also require
            // swapping the generic arguments, since slot order follows argument order.
            return new CombineLatestSignal<string, bool, PropertyValues<string, bool>>(loq_2, loq_5, static (p1, p2) => new PropertyValues<string, bool>(p1, p2));
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.WorkTitle.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4ggRnAABNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4grxNAQBNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gl9SAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<string> __Intercept_WhenAnyValue_7FFFF3F2F30CD227(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, string?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Three call sites are routed here, one per InterceptsLocation attribute. Each call
        	// runs the builder again, so each site gets its own stream and its own plugin lookup,
        	// and nothing is shared between them.
        	return __WhenAnyValue_7FFFF3F2F30CD227(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.WorkTitle.</summary>
        private static IObservable<string> __WhenAnyValue_7FFFF3F2F30CD227(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // This is the single-property WorkTitle lookup. Unlike the combined builder above, it
            // creates the built-in stream only after a null result, not before the lookup.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "WorkTitle", preferredAffinity: 10, suppressWarnings: false);
            // The built-in WorkTitle stream is typed string and is returned as
            // IObservable<string>, which is the interceptor's declared return type.
            if (affinity_1 is null)
                return new PropertyObservable<string>(obj, "WorkTitle", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WorkTitle, beforeChange: false);
            // The expression is cast to return string rather than string?. That changes only
            // annotations, not the member it names.
            return new PluginPropertyObservable<string>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, string>>)(__e => __e.WorkTitle)).Body, "WorkTitle", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WorkTitle, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.Content.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4grNpAABNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gt61AABNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gjG4AABNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gr1SAQBNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gg1kAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<object?> __Intercept_WhenAnyValue_7FFFF3F27DCCAE2B(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, object?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Five call sites observe MainViewModel.Content through this one method. Elements are
        	// typed object?, so whatever Content holds, including null, reaches subscribers as is.
        	return __WhenAnyValue_7FFFF3F27DCCAE2B(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.Content.</summary>
        private static IObservable<object?> __WhenAnyValue_7FFFF3F27DCCAE2B(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // This Content lookup runs on the MainViewModel runtime type. MainWindowViewModel has
            // its own Content builder further down, and the two never share a stream.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Content", preferredAffinity: 10, suppressWarnings: false);
            // In the built-in Content stream, the getter returns the object? reference that
            // Content currently holds.
            if (affinity_1 is null)
                return new PropertyObservable<object?>(obj, "Content", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).Content, beforeChange: false);
            // The member-expression lambda returns object?, which is the declared type of Content,
            // so the plugin sees the property with its own type.
            return new PluginPropertyObservable<object?>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, object?>>)(__e => __e.Content)).Body, "Content", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).Content, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.HasWork.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gn1xAABNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gmtLAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFF3F2F75872EB(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two HasWork call sites route here. The builder it calls is declared after the
        	// HasSidePane, ModeDev and IsRunning interceptors; declaration order inside the class
        	// does not affect which method runs.
        	return __WhenAnyValue_7FFFF3F2F75872EB(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.HasSidePane.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gkJ2AABNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFF3F2EA3FE15B(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// One HasSidePane call site on MainViewModel is routed here, and only the instance is
        	// forwarded.
        	return __WhenAnyValue_7FFFF3F2EA3FE15B(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.ModeDev.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gltNAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFF3F2B49C1990(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This ModeDev interceptor is for MainViewModel. SettingsViewModel has its own ModeDev
        	// interceptor and builder, and the two are not linked in this class.
        	return __WhenAnyValue_7FFFF3F2B49C1990(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.IsRunning.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4ggBSAQBNYWluVmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gv9TAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFF3F29E0A4655(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two IsRunning call sites are routed here. IsRunning is also the name used by a
        	// ToProperty helper below, which raises its change events under this same string.
        	return __WhenAnyValue_7FFFF3F29E0A4655(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.HasWork.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFF3F2F75872EB(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // This is the HasWork lookup. A ToProperty helper below raises PropertyChanging and
            // PropertyChanged with the same string HasWork, and these streams are keyed by that
            // string.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasWork", preferredAffinity: 10, suppressWarnings: false);
            // The built-in HasWork stream reads the current value through the getter, so each
            // element is the value in effect after the notification that triggered it.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false);
            // The plugin branch for HasWork has the same shape as the other one-property bool
            // builders. Only the name, getter and member expression differ.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.HasWork)).Body, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.HasSidePane.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFF3F2EA3FE15B(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // This is the HasSidePane lookup. A null result leads to the built-in stream below,
            // and any other result leads to the plugin stream.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasSidePane", preferredAffinity: 10, suppressWarnings: false);
            // The built-in HasSidePane stream casts its argument to MainViewModel inside a static
            // getter, so no closure over obj is kept.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "HasSidePane", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasSidePane, beforeChange: false);
            // In the plugin branch for HasSidePane, the Body passed on names HasSidePane, matching
            // the string and the getter next to it.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.HasSidePane)).Body, "HasSidePane", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasSidePane, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.ModeDev.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFF3F2B49C1990(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // The ModeDev getter casts to MainViewModel, so this builder cannot serve the
            // SettingsViewModel property of the same name; that one has a separate builder further
            // down.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ModeDev", preferredAffinity: 10, suppressWarnings: false);
            // With no plugin for ModeDev on MainViewModel, the built-in stream is returned.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "ModeDev", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).ModeDev, beforeChange: false);
            // The plugin branch for ModeDev passes warnings through unsuppressed.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.ModeDev)).Body, "ModeDev", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).ModeDev, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.IsRunning.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFF3F29E0A4655(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // This IsRunning lookup is for the single-property observation. The combined builders
            // do their own IsRunning lookups, so one instance can be looked up several times over.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", preferredAffinity: 10, suppressWarnings: false);
            // The built-in IsRunning stream reads through the getter after each change.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false);
            // In the plugin branch for IsRunning, the getter and the member expression both name
            // IsRunning on MainViewModel.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTransparent, SettingsViewModel.IsAllTransparent, SettingsViewModel.TransparencyLevel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4guidAABNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<PropertyValues<bool, bool, double>> __Intercept_WhenAnyValue_7FFFEFE4C292AB3D(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property2, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, double>> property3, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerArgumentExpression(nameof(property2))]string property2Expression = "", [CallerArgumentExpression(nameof(property3))]string property3Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Three expressions (bool, bool, double) are replaced by fixed reads of IsTransparent,
        	// IsAllTransparent and TransparencyLevel, in that order. The result is a
        	// PropertyValues<bool, bool, double> whose slots keep the same order.
        	return __WhenAnyValue_7FFFEFE4C292AB3D(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTransparent, SettingsViewModel.IsAllTransparent, SettingsViewModel.TransparencyLevel.</summary>
        private static IObservable<PropertyValues<bool, bool, double>> __WhenAnyValue_7FFFEFE4C292AB3D(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // This is the first of three streams. As in the two-property builders, the built-in
            // observable is made before the lookup and kept only if no plugin claims
            // IsTransparent.
            var prop_1 = new PropertyObservable<bool>(obj, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false);
            // The IsTransparent lookup runs on the SettingsViewModel runtime type.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTransparent", preferredAffinity: 10, suppressWarnings: false);
            // loq_2 is the IsTransparent input and becomes p1 in the lambda below. If it comes
            // from a plugin, that plugin stream suppresses warnings.
            IObservable<bool> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<bool>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTransparent)).Body, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false, suppressWarnings: true);
            // The second stream covers IsAllTransparent and is built before its lookup, like the
            // first.
            var prop_4 = new PropertyObservable<bool>(obj, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false);
            // The IsAllTransparent lookup runs separately from the IsTransparent one.
            var affinity_6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsAllTransparent", preferredAffinity: 10, suppressWarnings: false);
            // loq_5 becomes p2 in the combination below.
            IObservable<bool> loq_5 = affinity_6 is null ? prop_4 : new PluginPropertyObservable<bool>(affinity_6, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsAllTransparent)).Body, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false, suppressWarnings: true);
            // The third stream is typed double for TransparencyLevel, so its getter returns a
            // double and the third PropertyValues slot is double.
            var prop_7 = new PropertyObservable<double>(obj, "TransparencyLevel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).TransparencyLevel, beforeChange: false);
            // The TransparencyLevel lookup uses the same preferred affinity of 10 as the others.
            var affinity_9 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "TransparencyLevel", preferredAffinity: 10, suppressWarnings: false);
            // loq_8 becomes p3 in the combination below.
            IObservable<double> loq_8 = affinity_9 is null ? prop_7 : new PluginPropertyObservable<double>(affinity_9, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, double>>)(__e => __e.TransparencyLevel)).Body, "TransparencyLevel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).TransparencyLevel, beforeChange: false, suppressWarnings: true);
            // This builder calls a CombineLatest extension on loq_2 with the other two streams and
            // a static lambda, unlike the two-property builders, which use the CombineLatestSignal
            // constructor. For example, IsTransparent true, IsAllTransparent false and
            // TransparencyLevel 0.75 become PropertyValues(true, false, 0.75).
            return loq_2.CombineLatest(loq_5, loq_8, static (p1, p2, p3) => new PropertyValues<bool, bool, double>(p1, p2, p3));
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.WindowsState.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4go2pAABNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFF3F2800877CC(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes WindowsState, an int, on MainViewModel. It is a different member from
        	// WindowState on MainWindowViewModel further down, and the strings passed on must keep
        	// each exact spelling.
        	return __WhenAnyValue_7FFFF3F2800877CC(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.WindowsState.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFF3F2800877CC(global::Brivirel.ViewModels.Main.MainViewModel obj)
        {
            // The WindowsState lookup runs on the MainViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "WindowsState", preferredAffinity: 10, suppressWarnings: false);
            // The built-in WindowsState stream is typed int, so elements are raw int values with
            // no enum conversion here.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "WindowsState", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WindowsState, beforeChange: false);
            // The plugin branch for WindowsState returns the same int through the static getter.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, int>>)(__e => __e.WindowsState)).Body, "WindowsState", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).WindowsState, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.HasWork, MainViewModel.IsRunning, MainViewModel.IsTelcharRunning.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gnUGAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFF3F2F21207E4(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property2, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property3, Func<bool, bool, bool, bool> selector, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerArgumentExpression(nameof(property2))]string property2Expression = "", [CallerArgumentExpression(nameof(property3))]string property3Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// In this selector overload returning bool, the caller's Func<bool, bool, bool, bool>
        	// is the only argument besides the instance that is passed on, and it decides every
        	// output value.
        	return __WhenAnyValue_7FFFF3F2F21207E4(objectToMonitor, selector);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.HasWork, MainViewModel.IsRunning, MainViewModel.IsTelcharRunning.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFF3F2F21207E4(global::Brivirel.ViewModels.Main.MainViewModel obj, Func<bool, bool, bool, bool> selector)
        {
            // HasWork, IsRunning and IsTelcharRunning feed the selector as its first, second and
            // third arguments, in the order these streams are built.
            var prop_1 = new PropertyObservable<bool>(obj, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false);
            // The HasWork lookup here does not depend on the single-property HasWork builder's
            // lookup; both query the checker on their own.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasWork", preferredAffinity: 10, suppressWarnings: false);
            // loq_2 becomes the selector's first argument.
            IObservable<bool> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<bool>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.HasWork)).Body, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false, suppressWarnings: true);
            // The IsRunning stream is built before its lookup and kept only when no plugin is
            // found.
            var prop_4 = new PropertyObservable<bool>(obj, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false);
            // The IsRunning lookup is the second of three for this call.
            var affinity_6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", preferredAffinity: 10, suppressWarnings: false);
            // loq_5 becomes the selector's second argument.
            IObservable<bool> loq_5 = affinity_6 is null ? prop_4 : new PluginPropertyObservable<bool>(affinity_6, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false, suppressWarnings: true);
            // The IsTelcharRunning stream is the third input. It is observed only by this builder
            // and its string-returning twin.
            var prop_7 = new PropertyObservable<bool>(obj, "IsTelcharRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsTelcharRunning, beforeChange: false);
            // The IsTelcharRunning lookup uses the MainViewModel runtime type.
            var affinity_9 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharRunning", preferredAffinity: 10, suppressWarnings: false);
            // loq_8 becomes the selector's third argument.
            IObservable<bool> loq_8 = affinity_9 is null ? prop_7 : new PluginPropertyObservable<bool>(affinity_9, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsTelcharRunning)).Body, "IsTelcharRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsTelcharRunning, beforeChange: false, suppressWarnings: true);
            // The caller's selector maps each latest triple to a bool. For example, with a
            // selector (w, r, t) => w && !r && !t, HasWork true and both running flags false give
            // true, and IsRunning turning true gives false.
            return loq_2.CombineLatest(loq_5, loq_8, selector);
        }

        /// <summary>Intercept call to WhenAnyValue for MainViewModel.HasWork, MainViewModel.IsRunning, MainViewModel.IsTelcharRunning.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gmAOAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<string> __Intercept_WhenAnyValue_7FFFF3F2F21207E4(this global::Brivirel.ViewModels.Main.MainViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property2, Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>> property3, Func<bool, bool, bool, string> selector, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerArgumentExpression(nameof(property2))]string property2Expression = "", [CallerArgumentExpression(nameof(property3))]string property3Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This overload has the same name as the bool one but takes Func<bool, bool, bool,
        	// string>. Overload resolution picks between them by the selector's type, and each has
        	// its own InterceptsLocation.
        	return __WhenAnyValue_7FFFF3F2F21207E4(objectToMonitor, selector);
        }

        /// <summary>WhenAnyValue implementation for MainViewModel.HasWork, MainViewModel.IsRunning, MainViewModel.IsTelcharRunning.</summary>
        private static IObservable<string> __WhenAnyValue_7FFFF3F2F21207E4(global::Brivirel.ViewModels.Main.MainViewModel obj, Func<bool, bool, bool, string> selector)
        {
            // These are the same three streams as in the bool-returning builder; only the
            // selector's result type differs. Each builder makes its own copies, so a change to
            // the observed properties must be made in both.
            var prop_1 = new PropertyObservable<bool>(obj, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false);
            // The HasWork lookup for the string-returning combination is a separate call from the
            // one in the bool builder.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasWork", preferredAffinity: 10, suppressWarnings: false);
            // loq_2 supplies HasWork as the selector's first argument.
            IObservable<bool> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<bool>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.HasWork)).Body, "HasWork", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).HasWork, beforeChange: false, suppressWarnings: true);
            // The IsRunning stream is built before its lookup, as in the bool builder.
            var prop_4 = new PropertyObservable<bool>(obj, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false);
            // The IsRunning lookup is the second of three for this call.
            var affinity_6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsRunning", preferredAffinity: 10, suppressWarnings: false);
            // loq_5 supplies IsRunning as the selector's second argument.
            IObservable<bool> loq_5 = affinity_6 is null ? prop_4 : new PluginPropertyObservable<bool>(affinity_6, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsRunning)).Body, "IsRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsRunning, beforeChange: false, suppressWarnings: true);
            // The IsTelcharRunning stream is the third input to the string selector.
            var prop_7 = new PropertyObservable<bool>(obj, "IsTelcharRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsTelcharRunning, beforeChange: false);
            // The IsTelcharRunning lookup uses the same affinity and warning flags as the other
            // two.
            var affinity_9 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharRunning", preferredAffinity: 10, suppressWarnings: false);
            // loq_8 supplies IsTelcharRunning as the selector's third argument.
            IObservable<bool> loq_8 = affinity_9 is null ? prop_7 : new PluginPropertyObservable<bool>(affinity_9, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainViewModel, bool>>)(__e => __e.IsTelcharRunning)).Body, "IsTelcharRunning", static __o => ((global::Brivirel.ViewModels.Main.MainViewModel)__o).IsTelcharRunning, beforeChange: false, suppressWarnings: true);
            // Each latest triple is turned into a string by the caller's selector. For example, a
            // selector (w, r, t) => r ? "running" : "idle" yields "running" while IsRunning is
            // true, whatever HasWork and IsTelcharRunning are.
            return loq_2.CombineLatest(loq_5, loq_8, selector);
        }

        /// <summary>Intercept call to WhenAnyValue for DiffractogramProcessingViewModel.HasDataFiles.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gvdLAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_00003509AC197093(this global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// The monitored type lives in the DiffractogramProcessing namespace, which is not
        	// among the usings, so it is fully qualified, as every type is in this class.
        	return __WhenAnyValue_00003509AC197093(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for DiffractogramProcessingViewModel.HasDataFiles.</summary>
        private static IObservable<bool> __WhenAnyValue_00003509AC197093(global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel obj)
        {
            // The HasDataFiles lookup runs on the DiffractogramProcessingViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasDataFiles", preferredAffinity: 10, suppressWarnings: false);
            // The built-in HasDataFiles stream reads the bool through the getter after each
            // change.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "HasDataFiles", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasDataFiles, beforeChange: false);
            // In the plugin branch for HasDataFiles, the member expression names HasDataFiles on
            // DiffractogramProcessingViewModel.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel, bool>>)(__e => __e.HasDataFiles)).Body, "HasDataFiles", static __o => ((global::Brivirel.ViewModels.DiffractogramProcessing.DiffractogramProcessingViewModel)__o).HasDataFiles, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for DiffractogramViewModel.HasResult.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gn9MAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFD1A907AFB2E1(this global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes HasResult on DiffractogramViewModel. ResultsViewModel has a matching
        	// interceptor below, and both builders read the property through
        	// ViewModelPageAfterRunningBase.
        	return __WhenAnyValue_7FFFD1A907AFB2E1(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for DiffractogramViewModel.HasResult.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFD1A907AFB2E1(global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel obj)
        {
            // The lookup runs on the runtime type of the DiffractogramViewModel, though the value
            // itself is read through the base type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasResult", preferredAffinity: 10, suppressWarnings: false);
            // The getter first casts to DiffractogramViewModel, then to
            // ViewModelPageAfterRunningBase, and reads HasResult there. If the derived type hid
            // HasResult with new, this cast would still read the base member.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "HasResult", static __o => ((global::Brivirel.ViewModels.Base.ViewModelPageAfterRunningBase)(global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel)__o).HasResult, beforeChange: false);
            // In the plugin branch, the expression is written on DiffractogramViewModel while the
            // getter reads through the base type. Both must keep naming HasResult.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel, bool>>)(__e => __e.HasResult)).Body, "HasResult", static __o => ((global::Brivirel.ViewModels.Base.ViewModelPageAfterRunningBase)(global::Brivirel.ViewModels.Diffractogram.DiffractogramViewModel)__o).HasResult, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for ResultsViewModel.HasResult.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gvxMAQBNYWluVmlld01vZGVsLmNz")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_00000CF2DD6F9C85(this global::Brivirel.ViewModels.Results.ResultsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Results.ResultsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes HasResult on ResultsViewModel and forwards only the instance.
        	return __WhenAnyValue_00000CF2DD6F9C85(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for ResultsViewModel.HasResult.</summary>
        private static IObservable<bool> __WhenAnyValue_00000CF2DD6F9C85(global::Brivirel.ViewModels.Results.ResultsViewModel obj)
        {
            // The HasResult lookup runs on the ResultsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "HasResult", preferredAffinity: 10, suppressWarnings: false);
            // The getter reads HasResult through ViewModelPageAfterRunningBase after casting to
            // ResultsViewModel, as in the DiffractogramViewModel builder.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "HasResult", static __o => ((global::Brivirel.ViewModels.Base.ViewModelPageAfterRunningBase)(global::Brivirel.ViewModels.Results.ResultsViewModel)__o).HasResult, beforeChange: false);
            // In the plugin branch for ResultsViewModel, the member expression and the base-type
            // getter both refer to HasResult.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Results.ResultsViewModel, bool>>)(__e => __e.HasResult)).Body, "HasResult", static __o => ((global::Brivirel.ViewModels.Base.ViewModelPageAfterRunningBase)(global::Brivirel.ViewModels.Results.ResultsViewModel)__o).HasResult, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainWindowViewModel.WindowState.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"jhPOemooeDc6GmEagk2CxXILAABNYWluV2luZG93Vmlld01vZGVsLmNz")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"jhPOemooeDc6GmEagk2CxZgNAABNYWluV2luZG93Vmlld01vZGVsLmNz")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFEEA392EE0EFB(this global::Brivirel.ViewModels.Main.MainWindowViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainWindowViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two call sites observe WindowState, an int, on MainWindowViewModel. This is a
        	// separate member from MainViewModel.WindowsState.
        	return __WhenAnyValue_7FFFEEA392EE0EFB(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainWindowViewModel.WindowState.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFEEA392EE0EFB(global::Brivirel.ViewModels.Main.MainWindowViewModel obj)
        {
            // The WindowState lookup runs on the MainWindowViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "WindowState", preferredAffinity: 10, suppressWarnings: false);
            // The built-in WindowState stream is typed int.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "WindowState", static __o => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__o).WindowState, beforeChange: false);
            // The plugin branch for WindowState uses the same static getter as the built-in
            // branch.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainWindowViewModel, int>>)(__e => __e.WindowState)).Body, "WindowState", static __o => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__o).WindowState, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for MainWindowViewModel.Content.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"jhPOemooeDc6GmEagk2CxW0RAABNYWluV2luZG93Vmlld01vZGVsLmNz")]
        internal static IObservable<object?> __Intercept_WhenAnyValue_7FFFEEA37B1F624F(this global::Brivirel.ViewModels.Main.MainWindowViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.MainWindowViewModel, object?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes Content on MainWindowViewModel, not MainViewModel; it is a different
        	// member on a different type, even though the name is the same.
        	return __WhenAnyValue_7FFFEEA37B1F624F(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for MainWindowViewModel.Content.</summary>
        private static IObservable<object?> __WhenAnyValue_7FFFEEA37B1F624F(global::Brivirel.ViewModels.Main.MainWindowViewModel obj)
        {
            // The Content lookup is keyed by the MainWindowViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Content", preferredAffinity: 10, suppressWarnings: false);
            // The built-in Content stream yields object? values, including null.
            if (affinity_1 is null)
                return new PropertyObservable<object?>(obj, "Content", static __o => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__o).Content, beforeChange: false);
            // The plugin branch for MainWindowViewModel.Content passes an object?-typed member
            // expression.
            return new PluginPropertyObservable<object?>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.MainWindowViewModel, object?>>)(__e => __e.Content)).Body, "Content", static __o => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__o).Content, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SendMessageViewModel.ReportTypeSelectedIndex.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"Wu0prJS6HgASEizjNxBdzvYCAABTZW5kTWVzc2FnZVZpZXdNb2RlbC5jcw==")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFFF7AA40F1BD5(this global::Brivirel.ViewModels.Main.SendMessageViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SendMessageViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes ReportTypeSelectedIndex, an int, on SendMessageViewModel.
        	return __WhenAnyValue_7FFFFF7AA40F1BD5(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SendMessageViewModel.ReportTypeSelectedIndex.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFFF7AA40F1BD5(global::Brivirel.ViewModels.Main.SendMessageViewModel obj)
        {
            // The ReportTypeSelectedIndex lookup runs on the SendMessageViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ReportTypeSelectedIndex", preferredAffinity: 10, suppressWarnings: false);
            // The built-in stream yields the int index read after each change.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "ReportTypeSelectedIndex", static __o => ((global::Brivirel.ViewModels.Main.SendMessageViewModel)__o).ReportTypeSelectedIndex, beforeChange: false);
            // In the plugin branch, the expression, the string and the getter all name
            // ReportTypeSelectedIndex.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SendMessageViewModel, int>>)(__e => __e.ReportTypeSelectedIndex)).Body, "ReportTypeSelectedIndex", static __o => ((global::Brivirel.ViewModels.Main.SendMessageViewModel)__o).ReportTypeSelectedIndex, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsCustomAccent.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlQ8uAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlSpZAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlbRzAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE508CC28B3(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Three call sites observing IsCustomAccent on SettingsViewModel share this
        	// interceptor, and each gets its own stream.
        	return __WhenAnyValue_7FFFEFE508CC28B3(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsCustomAccent.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE508CC28B3(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsCustomAccent lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsCustomAccent", preferredAffinity: 10, suppressWarnings: false);
            // The built-in IsCustomAccent stream is a bool read after each change.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsCustomAccent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsCustomAccent, beforeChange: false);
            // The plugin branch for IsCustomAccent passes suppressWarnings false.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsCustomAccent)).Body, "IsCustomAccent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsCustomAccent, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.ModeDev.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlYk3AABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE4F54579F4(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This ModeDev interceptor is for SettingsViewModel, and its builder is declared after
        	// the block of Settings interceptors that follows.
        	return __WhenAnyValue_7FFFEFE4F54579F4(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTransparent.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjldxVAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE5141AB5FC(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This single-property IsTransparent observation is separate from the two combined
        	// observations that include IsTransparent.
        	return __WhenAnyValue_7FFFEFE5141AB5FC(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsAllTransparent.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlaxWAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE52A8FDF71(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This single-property IsAllTransparent observation is likewise separate from the
        	// combined ones.
        	return __WhenAnyValue_7FFFEFE52A8FDF71(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.ReduceMotion.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlcpaAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE53E205E26(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes ReduceMotion on SettingsViewModel, a bool.
        	return __WhenAnyValue_7FFFEFE53E205E26(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTitlePage.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlY9cAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE47552138F(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTitlePage on SettingsViewModel, a bool.
        	return __WhenAnyValue_7FFFEFE47552138F(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelcharAllowEditModel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlXBgAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE485DF1E6D(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelcharAllowEditModel on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE485DF1E6D(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelcharProcessPreferredOrientation.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlbJhAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE4EBC14051(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelcharProcessPreferredOrientation on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE4EBC14051(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelcharRunFinalMarathon.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlRtjAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE48FF26786(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelcharRunFinalMarathon on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE48FF26786(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelcharEnforcePhysicalDisplacement.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlWNkAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE541D5C4A1(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelcharEnforcePhysicalDisplacement on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE541D5C4A1(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelcharConvertUisoToUanis.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlcxlAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE53EEACDB5(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelcharConvertUisoToUanis on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE53EEACDB5(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTelemetryEnabled.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlRpnAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE4D55DB9EE(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes IsTelemetryEnabled on SettingsViewModel, a bool.
        	return __WhenAnyValue_7FFFEFE4D55DB9EE(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.CodDownloadOffered.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlR1oAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE51FE9CA6F(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes CodDownloadOffered on SettingsViewModel, a bool.
        	return __WhenAnyValue_7FFFEFE51FE9CA6F(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.PreviewUseInModel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlfdoAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE50536790B(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes PreviewUseInModel on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE50536790B(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.PreviewAddPhaseToModel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlc9pAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE4EC1D1BEE(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes PreviewAddPhaseToModel on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE4EC1D1BEE(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.PreviewApplyToModel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlbFqAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE4EF980B30(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes PreviewApplyToModel on SettingsViewModel.
        	return __WhenAnyValue_7FFFEFE4EF980B30(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.FollowAssistant.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlY1rAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<bool> __Intercept_WhenAnyValue_7FFFEFE552F656A1(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes FollowAssistant on SettingsViewModel and is the last of the
        	// single-property bool interceptors in this block.
        	return __WhenAnyValue_7FFFEFE552F656A1(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.ModeDev.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE4F54579F4(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The SettingsViewModel.ModeDev builder has the same shape as the MainViewModel one
            // but casts to SettingsViewModel, so each is bound to its own type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ModeDev", preferredAffinity: 10, suppressWarnings: false);
            // The built-in ModeDev stream is returned when no plugin claims the property on
            // SettingsViewModel.
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "ModeDev", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ModeDev, beforeChange: false);
            // The plugin branch for SettingsViewModel.ModeDev uses a member expression on
            // SettingsViewModel.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.ModeDev)).Body, "ModeDev", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ModeDev, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTransparent.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE5141AB5FC(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // This IsTransparent lookup is made per call, in addition to the lookups the combined
            // builders make for the same property.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTransparent", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false);
            // The plugin branch for IsTransparent leaves warnings on, unlike the combined
            // builders' plugin streams for this property.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTransparent)).Body, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsAllTransparent.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE52A8FDF71(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsAllTransparent lookup for the single-property case runs on the
            // SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsAllTransparent", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false);
            // In the plugin branch for IsAllTransparent, the getter casts to SettingsViewModel.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsAllTransparent)).Body, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.ReduceMotion.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE53E205E26(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The ReduceMotion lookup is keyed by the literal ReduceMotion, which must stay in
            // step with the property name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ReduceMotion", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "ReduceMotion", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ReduceMotion, beforeChange: false);
            // The plugin branch for ReduceMotion has the same getter as the built-in branch.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.ReduceMotion)).Body, "ReduceMotion", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ReduceMotion, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTitlePage.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE47552138F(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTitlePage lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTitlePage", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTitlePage", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTitlePage, beforeChange: false);
            // In the plugin branch for IsTitlePage, the member expression names IsTitlePage.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTitlePage)).Body, "IsTitlePage", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTitlePage, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelcharAllowEditModel.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE485DF1E6D(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelcharAllowEditModel lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharAllowEditModel", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelcharAllowEditModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharAllowEditModel, beforeChange: false);
            // The plugin branch for IsTelcharAllowEditModel passes warnings through unsuppressed.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelcharAllowEditModel)).Body, "IsTelcharAllowEditModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharAllowEditModel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelcharProcessPreferredOrientation.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE4EBC14051(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelcharProcessPreferredOrientation lookup is keyed by the full property name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharProcessPreferredOrientation", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelcharProcessPreferredOrientation", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharProcessPreferredOrientation, beforeChange: false);
            // The plugin branch for IsTelcharProcessPreferredOrientation reads it through the
            // static getter.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelcharProcessPreferredOrientation)).Body, "IsTelcharProcessPreferredOrientation", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharProcessPreferredOrientation, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelcharRunFinalMarathon.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE48FF26786(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelcharRunFinalMarathon lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharRunFinalMarathon", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelcharRunFinalMarathon", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharRunFinalMarathon, beforeChange: false);
            // In the plugin branch for IsTelcharRunFinalMarathon, the string and member expression
            // match.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelcharRunFinalMarathon)).Body, "IsTelcharRunFinalMarathon", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharRunFinalMarathon, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelcharEnforcePhysicalDisplacement.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE541D5C4A1(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelcharEnforcePhysicalDisplacement lookup is keyed by its literal name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharEnforcePhysicalDisplacement", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelcharEnforcePhysicalDisplacement", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharEnforcePhysicalDisplacement, beforeChange: false);
            // The plugin branch for IsTelcharEnforcePhysicalDisplacement uses the same getter as
            // the built-in one.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelcharEnforcePhysicalDisplacement)).Body, "IsTelcharEnforcePhysicalDisplacement", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharEnforcePhysicalDisplacement, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelcharConvertUisoToUanis.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE53EEACDB5(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelcharConvertUisoToUanis lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelcharConvertUisoToUanis", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelcharConvertUisoToUanis", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharConvertUisoToUanis, beforeChange: false);
            // In the plugin branch for IsTelcharConvertUisoToUanis, the expression, string and
            // getter all name the property.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelcharConvertUisoToUanis)).Body, "IsTelcharConvertUisoToUanis", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelcharConvertUisoToUanis, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTelemetryEnabled.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE4D55DB9EE(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTelemetryEnabled lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTelemetryEnabled", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "IsTelemetryEnabled", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelemetryEnabled, beforeChange: false);
            // The plugin branch for IsTelemetryEnabled passes suppressWarnings false.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTelemetryEnabled)).Body, "IsTelemetryEnabled", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTelemetryEnabled, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.CodDownloadOffered.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE51FE9CA6F(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The CodDownloadOffered lookup is keyed by its literal name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CodDownloadOffered", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "CodDownloadOffered", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CodDownloadOffered, beforeChange: false);
            // In the plugin branch for CodDownloadOffered, the getter casts to SettingsViewModel.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.CodDownloadOffered)).Body, "CodDownloadOffered", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CodDownloadOffered, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.PreviewUseInModel.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE50536790B(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The PreviewUseInModel lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PreviewUseInModel", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "PreviewUseInModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewUseInModel, beforeChange: false);
            // The plugin branch for PreviewUseInModel reads the bool through the static getter.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.PreviewUseInModel)).Body, "PreviewUseInModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewUseInModel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.PreviewAddPhaseToModel.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE4EC1D1BEE(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The PreviewAddPhaseToModel lookup is keyed by its literal name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PreviewAddPhaseToModel", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "PreviewAddPhaseToModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewAddPhaseToModel, beforeChange: false);
            // In the plugin branch for PreviewAddPhaseToModel, the member expression names the
            // same property.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.PreviewAddPhaseToModel)).Body, "PreviewAddPhaseToModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewAddPhaseToModel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.PreviewApplyToModel.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE4EF980B30(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The PreviewApplyToModel lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PreviewApplyToModel", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "PreviewApplyToModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewApplyToModel, beforeChange: false);
            // The plugin branch for PreviewApplyToModel has the same getter as the built-in
            // branch.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.PreviewApplyToModel)).Body, "PreviewApplyToModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PreviewApplyToModel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.FollowAssistant.</summary>
        private static IObservable<bool> __WhenAnyValue_7FFFEFE552F656A1(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The FollowAssistant lookup is the last single-property bool builder for
            // SettingsViewModel.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "FollowAssistant", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<bool>(obj, "FollowAssistant", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).FollowAssistant, beforeChange: false);
            // The plugin branch for FollowAssistant passes suppressWarnings false.
            return new PluginPropertyObservable<bool>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.FollowAssistant)).Body, "FollowAssistant", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).FollowAssistant, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.ThemeIndex.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlRJVAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlR92AABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFEFE4D3F2D895(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two call sites observing ThemeIndex, an int, are routed here.
        	return __WhenAnyValue_7FFFEFE4D3F2D895(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.AppUpdateModeIndex.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlTFeAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<int> __Intercept_WhenAnyValue_7FFFEFE4AB0C2EE1(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, int>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// One call site observing AppUpdateModeIndex, an int, is routed here.
        	return __WhenAnyValue_7FFFEFE4AB0C2EE1(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.ThemeIndex.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFEFE4D3F2D895(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The ThemeIndex lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ThemeIndex", preferredAffinity: 10, suppressWarnings: false);
            // The built-in ThemeIndex stream yields the raw int index with no mapping.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "ThemeIndex", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ThemeIndex, beforeChange: false);
            // The plugin branch for ThemeIndex uses the same static getter.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, int>>)(__e => __e.ThemeIndex)).Body, "ThemeIndex", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).ThemeIndex, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.AppUpdateModeIndex.</summary>
        private static IObservable<int> __WhenAnyValue_7FFFEFE4AB0C2EE1(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The AppUpdateModeIndex lookup is keyed by its literal name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "AppUpdateModeIndex", preferredAffinity: 10, suppressWarnings: false);
            // The built-in AppUpdateModeIndex stream yields the int read after each change.
            if (affinity_1 is null)
                return new PropertyObservable<int>(obj, "AppUpdateModeIndex", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).AppUpdateModeIndex, beforeChange: false);
            // In the plugin branch for AppUpdateModeIndex, the member expression and getter match.
            return new PluginPropertyObservable<int>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, int>>)(__e => __e.AppUpdateModeIndex)).Body, "AppUpdateModeIndex", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).AppUpdateModeIndex, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.TransparencyLevel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlYJXAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<double> __Intercept_WhenAnyValue_7FFFEFE49D04338E(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, double>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This single-property TransparencyLevel observation, a double, is separate from the
        	// three-property combination that also reads it.
        	return __WhenAnyValue_7FFFEFE49D04338E(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.TransparencyLevel.</summary>
        private static IObservable<double> __WhenAnyValue_7FFFEFE49D04338E(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The TransparencyLevel lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "TransparencyLevel", preferredAffinity: 10, suppressWarnings: false);
            // The built-in TransparencyLevel stream is typed double.
            if (affinity_1 is null)
                return new PropertyObservable<double>(obj, "TransparencyLevel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).TransparencyLevel, beforeChange: false);
            // The plugin branch for TransparencyLevel passes a double-typed member expression.
            return new PluginPropertyObservable<double>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, double>>)(__e => __e.TransparencyLevel)).Body, "TransparencyLevel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).TransparencyLevel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.PaneMenuModel.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlVpYAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlchsAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<string?> __Intercept_WhenAnyValue_7FFFEFE52D0B6E30(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, string?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// Two call sites observing PaneMenuModel, typed string?, are routed here. The builder
        	// returns an IObservable<string>, which fits IObservable<string?> because the two
        	// differ only in annotation.
        	return __WhenAnyValue_7FFFEFE52D0B6E30(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.LastFolderOpened.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlVtdAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<string?> __Intercept_WhenAnyValue_7FFFEFE4C8D05AE7(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, string?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// One call site observes LastFolderOpened directly on SettingsViewModel, unlike the
        	// Pool interceptor below, which reaches LastFolderOpened through Pool.
        	return __WhenAnyValue_7FFFEFE4C8D05AE7(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.Pool.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlbB6AABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<string?> __Intercept_WhenAnyValue_7FFFEFE4F72EA4C2(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, string?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This interceptor is described as observing Pool, but its builder follows Pool and
        	// then the LastFolderOpened of whichever Pool is current, so its elements are string?
        	// values, not Pool objects.
        	return __WhenAnyValue_7FFFEFE4F72EA4C2(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.PaneMenuModel.</summary>
        private static IObservable<string?> __WhenAnyValue_7FFFEFE52D0B6E30(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The PaneMenuModel lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "PaneMenuModel", preferredAffinity: 10, suppressWarnings: false);
            // The built-in PaneMenuModel stream is typed string.
            if (affinity_1 is null)
                return new PropertyObservable<string>(obj, "PaneMenuModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PaneMenuModel, beforeChange: false);
            // The plugin branch for PaneMenuModel uses a member expression cast to return string.
            return new PluginPropertyObservable<string>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, string>>)(__e => __e.PaneMenuModel)).Body, "PaneMenuModel", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).PaneMenuModel, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.LastFolderOpened.</summary>
        private static IObservable<string?> __WhenAnyValue_7FFFEFE4C8D05AE7(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The LastFolderOpened lookup here runs on SettingsViewModel itself, not on a Pool.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "LastFolderOpened", preferredAffinity: 10, suppressWarnings: false);
            if (affinity_1 is null)
                return new PropertyObservable<string>(obj, "LastFolderOpened", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).LastFolderOpened, beforeChange: false);
            // The plugin branch for SettingsViewModel.LastFolderOpened reads the property through
            // the static getter.
            return new PluginPropertyObservable<string>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, string>>)(__e => __e.LastFolderOpened)).Body, "LastFolderOpened", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).LastFolderOpened, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.Pool.</summary>
        private static IObservable<string?> __WhenAnyValue_7FFFEFE4F72EA4C2(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The outer stream follows Pool, typed PoolBrivirel?, on SettingsViewModel. It is
            // built before the lookup and kept only when no plugin claims Pool.
            var prop_1 = new PropertyObservable<global::Brivirel.Models.Basic.PoolBrivirel?>(obj, "Pool", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).Pool, beforeChange: false);
            // The Pool lookup runs on the SettingsViewModel runtime type.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Pool", preferredAffinity: 10, suppressWarnings: false);
            // loq_2 is the Pool stream chosen by the lookup. If it is a plugin stream, it is built
            // with suppressWarnings true, like the inputs of the combined builders.
            IObservable<global::Brivirel.Models.Basic.PoolBrivirel?> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<global::Brivirel.Models.Basic.PoolBrivirel?>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, global::Brivirel.Models.Basic.PoolBrivirel?>>)(__e => __e.Pool)).Body, "Pool", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).Pool, beforeChange: false, suppressWarnings: true);
            // SwitchMapSignal maps each Pool value to an inner stream of that Pool's
            // LastFolderOpened. UniqueSignal wraps the result with
            // EqualityComparer<string>.Default, which compares strings by ordinal value.
            return new UniqueSignal<string?>(new SwitchMapSignal<global::Brivirel.Models.Basic.PoolBrivirel?, string?>(loq_2, static __parent1 =>
            {
                // A null Pool has no LastFolderOpened to observe, so the shared
                // ImmutableEmptySignal instance is returned as the inner stream instead of
                // dereferencing null.
                if (__parent1 is null)
                    return ImmutableEmptySignal<string?>.Instance;
                // The inner lookup runs on the runtime type of the current Pool, so it is repeated
                // for each non-null Pool that arrives. For example, replacing Pool with a new
                // object triggers a fresh lookup on that object.
                var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(__parent1.GetType(), "LastFolderOpened", preferredAffinity: 10, suppressWarnings: false);
                // Without a plugin for the Pool, the inner stream reads LastFolderOpened from that
                // PoolBrivirel after each change.
                if (affinity_1 is null)
                    return new PropertyObservable<string?>(__parent1, "LastFolderOpened", static __o => ((global::Brivirel.Models.Basic.PoolBrivirel)__o).LastFolderOpened, beforeChange: false);
                // The getter casts to PoolBrivirel, which holds because the null case was handled
                // above.
                return new PluginPropertyObservable<string?>(affinity_1, __parent1, ((Expression<Func<global::Brivirel.Models.Basic.PoolBrivirel, string?>>)(__e => __e.LastFolderOpened)).Body, "LastFolderOpened", static __o => ((global::Brivirel.Models.Basic.PoolBrivirel)__o).LastFolderOpened, beforeChange: false, suppressWarnings: false);
            }), EqualityComparer<string>.Default);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.CustomAccent.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlfxZAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<byte[]> __Intercept_WhenAnyValue_7FFFEFE5167EF7AB(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, byte[]?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes CustomAccent, typed byte[]?, though the stream is declared as byte[].
        	return __WhenAnyValue_7FFFEFE5167EF7AB(objectToMonitor);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.CustomAccentColor.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlfBvAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<byte[]> __Intercept_WhenAnyValue_7FFFEFE4AB0C061E(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, byte[]?>> property1, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// This observes CustomAccentColor, typed byte[]?, with the same declared stream type
        	// as CustomAccent.
        	return __WhenAnyValue_7FFFEFE4AB0C061E(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.CustomAccent.</summary>
        private static IObservable<byte[]> __WhenAnyValue_7FFFEFE5167EF7AB(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The CustomAccent lookup runs on the SettingsViewModel runtime type.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CustomAccent", preferredAffinity: 10, suppressWarnings: false);
            // The built-in CustomAccent stream passes on the array reference that the getter
            // returns.
            if (affinity_1 is null)
                return new PropertyObservable<byte[]>(obj, "CustomAccent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CustomAccent, beforeChange: false);
            // The plugin branch for CustomAccent uses a member expression cast to return byte[].
            return new PluginPropertyObservable<byte[]>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, byte[]>>)(__e => __e.CustomAccent)).Body, "CustomAccent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CustomAccent, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.CustomAccentColor.</summary>
        private static IObservable<byte[]> __WhenAnyValue_7FFFEFE4AB0C061E(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The CustomAccentColor lookup is keyed by its literal name.
            var affinity_1 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "CustomAccentColor", preferredAffinity: 10, suppressWarnings: false);
            // The built-in CustomAccentColor stream yields the array reference the property holds.
            if (affinity_1 is null)
                return new PropertyObservable<byte[]>(obj, "CustomAccentColor", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CustomAccentColor, beforeChange: false);
            // In the plugin branch for CustomAccentColor, the getter and member expression both
            // name CustomAccentColor.
            return new PluginPropertyObservable<byte[]>(affinity_1, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, byte[]>>)(__e => __e.CustomAccentColor)).Body, "CustomAccentColor", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).CustomAccentColor, beforeChange: false, suppressWarnings: false);
        }

        /// <summary>Intercept call to WhenAnyValue for SettingsViewModel.IsTransparent, SettingsViewModel.IsAllTransparent.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlUt3AABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static IObservable<PropertyValues<bool, bool>> __Intercept_WhenAnyValue_7FFFEFE4ECD3F1E8(this global::Brivirel.ViewModels.Main.SettingsViewModel objectToMonitor, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property1, Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>> property2, [CallerArgumentExpression(nameof(property1))]string property1Expression = "", [CallerArgumentExpression(nameof(property2))]string property2Expression = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
        	// IsTransparent and IsAllTransparent are combined in that order into
        	// PropertyValues<bool, bool>. This is separate from the three-property combination
        	// that adds TransparencyLevel.
        	return __WhenAnyValue_7FFFEFE4ECD3F1E8(objectToMonitor);
        }

        /// <summary>WhenAnyValue implementation for SettingsViewModel.IsTransparent, SettingsViewModel.IsAllTransparent.</summary>
        private static IObservable<PropertyValues<bool, bool>> __WhenAnyValue_7FFFEFE4ECD3F1E8(global::Brivirel.ViewModels.Main.SettingsViewModel obj)
        {
            // The IsTransparent stream is built first and kept only when no plugin claims the
            // property.
            var prop_1 = new PropertyObservable<bool>(obj, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false);
            // The IsTransparent lookup for this pair runs separately from the triple's lookup.
            var affinity_3 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsTransparent", preferredAffinity: 10, suppressWarnings: false);
            // loq_2 fills the first PropertyValues slot.
            IObservable<bool> loq_2 = affinity_3 is null ? prop_1 : new PluginPropertyObservable<bool>(affinity_3, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsTransparent)).Body, "IsTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsTransparent, beforeChange: false, suppressWarnings: true);
            // The IsAllTransparent stream is the second input.
            var prop_4 = new PropertyObservable<bool>(obj, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false);
            // The IsAllTransparent lookup runs on the SettingsViewModel runtime type.
            var affinity_6 = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsAllTransparent", preferredAffinity: 10, suppressWarnings: false);
            // loq_5 fills the second PropertyValues slot.
            IObservable<bool> loq_5 = affinity_6 is null ? prop_4 : new PluginPropertyObservable<bool>(affinity_6, obj, ((Expression<Func<global::Brivirel.ViewModels.Main.SettingsViewModel, bool>>)(__e => __e.IsAllTransparent)).Body, "IsAllTransparent", static __o => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__o).IsAllTransparent, beforeChange: false, suppressWarnings: true);
            // The latest pair goes into PropertyValues<bool, bool>. For example, IsTransparent
            // false and IsAllTransparent true give PropertyValues(false, true).
            return new CombineLatestSignal<bool, bool, PropertyValues<bool, bool>>(loq_2, loq_5, static (p1, p2) => new PropertyValues<bool, bool>(p1, p2));
        }

        /// <summary>ToProperty extension for AboutViewModel.Background.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"YQb2kLjxPTlJXGjQH7l0ecwjAABBYm91dFZpZXdNb2RlbC5jcw==")]
        internal static ObservableAsPropertyHelper<byte[]?> __Intercept_ToProperty_7FFFF9C0F70D0694(this IObservable<byte[]?> target, global::Brivirel.ViewModels.Main.AboutViewModel source, string property, out ObservableAsPropertyHelper<byte[]?> result)
            => result = __ToProperty_7FFFF9C0F70D0694(target, source, null, false, null);
        /// <summary>
        /// The interceptor above ignores its property string and assigns the same helper to the out
        /// parameter that it returns. It passes null as the initial byte[]? value, false for
        /// deferSubscription and no scheduler. This method wires the name Background to
        /// RaisePropertyChanged and RaisePropertyChanging on the owning AboutViewModel, so the
        /// reported name comes from this literal, not from the caller's string.
        /// </summary>
        private static ObservableAsPropertyHelper<byte[]?> __ToProperty_7FFFF9C0F70D0694(IObservable<byte[]?> target, global::Brivirel.ViewModels.Main.AboutViewModel source, byte[]? initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<byte[]?>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.AboutViewModel)__owner).RaisePropertyChanged("Background"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.AboutViewModel)__owner).RaisePropertyChanging("Background"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.OpacityAcrylic.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4glSYAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<double> __Intercept_ToProperty_7FFFF52C8233F2B6(this IObservable<double> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<double> result)
            => result = __ToProperty_7FFFF52C8233F2B6(target, source, 0d, false, null);
        /// <summary>
        /// For OpacityAcrylic, the initial value is 0d until the source double stream produces a
        /// value. The first callback raises PropertyChanged and the second RaisePropertyChanging,
        /// both for OpacityAcrylic on MainViewModel.
        /// </summary>
        private static ObservableAsPropertyHelper<double> __ToProperty_7FFFF52C8233F2B6(IObservable<double> target, global::Brivirel.ViewModels.Main.MainViewModel source, double initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<double>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("OpacityAcrylic"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("OpacityAcrylic"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.IsStop.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4ghygAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFF52CE0A2A6DF(this IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<bool> result)
            => result = __ToProperty_7FFFF52CE0A2A6DF(target, source, false, false, null);
        /// <summary>
        /// For IsStop, the interceptor starts the helper at false with no deferred subscription and
        /// no scheduler. Change events are raised on MainViewModel under the literal IsStop.
        /// </summary>
        private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFF52CE0A2A6DF(IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, bool initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<bool>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("IsStop"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("IsStop"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.IsRunning.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gqugAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFF52D5B625F37(this IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<bool> result)
            => result = __ToProperty_7FFFF52D5B625F37(target, source, false, false, null);
        /// <summary>
        /// IsRunning starts at false. The name raised here is the same string the IsRunning
        /// observers above pass to their observables, so renaming the property means changing both
        /// places.
        /// </summary>
        private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFF52D5B625F37(IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, bool initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<bool>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("IsRunning"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("IsRunning"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.HasWork.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4gk+pAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFF52CC613A358(this IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<bool> result)
            => result = __ToProperty_7FFFF52CC613A358(target, source, false, false, null);
        /// <summary>
        /// HasWork starts at false and is raised under the literal HasWork, which the HasWork
        /// observers above also use.
        /// </summary>
        private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFF52CC613A358(IObservable<bool> target, global::Brivirel.ViewModels.Main.MainViewModel source, bool initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<bool>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("HasWork"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("HasWork"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.WorkTitle.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4glalAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<string?> __Intercept_ToProperty_7FFFF52D5DCFEF73(this IObservable<string?> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<string?> result)
            => result = __ToProperty_7FFFF52D5DCFEF73(target, source, null, false, null);
        /// <summary>
        /// WorkTitle starts at null, typed string?. The WorkTitle observers above key on the same
        /// literal.
        /// </summary>
        private static ObservableAsPropertyHelper<string?> __ToProperty_7FFFF52D5DCFEF73(IObservable<string?> target, global::Brivirel.ViewModels.Main.MainViewModel source, string? initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<string?>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("WorkTitle"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("WorkTitle"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainViewModel.WorkParents.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"REKMcgg73kJg0Q/OBGr4ghymAABNYWluVmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<string?> __Intercept_ToProperty_7FFFF52D1D500432(this IObservable<string?> target, global::Brivirel.ViewModels.Main.MainViewModel source, string property, out ObservableAsPropertyHelper<string?> result)
            => result = __ToProperty_7FFFF52D1D500432(target, source, null, false, null);
        /// <summary>
        /// WorkParents starts at null, typed string?, and its events are raised under WorkParents
        /// on MainViewModel.
        /// </summary>
        private static ObservableAsPropertyHelper<string?> __ToProperty_7FFFF52D1D500432(IObservable<string?> target, global::Brivirel.ViewModels.Main.MainViewModel source, string? initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<string?>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanged("WorkParents"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainViewModel)__owner).RaisePropertyChanging("WorkParents"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainWindowViewModel.IsWindowButtonsVisible.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"jhPOemooeDc6GmEagk2CxZIMAABNYWluV2luZG93Vmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFEF090D593876(this IObservable<bool> target, global::Brivirel.ViewModels.Main.MainWindowViewModel source, string property, out ObservableAsPropertyHelper<bool> result)
            => result = __ToProperty_7FFFEF090D593876(target, source, false, false, null);
        /// <summary>
        /// IsWindowButtonsVisible on MainWindowViewModel starts at false. Both callbacks cast the
        /// owner back to MainWindowViewModel.
        /// </summary>
        private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFEF090D593876(IObservable<bool> target, global::Brivirel.ViewModels.Main.MainWindowViewModel source, bool initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<bool>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__owner).RaisePropertyChanged("IsWindowButtonsVisible"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__owner).RaisePropertyChanging("IsWindowButtonsVisible"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for MainWindowViewModel.IsFullScreenOnly.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"jhPOemooeDc6GmEagk2CxUYNAABNYWluV2luZG93Vmlld01vZGVsLmNz")]
        internal static ObservableAsPropertyHelper<bool> __Intercept_ToProperty_7FFFEF089825CA11(this IObservable<bool> target, global::Brivirel.ViewModels.Main.MainWindowViewModel source, string property, out ObservableAsPropertyHelper<bool> result)
            => result = __ToProperty_7FFFEF089825CA11(target, source, false, false, null);
        /// <summary>
        /// IsFullScreenOnly on MainWindowViewModel starts at false, with events raised under that
        /// literal name.
        /// </summary>
        private static ObservableAsPropertyHelper<bool> __ToProperty_7FFFEF089825CA11(IObservable<bool> target, global::Brivirel.ViewModels.Main.MainWindowViewModel source, bool initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<bool>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__owner).RaisePropertyChanged("IsFullScreenOnly"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.MainWindowViewModel)__owner).RaisePropertyChanging("IsFullScreenOnly"), initialValue, deferSubscription, scheduler);

        /// <summary>ToProperty extension for SettingsViewModel.PaneMenuModelEnum.</summary>
        [global::System.Runtime.CompilerServices.InterceptsLocation(1, @"xquMxa2dlxTPzUXiOhFjlZ5vAABTZXR0aW5nc1ZpZXdNb2RlbC5jcw==")]
        internal static ObservableAsPropertyHelper<int> __Intercept_ToProperty_7FFFF2407F619FA2(this IObservable<int> target, global::Brivirel.ViewModels.Main.SettingsViewModel source, string property, out ObservableAsPropertyHelper<int> result)
            => result = __ToProperty_7FFFF2407F619FA2(target, source, 0, false, null);
        /// <summary>
        /// PaneMenuModelEnum on SettingsViewModel is an int that starts at 0 until the source
        /// stream produces a value. Its callbacks raise events under the literal PaneMenuModelEnum.
        /// </summary>
        private static ObservableAsPropertyHelper<int> __ToProperty_7FFFF2407F619FA2(IObservable<int> target, global::Brivirel.ViewModels.Main.SettingsViewModel source, int initialValue, bool deferSubscription, IScheduler? scheduler)
            => ObservableAsPropertyHelper<int>.Create(target, source, static (__owner, __value) => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__owner).RaisePropertyChanged("PaneMenuModelEnum"), static (__owner, __value) => ((global::Brivirel.ViewModels.Main.SettingsViewModel)__owner).RaisePropertyChanging("PaneMenuModelEnum"), initialValue, deferSubscription, scheduler);
    }
}
