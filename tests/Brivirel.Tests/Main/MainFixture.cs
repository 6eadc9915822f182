using ReactiveUI.Builder;
using ReactiveUI.Primitives.Concurrency;

namespace Brivirel.Tests.Main;

/// <summary>
/// ReactiveUI built once as App builds it, with the test's own thread standing as the UI thread.
/// </summary>
public sealed class MainFixture
{
    private static readonly Lazy<bool> Built = new(() =>
    {
        try
        {
            RxAppBuilder.CreateReactiveUIBuilder().WithMainThreadScheduler(ImmediateSequencer.Instance).WithCoreServices().BuildApp();
        }
        catch (InvalidOperationException)
        {
            // Another fixture of the run built it first.
        }
        return true;
    });

    public MainFixture() => _ = Built.Value;
}
