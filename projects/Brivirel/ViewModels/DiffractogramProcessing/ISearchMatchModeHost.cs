using System;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Host dos modos da sessão de busca/identificação.</summary>
public interface ISearchMatchModeHost
{
    /// <summary>
    /// Writes the inscription used by the search/match session.
    /// </summary>
    Task WritePelreniaInscriptionAsync();

    /// <summary>
    /// True while an operation is in progress; modes use it to block overlapping work.
    /// </summary>
    IObservable<bool> IsBusy { get; }

    /// <summary>Detecta os picos usados como candidatos da busca. Falso se nada for detectado.</summary>
    Task<bool> DetectPeaksForSearchMatchAsync();

    /// <summary>Verdadeiro quando as mudanças foram aplicadas ao modelo; falso se o usuário
    /// cancelou a confirmação.</summary>
    Task<bool> ApplyToModelAsync() => Task.FromResult(false);
}
