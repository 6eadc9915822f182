/*
 * Replaces WhenAnyValue calls on three view model types with code that names the watched
 * properties directly instead of reading them from the passed expressions. Each internal
 * interceptor takes the caller's arguments, keeps only the monitored object, and hands it to a
 * private builder. For each property, a builder asks ObservationAffinityChecker whether a plugin
 * claims that property on the object's runtime type. If one does, the builder uses a
 * PluginPropertyObservable; if not, it uses a PropertyObservable. Single-property builders return
 * that stream as is, while multi-property builders join their streams with CombineLatest into a
 * PropertyValues tuple. The class holds no fields, so every call builds new observables.
 */
namespace ReactiveUI.Binding.Generated.Interceptors.Brivirel.ViewModels.Tools
{
    using global::System.ComponentModel;
    using global::System.Runtime.CompilerServices;
    using global::ReactiveUI.Binding.Reactive.Fallback;
    using global::ReactiveUI.Binding.Reactive.Observables;
    using global::ReactiveUI.Binding.Reactive;
    using global::ReactiveUI.Primitives.Reactive;

    internal static partial class __ReactiveUIGeneratedBindings
    {
        /// <summary>
        /// Replaces a four-property WhenAnyValue call at one call site; the attribute's encoded
        /// argument identifies that site and is not meant to be edited by hand. The lambdas and
        /// caller-info parameters are accepted only to match the original signature and are
        /// ignored, because the property names are fixed at generation time.
        /// </summary>
        [InterceptsLocation(1, """+hXKaLalgKrg7vlrFUGoN+ZWAABDcnlzdGFsRGVmZWN0c1Rvb2xWaWV3TW9kZWwuY3M=""")]
        internal static global::System.IObservable<PropertyValues<global::Viewer3D.Crystal.CrystalStyle, bool, double, bool>> __Intercept_WhenAnyValue_0000252CBFDA06C3(
            this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Crystal.CrystalStyle>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property2,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>> property3,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>> property4,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property4")] string property4Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_0000252CBFDA06C3(objectToMonitor);

        /// <summary>
        /// Builds one observable per property, lets a plugin override each one separately, and then
        /// joins them, so one property may use a plugin while the others use the default.
        /// </summary>
        private static global::System.IObservable<PropertyValues<global::Viewer3D.Crystal.CrystalStyle, bool, double, bool>> __WhenAnyValue_0000252CBFDA06C3(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
#pragma warning disable
            // The default observable is built before the plugin lookup for every property, even
            // when a plugin will replace it, so each property costs one allocation either way.
            var __val_Style = new PropertyObservable<global::Viewer3D.Crystal.CrystalStyle>(obj, "Style", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Style, beforeChange: false); 
            // The lookup uses obj.GetType() rather than the static type, so a subclass instance
            // can be matched to a plugin registered for the subclass.
            var __plugin_Style = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Style"); 
            // In the combined form the final plugin flag is true; the single-property helpers below
            // pass false there, so the two shapes do not set up the plugin in the same way.
            global::System.IObservable<global::Viewer3D.Crystal.CrystalStyle> __intermediate_Style = __plugin_Style is not null ? new PluginPropertyObservable<global::Viewer3D.Crystal.CrystalStyle>(__plugin_Style, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Crystal.CrystalStyle>>)(__e => __e.Style)).Body, "Style", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Style, false, true) : __val_Style; 
            // ShowLabels repeats the Style steps. Its getter is static and takes object, so it
            // captures nothing, and the PropertyObservable can call it on obj without knowing
            // obj's type. beforeChange is false here, as at every site in this class.
            var __val_ShowLabels = new PropertyObservable<bool>(obj, "ShowLabels", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowLabels, beforeChange: false); 
            // Each property gets its own lookup, so a four-property call makes four
            // FindHigherAffinityPlugin calls, and a plugin found for ShowLabels has no effect on
            // how the other three are watched.
            var __plugin_ShowLabels = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShowLabels"); 
            // On the plugin path, a lambda is cast to the typed Expression only so that its Body,
            // the member access on __e, can be taken. The plugin receives that body together with
            // the name and the getter.
            global::System.IObservable<bool> __intermediate_ShowLabels = __plugin_ShowLabels is not null ? new PluginPropertyObservable<bool>(__plugin_ShowLabels, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.ShowLabels)).Body, "ShowLabels", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).ShowLabels, false, true) : __val_ShowLabels; 
            // BallScale is the only double of the four and fills the third slot of the tuple. The
            // same three steps repeat with double as the type argument.
            var __val_BallScale = new PropertyObservable<double>(obj, "BallScale", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).BallScale, beforeChange: false); 
            // A null result means no plugin claims BallScale on this runtime type, so the default
            // observable built just above becomes the third source.
            var __plugin_BallScale = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "BallScale"); 
            // The two trailing arguments are false and then true at all four properties here,
            // matching the other combined builder in this class. The single-property builders
            // differ only in that last flag.
            global::System.IObservable<double> __intermediate_BallScale = __plugin_BallScale is not null ? new PluginPropertyObservable<double>(__plugin_BallScale, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, double>>)(__e => __e.BallScale)).Body, "BallScale", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).BallScale, false, true) : __val_BallScale; 
            // IsPerspective is the second bool. Because ShowLabels and IsPerspective share a type,
            // mixing up their lines would still compile but would put values in the wrong tuple
            // slot.
            var __val_IsPerspective = new PropertyObservable<bool>(obj, "IsPerspective", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsPerspective, beforeChange: false); 
            // Lookup for IsPerspective, the last of the four. As with the others, the result
            // depends on obj's runtime type and not on the parameter's declared type.
            var __plugin_IsPerspective = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "IsPerspective"); 
            // Example: once all four have emitted, with BallScale at 1.0, a change of BallScale to
            // 1.5 yields one new tuple. That tuple holds 1.5 in the third slot and the latest
            // Style, ShowLabels and IsPerspective values in the others.
            global::System.IObservable<bool> __intermediate_IsPerspective = __plugin_IsPerspective is not null ? new PluginPropertyObservable<bool>(__plugin_IsPerspective, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, bool>>)(__e => __e.IsPerspective)).Body, "IsPerspective", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).IsPerspective, false, true) : __val_IsPerspective; 
            // CombineLatest emits nothing until each of the four sources has produced a value, and
            // after that it emits one tuple whenever any single property changes. The tuple keeps
            // the order Style, ShowLabels, BallScale, IsPerspective, so callers that deconstruct
            // it depend on that order.
            return
                __intermediate_Style.CombineLatest(
                    __intermediate_ShowLabels,
                    __intermediate_BallScale,
                    __intermediate_IsPerspective,
                    static (p1, p2, p3, p4) => new PropertyValues<global::Viewer3D.Crystal.CrystalStyle, bool, double, bool>(p1, p2, p3, p4)
                );
