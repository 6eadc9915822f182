using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Abstração da UI/serviços usada pela ferramenta de picos.</summary>
public interface IPeakDetectionToolHost : IProcessingToolHost
{
    /// <summary>
    /// Started fire-and-forget by the tool view models, so failures must be handled inside the
    /// host.
    /// </summary>
    Task RunAsync();

    Task StepAsync();

    void Cancel();

    /// <summary>
    /// Drives both running and stepping; true means a new run may start while idle.
    /// </summary>
    IObservable<bool> CanRun { get; }

    void DeletePeaks(IReadOnlyList<PeakListItemViewModel> peaks);

    /// <summary>
    /// Gated by CanCopyInscription below.
    /// </summary>
    Task CopyInscriptionAsync();

    IObservable<bool> CanCopyInscription { get; }

    /// <summary>Verdadeiro quando o modelo tem perfil e os picos restantes foram lidos da
    /// tabela para <c>DiffractogramViewModel.Peaks</c>. Falso quando o modelo está vazio ou
    /// as linhas atuais ilegíveis.</summary>
    Task<bool> ApplyPeaksToModelAsync() => Task.FromResult(false);
}
