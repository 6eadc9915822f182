using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Tools;

/// <summary>
/// Lets a tool read and write the active work's text without depending on the host that owns it.
/// </summary>
public interface IActiveWorkInscriptionHost
{
    string ReadActiveInscription();

    /// <summary>
    /// Resolves to false when the write did not happen; callers must check the result rather than
    /// assume success.
    /// </summary>
    Task<bool> WriteToActiveWorkAsync(string inscription);

    /// <summary>
    /// Текущий текст активной работы без вычисления читабельности (например, при буферизации отступов inscription-массива).
    /// </summary>
    public string PeekActiveInscription() => ReadActiveInscription();

    System.IObservable<bool> CanWriteChanges { get; }
    System.IObservable<bool> HasWorkChanges { get; }
    bool CanWriteNow { get; }
    /// <summary>
    /// By default the stream never emits or completes, so a host that does not override it never
    /// notifies subscribers.
    /// </summary>
    public System.IObservable<Unit> InscriptionChanges => Observable.Never<Unit>();
}
