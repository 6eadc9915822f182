using ReactiveUI.Builder;

[assembly: AssemblyFixture(typeof(Brivirel.Tests.Library.ReactiveUIFixture))]

namespace Brivirel.Tests.Library;

/// <summary>ReactiveUI's core services (property observation for WhenAnyValue), built once for the test run as App does at start.</summary>
public sealed class ReactiveUIFixture
{
    public ReactiveUIFixture() => RxAppBuilder.CreateReactiveUIBuilder().WithCoreServices().BuildApp();
}
