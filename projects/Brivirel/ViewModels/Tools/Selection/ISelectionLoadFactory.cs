/*
 * Builds an ISelectionLoad from a scheduler, UI thread services, a replace confirmation, a revert
 * action and an observer for faults.
 */
namespace Brivirel.ViewModels.Tools.Selection;

using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using BaseLibrary;

public interface ISelectionLoadFactory
{
    ISelectionLoad Create(IScheduler scheduler, IUIThreadServices ui, Func<Task<bool>> confirmReplace,
        Action revert, IObserver<Exception> faults);
}
