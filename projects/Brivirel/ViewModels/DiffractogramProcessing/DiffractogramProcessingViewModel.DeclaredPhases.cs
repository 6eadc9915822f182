using System.Collections.Generic;
using System.Threading.Tasks;
using BaseLibrary.DependencyInjection;
using global::Pelrenia.Analysis;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
{
    /// <summary>Shows a run's message on the page's status line.</summary>
    private void LogMessage(string message) => StatusText = message;

    /// <summary>
    /// Records the phases the model declares in the work's declared-phase store: merged with the ones
    /// already recorded when <paramref name="merge"/> (phases inserted into the model), else replacing them
    /// (the model was replaced).
    /// </summary>
    private Task RecordDeclaredPhasesAsync(string work, IReadOnlyList<DeclaredPhase> declared, bool merge = false)
    {
        if (string.IsNullOrWhiteSpace(work))
            return Task.CompletedTask;
        IDeclaredPhaseStore store = Locator.ConstantContainer.Resolve<IDeclaredPhaseStore>() ?? new DeclaredPhaseFileStore();
        return Task.Run(() =>
        {
            if (merge) store.Upsert(work, declared);
            else store.Write(work, declared);
        });
    }
}
