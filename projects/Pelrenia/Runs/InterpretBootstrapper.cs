using Pelrenia.Analysis;
using Pelrenia.Objects;
using static BaseLibrary.DependencyInjection.Locator;

namespace Pelrenia.Runs;

/// <summary>
/// Registers what the engine's runs (Interpret, Telchar) read from the container: the text services
/// Telchar edits the inscription with and the analysis services (Telchar's starting-point spread, the
/// run history's gains). TryRegisterSingleton keeps a registration already present.
/// </summary>
public sealed class InterpretBootstrapper {
    public InterpretBootstrapper() {
        ConstantContainer.TryRegisterSingleton<IPelreniaTextServices>(() => new PelreniaTextServices());
        new AnalysisBootstrappers();
    }
}
