namespace BaseLibrary.DependencyInjection;

/// <summary>
/// A service container. Each service type may hold several registrations, one per contract name
/// (null is the unnamed one); registering again under the same type and contract replaces the
/// earlier registration.
/// </summary>
public interface IContainer
{
    /// <summary>The given instance is returned on every resolve.</summary>
    void RegisterConstant<TService>(TService value, string? contract = null);
    /// <summary>The given instance is returned on every resolve.</summary>
    void RegisterSingleton<TService>(TService value, string? contract = null);
    /// <summary>The factory runs on the first resolve; its instance is then kept.</summary>
    void RegisterSingleton<TService>(Func<TService> factory, string? contract = null);
    /// <summary>The factory runs on the first resolve; its instance is then kept.</summary>
    void RegisterLazySingleton<TService>(Func<TService> factory, string? contract = null);
    /// <summary>A new TImplementation is built on the first resolve and then kept.</summary>
    void RegisterLazySingleton<TService, TImplementation>(string? contract = null) where TImplementation : TService, new();
    /// <summary>The factory runs on every resolve.</summary>
    void Register<TService>(Func<TService> factory, string? contract = null);
    /// <summary>
    /// As <see cref="RegisterLazySingleton{TService}(Func{TService}, string?)"/>, but only when the
    /// type has no registration under the contract yet; false when one was already there.
    /// </summary>
    bool TryRegisterSingleton<TService>(Func<TService> factory, string? contract = null);
    /// <summary>The registered service, or default (null) when there is none.</summary>
    TService? Resolve<TService>(string? contract = null);
}
