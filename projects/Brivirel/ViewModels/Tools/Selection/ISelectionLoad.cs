/*
 * Contract for a disposable selection loader with a delay. It can watch a stream of choices,
 * suppress reactions while writing quietly, or load at once through an async apply.
 */
namespace Brivirel.ViewModels.Tools.Selection;

using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using BaseLibrary;

public interface ISelectionLoad : IDisposable
{
    TimeSpan Delay { get; }

    bool IsQuiet { get; }

    void Quietly(Action write);

    IDisposable Watch<T>(IObservable<T> choices, Func<bool> isSettled, Func<Task> applyAsync)
        where T : class;

    Task LoadNowAsync(Func<Task> applyAsync);
}
