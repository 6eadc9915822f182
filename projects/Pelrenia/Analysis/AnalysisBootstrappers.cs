/*
 * Constructing this class registers eight analysis services as singletons in the shared
 * ConstantContainer, one implementation per interface, so code that resolves these interfaces
 * later receives these implementations.
 */
using static BaseLibrary.DependencyInjection.Locator;

namespace Pelrenia.Analysis;

public sealed class AnalysisBootstrappers {
    public AnalysisBootstrappers() {
        // Each call passes a factory lambda rather than a ready instance, which leaves it to the
        // container to decide when the service object is created.
        ConstantContainer.TryRegisterSingleton<IResidualAnalyzer>(() => new ResidualAnalysisService());
        ConstantContainer.TryRegisterSingleton<IPlausibilityChecker>(() => new PlausibilityChecker());
        ConstantContainer.TryRegisterSingleton<IEsdCorrection>(() => new SerialCorrelationEsdFactor());
        ConstantContainer.TryRegisterSingleton<IModelComparer>(() => new HamiltonTest());
        ConstantContainer.TryRegisterSingleton<IModelGainLocator>(() => new ModelGainLocator());
        ConstantContainer.TryRegisterSingleton<IPhaseResidualDiagnostics>(() => new PhaseResidualDiagnostics());
        ConstantContainer.TryRegisterSingleton<IDeclaredPhaseStore>(() => new DeclaredPhaseFileStore());
        ConstantContainer.TryRegisterSingleton<IStartingPointSpreadAnalyzer>(() => new StartingPointSpreadAnalyzer());
    }
}
