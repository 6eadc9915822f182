namespace BaseLibrary.DependencyInjection;

/// <summary>
/// The application's service container.
/// </summary>
public static class Locator
{
    public static IContainer ConstantContainer { get; } = new Container();
}
