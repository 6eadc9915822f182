using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using BaseLibrary;

namespace Brivirel.ViewModels.Tools.Selection
{
	/// <summary>
	/// The production <see cref="ISelectionLoadFactory">ISelectionLoadFactory</see>: constructs the debounce harness directly, over the given scheduler, the page's own marshal and the confirm/revert closures handed in.
	/// </summary>
	public sealed class SelectionLoadFactory : ISelectionLoadFactory
	{
		/// <inheritdoc />
		public ISelectionLoad Create( IScheduler scheduler, IUIThreadServices ui, Func<Task<bool>> confirmReplace, Action revert, IObserver<Exception> faults )
		{
			// No caching: each call gives a new harness with its own quiet, confirm and latest
			// state.
			return new SelectionLoad( scheduler, ui, confirmReplace, revert, faults );
		}
	}
}
