/*
 * Registers and resolves services across two containers. The BaseLibrary constant container is
 * checked first, and Splat's mutable locator gets any registration that the first container cannot
 * already resolve. The singleton methods build one instance immediately, while Register stores a
 * factory for Splat to call. Resolve falls back to Splat's current locator only when the first
 * container yields null.
 */
using Splat;
using System;

namespace ElmeVex
{
    public static class ContainersDIServices
    {
        #region Fields

        //containters
        private static BaseLibrary.DependencyInjection.IContainer containerTORREREN = BaseLibrary.DependencyInjection.Locator.ConstantContainer;
        private static IMutableDependencyResolver containerSplat = Splat.Locator.CurrentMutable;

        #endregion Fields

        //singleton
        public static void RegisterSingleton<TService, TImplementation>() where TImplementation : TService, new()
        {
            // Only the BaseLibrary container is consulted, so an existing Splat registration does
            // not stop this one.
            var presens = containerTORREREN.Resolve<TService>();
            if (presens is null)
            {
                var sin = new TImplementation();
                containerSplat.RegisterConstant(sin, typeof(TService));
            }
        }
        public static void RegisterSingleton<TService>(Func<TService> creator)
        {
            var presens = containerTORREREN.Resolve<TService>();
            if (presens is null)
            {
                // The creator runs once, and only when the type is absent, so every later Splat
                // lookup shares its result.
                var sin = creator();
                containerSplat.RegisterConstant(sin, typeof(TService));
            }
        }

        //transient
        public static void Register<TService>(Func<TService> creator)
        {
            // Unlike the singletons, the creator runs on each Splat resolution, so a creator that
            // builds new objects gives a fresh instance every time.
            var checkPresens = containerTORREREN.Resolve<TService>();
            if (checkPresens is null)
                containerSplat.Register(() => creator(), typeof(TService));
        }
    
    /// <summary>
    /// Generic resolve static mthod
    /// </summary>
    /// <typeparam name="TService">Type interface to resolve</typeparam>
    /// <returns>Registered type or null</returns>
    public static TService? Resolve<TService>()
        {
            var srvTORREREN = containerTORREREN.Resolve<TService>();
            // If a service is registered in both containers, the BaseLibrary one takes precedence.
            if (srvTORREREN is null)
                return Locator.Current.GetService<TService>();
            else
                return srvTORREREN;
        }
    }
}
