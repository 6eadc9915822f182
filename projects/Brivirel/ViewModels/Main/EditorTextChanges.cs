using System.Reactive;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The text changes of the visible editor, whichever control is mounted.
/// </summary>
internal static class EditorTextChanges
{
    /// <summary>
    /// Follows the panels in <paramref name="created"/>, switching to the text
    /// changes of the latest one. Each mounted panel signals once at once,
    /// except a first panel that <paramref name="bornAtSubscribe"/> reports as
    /// already mounted when the subscription starts.
    /// </summary>
    public static IObservable<Unit> Of<TPanel>(
        IObservable<TPanel> created,
        Func<bool> bornAtSubscribe,
        Func<TPanel, IObservable<Unit>> textChanges)
    {
        ArgumentNullException.ThrowIfNull(created);
        ArgumentNullException.ThrowIfNull(bornAtSubscribe);
        ArgumentNullException.ThrowIfNull(textChanges);

        // Defer evaluates bornAtSubscribe for each subscriber at the moment it subscribes, not
        // when Of is called.
        return Observable.Defer(() =>
        {
            bool alreadyBorn = bornAtSubscribe();

            // Only the first panel may skip the initial signal, because only it can already exist
            // at subscription time.
            return Observable.Switch(created.Select((panel, order) =>
                order == 0 && alreadyBorn
                    ? textChanges(panel)
                    : textChanges(panel).StartWith(Unit.Default)));
        });
    }
}