#pragma warning restore
        }

        /// <summary>
        /// Single-property interception; the returned stream carries the bare Scene value instead
        /// of a PropertyValues wrapper.
        /// </summary>
        [InterceptsLocation(1, """Ke/wpxVNwqi7g4C4XYNU+ekiAABDcnlzdGFsRGVmZWN0c1Rvb2xWaWV3TW9kZWwuTWVjaGFuaXNtcy5jcw==""")]
        internal static global::System.IObservable<global::Viewer3D.Scene> __Intercept_WhenAnyValue_0000252CB4B0920C(
            this global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Scene>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_0000252CB4B0920C(objectToMonitor);

        /// <summary>
        /// Builds the Scene stream for CrystalStructureViewModel with one plugin lookup, then
        /// returns either a plugin observable or a plain PropertyObservable, with no CombineLatest
        /// step and no PropertyValues wrapper.
        /// </summary>
        private static global::System.IObservable<global::Viewer3D.Scene> __WhenAnyValue_0000252CB4B0920C(
            global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel obj)
        {
#pragma warning disable
            // A non-null plugin is used for Scene with trailing flags false and false, unlike the
            // false, true pair passed by the combined builder above.
            var __plugin_Scene = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Scene"); 
            // Unlike the combined helpers, the default observable is created only when no plugin
            // is found, so the plugin path allocates nothing extra.
            return __plugin_Scene is not null ? new PluginPropertyObservable<global::Viewer3D.Scene>(__plugin_Scene, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel, global::Viewer3D.Scene>>)(__e => __e.Scene)).Body, "Scene", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Scene, false, false) : new PropertyObservable<global::Viewer3D.Scene>(obj, "Scene", static __o => ((global::Brivirel.ViewModels.Results.Structure.CrystalStructureViewModel)__o).Scene, beforeChange: false); 
