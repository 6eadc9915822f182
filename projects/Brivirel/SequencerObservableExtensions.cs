using ReactiveUI.Primitives;
using ReactiveUI.Primitives.Concurrency;

namespace Brivirel;

/// <summary>
/// RxSchedulers hands out ReactiveUI.Primitives sequencers, where the view models, written with
/// System.Reactive operators, observe on schedulers: this lets them observe on a sequencer.
/// Declared in the root namespace, so every Brivirel.* file finds it before System.Reactive's ObserveOn.
/// </summary>
public static class SequencerObservableExtensions
{
    public static IObservable<T> ObserveOn<T>(this IObservable<T> source, ISequencer sequencer) =>
        LinqExtensions.ObserveOn(source, sequencer);
}
