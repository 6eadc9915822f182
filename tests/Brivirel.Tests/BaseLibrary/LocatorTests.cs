/*
 * Covers the dependency container. Constants registered under a name are kept apart from unnamed
 * ones, a plain factory runs on every resolve, a singleton factory runs once on the first resolve,
 * and TryRegisterSingleton leaves an existing registration in place.
 */
using BaseLibrary.DependencyInjection;

namespace Brivirel.Tests.BaseLibrary;

public class LocatorTests
{
    private interface IService { }
    private sealed class Service : IService { }

    [Fact]
    public void NamedAndUnnamedRegistrationsAreSeparate()
    {
        var container = new Container();
        // Resolving a type with nothing registered gives null rather than throwing.
        Assert.Null(container.Resolve<IService>());
        IService transparency = new Service(), theme = new Service();
        container.RegisterConstant(transparency, "transparency");
        container.RegisterConstant(theme, "theme");
        // Constants registered under a name do not answer an unnamed resolve.
        Assert.Null(container.Resolve<IService>());
        Assert.Same(transparency, container.Resolve<IService>("transparency"));
        Assert.Same(theme, container.Resolve<IService>("theme"));
        IService replaced = new Service();
        // Registering again under a name that is already used replaces the earlier constant.
        container.RegisterConstant(replaced, "theme");
        Assert.Same(replaced, container.Resolve<IService>("theme"));
    }

    [Fact]
    public void FactoriesRunPerResolveOrOnceLazily()
    {
        var container = new Container();
        int built = 0;
        container.Register<IService>(() => { built++; return new Service(); });
        Assert.NotSame(container.Resolve<IService>(), container.Resolve<IService>());
        Assert.Equal(2, built);

        container = new Container();
        built = 0;
        container.RegisterSingleton<IService>(() => { built++; return new Service(); });
        // The singleton factory has not run at registration. It runs on the first resolve, and
        // later resolves return that same instance.
        Assert.Equal(0, built);
        Assert.Same(container.Resolve<IService>(), container.Resolve<IService>());
        Assert.Equal(1, built);

        container.RegisterLazySingleton<IService, Service>();
        Assert.IsType<Service>(container.Resolve<IService>());
        // IService is already registered, so TryRegisterSingleton returns false and its factory,
        // which would throw, never runs.
        Assert.False(container.TryRegisterSingleton<IService>(() => throw new InvalidOperationException()));
        Assert.IsType<Service>(container.Resolve<IService>());
    }
}