#pragma warning restore
        }

        /// <summary>
        /// The three interceptions in this file that share a hash prefix target the same source
        /// file, at different call sites.
        /// </summary>
        [InterceptsLocation(1, """HTri32P6KyhyryDxnNzlS3ceAABDcnlzdGFsRGVmZWN0c1Rvb2xWaWV3TW9kZWwuTW9kZWxzLmNz""")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice> __Intercept_WhenAnyValue_00001D78BD14ED71(
            this global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_00001D78BD14ED71(objectToMonitor);

        /// <summary>
        /// Builder for SelectedFaultMetal on CrystalDefectsToolViewModel. It follows the same
        /// lookup-then-choose steps as the Scene builder, with its own property name and getter.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice> __WhenAnyValue_00001D78BD14ED71(
            global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel obj)
        {
#pragma warning disable
            // The lookup is keyed by the string "SelectedFaultMetal" and the runtime type alone,
            // with no expression, so renaming the property means this string must change along
            // with the getter.
            var __plugin_SelectedFaultMetal = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedFaultMetal"); 
            // A change to SelectedFaultMetal yields the new choice itself; a null choice is passed
            // through exactly as the property returns it.
            return __plugin_SelectedFaultMetal is not null ? new PluginPropertyObservable<global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice>(__plugin_SelectedFaultMetal, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice>>)(__e => __e.SelectedFaultMetal)).Body, "SelectedFaultMetal", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).SelectedFaultMetal, false, false) : new PropertyObservable<global::Brivirel.ViewModels.Tools.CrystalDefects.FaultMetalChoice>(obj, "SelectedFaultMetal", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).SelectedFaultMetal, beforeChange: false); 
