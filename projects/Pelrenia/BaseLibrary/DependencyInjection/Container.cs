/*
 * Keeps a thread-safe map from a service type plus an optional contract name to a function that
 * produces the instance; the Register methods fill it and Resolve looks the key up and calls that
 * function. Constants and value singletons capture one object, the lazy forms wrap the factory so
 * it runs once on the first resolve, and Register calls its factory on every resolve. A later
 * registration under the same key replaces the earlier one, except TryRegisterSingleton, which
 * keeps an existing entry and returns false.
 */
namespace BaseLibrary.DependencyInjection;

/// <inheritdoc cref="IContainer"/>
public class Container : IContainer
{
    /// <summary>
    /// A null contract is stored as the empty string, so null and "" name the same registration.
    /// </summary>
    private readonly Dictionary<(Type, string), Func<object?>> registrations = new();
    private readonly Lock gate = new();

    public void RegisterConstant<TService>(TService value, string? contract = null) => Set<TService>(() => value, contract);

    public void RegisterSingleton<TService>(TService value, string? contract = null) => Set<TService>(() => value, contract);

    public void RegisterSingleton<TService>(Func<TService> factory, string? contract = null) => Set<TService>(Lazy(factory), contract);

    public void RegisterLazySingleton<TService>(Func<TService> factory, string? contract = null) => Set<TService>(Lazy(factory), contract);

    public void RegisterLazySingleton<TService, TImplementation>(string? contract = null) where TImplementation : TService, new()
        => Set<TService>(Lazy<TService>(() => new TImplementation()), contract);

    public void Register<TService>(Func<TService> factory, string? contract = null) => Set<TService>(() => factory(), contract);

    public bool TryRegisterSingleton<TService>(Func<TService> factory, string? contract = null)
    {
        lock (gate)
            return registrations.TryAdd((typeof(TService), contract ?? string.Empty), Lazy(factory));
    }

    /// <summary>
    /// Returns default when nothing is registered for the key, or when the produced object is not a
    /// TService, a null value included.
    /// </summary>
    public TService? Resolve<TService>(string? contract = null)
    {
        Func<object?>? create;
        lock (gate)
            registrations.TryGetValue((typeof(TService), contract ?? string.Empty), out create);
        // Run outside the lock: a factory may resolve other services.
        return create?.Invoke() is TService service ? service : default;
    }

    private void Set<TService>(Func<object?> create, string? contract)
    {
        lock (gate)
            registrations[(typeof(TService), contract ?? string.Empty)] = create;
    }

    /// <summary>A function that runs the factory once, on its first call, and then returns that instance.</summary>
    private static Func<object?> Lazy<TService>(Func<TService> factory)
    {
        var lazy = new Lazy<TService>(factory, LazyThreadSafetyMode.ExecutionAndPublication);
        return () => lazy.Value;
    }
}
