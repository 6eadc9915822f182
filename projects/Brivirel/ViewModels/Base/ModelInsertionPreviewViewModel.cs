using System.Reactive.Linq;
using System.Threading.Tasks;

using BaseLibrary.DependencyInjection;

using Brivirel.Models.Basic;

using Pelrenia.Basic;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// What the model insertion preview window offers besides its generated model: a
/// way back to the options panel, and a way to generate again — either the same
/// request, or a fresh baseline for the same material.
/// </summary>
/// <param name="Options">The options panel this window answered for; shown again when a different model is wanted.</param>
/// <param name="Regenerate">Generates a replacement request for this window, or null when the request in hand is to be shown again unchanged.</param>
public sealed record ModelInsertionPreviewOptions(ViewModelBase Options,
                                                  Func<Task<ModelInsertionRequest>>? Regenerate);

/// <summary>
/// Resolution and reactive queries for what can be inserted into the selected
/// work. The queries are deferred, so they reflect the host yielded at each
/// subscription rather than the one present when a view model was constructed.
/// </summary>
public static class ModelInsertionHostAccess {
    /// <summary>
    /// The given host, or the registry's one.
    /// </summary>
    /// <param name="given">The constructor-supplied host, which wins when present.</param>
    /// <returns>The host to use.</returns>
    public static IModelInsertionHost Resolve(IModelInsertionHost? given) =>
        given ?? Locator.ConstantContainer.Resolve<IModelInsertionHost>();

    /// <summary>
    /// Whether insertion is possible right now, re-evaluated against whatever host
    /// <paramref name="host"/> yields at each subscription.
    /// </summary>
    /// <param name="host">Yields the host whose current answer to report.</param>
    /// <returns>A signal reporting the host's current answer on each subscription.</returns>
    public static IObservable<bool> CanInsert(Func<IModelInsertionHost?> host) =>
        Observable.Defer(() => host()?.CanInsertChanges ?? Observable.Return(false));

    /// <summary>
    /// The reason insertion is blocked, re-evaluated against whatever host
    /// <paramref name="host"/> yields at each subscription.
    /// </summary>
    /// <param name="host">Yields the host whose current answer to report.</param>
    /// <returns>A signal reporting the host's current answer on each subscription.</returns>
    public static IObservable<string> BlockedReason(Func<IModelInsertionHost?> host) =>
        Observable.Defer(() => host()?.BlockedReasonChanges ?? Observable.Return("Open or create a work first."));
}