#pragma warning restore
        }

        /// <summary>
        /// Watches StackingFaultEnergy, ShearModulus and Poisson together, so a consumer
        /// recomputing from all three sees a consistent set from one notification instead of three.
        /// </summary>
        [InterceptsLocation(1, """HTri32P6KyhyryDxnNzlS+keAABDcnlzdGFsRGVmZWN0c1Rvb2xWaWV3TW9kZWwuTW9kZWxzLmNz""")]
        internal static global::System.IObservable<PropertyValues<double, double, double>> __Intercept_WhenAnyValue_00001D7854AF2C68(
            this global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>> property1,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>> property2,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>> property3,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property2")] string property2Expression = "",
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property3")] string property3Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_00001D7854AF2C68(objectToMonitor);

        /// <summary>
        /// Builds the three-double tuple for CrystalDefectsToolViewModel. For each property it
        /// follows the same create, look up, choose order as the four-value builder, then combines
        /// the three results.
        /// </summary>
        private static global::System.IObservable<PropertyValues<double, double, double>> __WhenAnyValue_00001D7854AF2C68(
            global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel obj)
        {
#pragma warning disable
            // Default StackingFaultEnergy observable, made before its plugin lookup. Its static
            // getter casts the object back to CrystalDefectsToolViewModel to read the property.
            var __val_StackingFaultEnergy = new PropertyObservable<double>(obj, "StackingFaultEnergy", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).StackingFaultEnergy, beforeChange: false); 
            // A null result keeps __val_StackingFaultEnergy as the source for the first slot of
            // the tuple.
            var __plugin_StackingFaultEnergy = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "StackingFaultEnergy"); 
            // On the plugin path, the expression body __e.StackingFaultEnergy goes to the plugin
            // along with the name, the getter and the false, true flags that every combined source
            // in this class uses.
            global::System.IObservable<double> __intermediate_StackingFaultEnergy = __plugin_StackingFaultEnergy is not null ? new PluginPropertyObservable<double>(__plugin_StackingFaultEnergy, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>>)(__e => __e.StackingFaultEnergy)).Body, "StackingFaultEnergy", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).StackingFaultEnergy, false, true) : __val_StackingFaultEnergy; 
            // ShearModulus fills the second slot and goes through the same three steps, starting
            // with its default observable.
            var __val_ShearModulus = new PropertyObservable<double>(obj, "ShearModulus", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).ShearModulus, beforeChange: false); 
            // ShearModulus has its own lookup, so a plugin for it does not change how
            // StackingFaultEnergy or Poisson are watched.
            var __plugin_ShearModulus = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "ShearModulus"); 
            // On either path ShearModulus becomes an IObservable<double>, so CombineLatest
            // receives the same type whichever branch was taken.
            global::System.IObservable<double> __intermediate_ShearModulus = __plugin_ShearModulus is not null ? new PluginPropertyObservable<double>(__plugin_ShearModulus, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>>)(__e => __e.ShearModulus)).Body, "ShearModulus", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).ShearModulus, false, true) : __val_ShearModulus; 
            // Poisson fills the third slot, and its default observable is built first, as for the
            // other two.
            var __val_Poisson = new PropertyObservable<double>(obj, "Poisson", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).Poisson, beforeChange: false); 
            // Lookup for Poisson, which makes three lookups in all for each call of this builder.
            var __plugin_Poisson = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "Poisson"); 
            // Example: after all three have emitted, say 0.05, 80 and 0.3, a change of Poisson to
            // 0.33 yields one tuple holding 0.05, 80 and 0.33 in that order.
            global::System.IObservable<double> __intermediate_Poisson = __plugin_Poisson is not null ? new PluginPropertyObservable<double>(__plugin_Poisson, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>>)(__e => __e.Poisson)).Body, "Poisson", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).Poisson, false, true) : __val_Poisson; 
            // The positions are StackingFaultEnergy, ShearModulus, Poisson; since all three are
            // double, reordering them would still compile but would silently swap the values.
            return
                __intermediate_StackingFaultEnergy.CombineLatest(
                    __intermediate_ShearModulus,
                    __intermediate_Poisson,
                    static (p1, p2, p3) => new PropertyValues<double, double, double>(p1, p2, p3)
                );
#pragma warning restore
        }

        /// <summary>
        /// Single-property interceptor for BoundaryAngle. The stream it returns carries bare double
        /// values, unlike the three-value interceptor above on the same view model type.
        /// </summary>
        [InterceptsLocation(1, """HTri32P6KyhyryDxnNzlS24gAABDcnlzdGFsRGVmZWN0c1Rvb2xWaWV3TW9kZWwuTW9kZWxzLmNz""")]
        internal static global::System.IObservable<double> __Intercept_WhenAnyValue_00001D78E2CC2D28(
            this global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_00001D78E2CC2D28(objectToMonitor);

        /// <summary>
        /// Builder for BoundaryAngle: one lookup, then either the plugin observable or the default,
        /// with no combining step.
        /// </summary>
        private static global::System.IObservable<double> __WhenAnyValue_00001D78E2CC2D28(
            global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel obj)
        {
#pragma warning disable
            // The lookup key is the literal "BoundaryAngle" together with obj's runtime type, so
            // the string must match the property read by the getter below.
            var __plugin_BoundaryAngle = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "BoundaryAngle"); 
            // BoundaryAngle is observed by itself, separately from the three-value group above, so
            // its changes do not re-emit the energy, modulus and Poisson tuple.
            return __plugin_BoundaryAngle is not null ? new PluginPropertyObservable<double>(__plugin_BoundaryAngle, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel, double>>)(__e => __e.BoundaryAngle)).Body, "BoundaryAngle", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).BoundaryAngle, false, false) : new PropertyObservable<double>(obj, "BoundaryAngle", static __o => ((global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsToolViewModel)__o).BoundaryAngle, beforeChange: false); 
#pragma warning restore
        }

        /// <summary>
        /// Interceptor for SelectedWorkCell on CrystallographyToolViewModel. The stream's element
        /// type, SimulatorWorkCell, comes from the DiffractionSimulator namespace rather than the
        /// Crystallography one.
        /// </summary>
        [InterceptsLocation(1, """8JZqSvggr+DSiUkmXJjBuysOAABDcnlzdGFsbG9ncmFwaHlUb29sVmlld01vZGVsLkFjdGl2ZVdvcmsuY3M=""")]
        internal static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell> __Intercept_WhenAnyValue_0000268F86DF7533(
            this global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_0000268F86DF7533(objectToMonitor);

        /// <summary>
        /// Builder for SelectedWorkCell in the single-property shape: the lookup comes first, and
        /// the default PropertyObservable is made only when no plugin is found.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell> __WhenAnyValue_0000268F86DF7533(
            global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel obj)
        {
#pragma warning disable
            // Lookup keyed by "SelectedWorkCell" and the runtime type of obj.
            var __plugin_SelectedWorkCell = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedWorkCell"); 
            // The plugin path passes false, false as its trailing flags, like the other
            // single-property builders here, and the default path passes beforeChange: false.
            return __plugin_SelectedWorkCell is not null ? new PluginPropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>(__plugin_SelectedWorkCell, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel, global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>>)(__e => __e.SelectedWorkCell)).Body, "SelectedWorkCell", static __o => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel)__o).SelectedWorkCell, false, false) : new PropertyObservable<global::Brivirel.ViewModels.Tools.DiffractionSimulator.SimulatorWorkCell>(obj, "SelectedWorkCell", static __o => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel)__o).SelectedWorkCell, beforeChange: false); 
#pragma warning restore
        }

        /// <summary>
        /// One interceptor serves three call sites in different source files because they all watch
        /// SelectedPreset on the same type with the same signature.
        /// </summary>
        [InterceptsLocation(1, """CpExZE2r3LVkKve7Ze+K+XknAABDcnlzdGFsbG9ncmFwaHlUb29sVmlld01vZGVsLmNz""")]
        [InterceptsLocation(1, """DaDCbkP7cLHc9TtNRM48bzgIAABDcnlzdGFsbG9ncmFwaHlUb29sVmlld01vZGVsLlByZXNldENob2ljZXMuY3M=""")]
        [InterceptsLocation(1, """XqVmmqeUEVg0LhVoanasGa4KAABDcnlzdGFsbG9ncmFwaHlUb29sVmlld01vZGVsLlNlbGVjdGlvbi5jcw==""")]
        internal static global::System.IObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset> __Intercept_WhenAnyValue_000026904DA8DA65(
            this global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel objectToMonitor,
            global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel, global::Brivirel.Business.Crystals.Presets.CrystalPreset>> property1,
            [global::System.Runtime.CompilerServices.CallerArgumentExpression("property1")] string property1Expression = "",
            [global::System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "",
            [global::System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0)
        => __WhenAnyValue_000026904DA8DA65(objectToMonitor);

        /// <summary>
        /// Builder for SelectedPreset, reached from all three call sites listed on its interceptor.
        /// It takes only the object, so those sites differ only in the instance they pass.
        /// </summary>
        private static global::System.IObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset> __WhenAnyValue_000026904DA8DA65(
            global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel obj)
        {
#pragma warning disable
            // Lookup keyed by "SelectedPreset" and obj's runtime type, so two instances of
            // different runtime types can get different plugins at the same call site.
            var __plugin_SelectedPreset = ObservationAffinityChecker.FindHigherAffinityPlugin(obj.GetType(), "SelectedPreset"); 
            // Every call site creates its own observable and lookup; subscribers at the three
            // sites do not share a stream.
            return __plugin_SelectedPreset is not null ? new PluginPropertyObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset>(__plugin_SelectedPreset, (object)obj, ((global::System.Linq.Expressions.Expression<global::System.Func<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel, global::Brivirel.Business.Crystals.Presets.CrystalPreset>>)(__e => __e.SelectedPreset)).Body, "SelectedPreset", static __o => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel)__o).SelectedPreset, false, false) : new PropertyObservable<global::Brivirel.Business.Crystals.Presets.CrystalPreset>(obj, "SelectedPreset", static __o => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyToolViewModel)__o).SelectedPreset, beforeChange: false); 
#pragma warning restore
        }
    }
}
