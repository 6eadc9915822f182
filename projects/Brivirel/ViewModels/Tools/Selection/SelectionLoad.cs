using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;

namespace Brivirel.ViewModels.Tools.Selection
{
	/// <summary>
	/// The debounced-load harness. Opening a reference or file is browsing, and browsing must not discard the loaded thing unasked:
	/// the load fires only once the selection has stopped changing for <see cref="Delay"/>; quiet writes (see <see cref="Quietly"/>) are ignored.
	/// Arrow-key browsing bounces through several files; only the last settles; the replace dialog fires once on it.
	/// <para>
	/// The channel variation is data (<c>isSettled</c> — "the loaded thing IS this selection"; <c>applyAsync</c> — the load itself), never an override.
	/// Each page wires one watch per selecting control.
	/// </para>
	/// A newer settle supersedes an older one: whichever confirmed load applies, it applies the latest channel; a settle that returns to the loaded thing fires nothing.
	/// </summary>
	public sealed class SelectionLoad : ISelectionLoad
	{
		/// <summary>
		/// The bounded delay (250 ms) — above a browsing/arrow-key event cadence and hardly noticeable.
		/// </summary>
		public static readonly TimeSpan DefaultDelay = TimeSpan.FromMilliseconds( 250 );

		private readonly IScheduler scheduler;
		private readonly IUIThreadServices ui;
		private readonly Func<Task<bool>> confirmReplace;
		private readonly Action revert;
		private readonly IObserver<Exception> faults;
		private readonly CompositeDisposable watches = new();

		/// <summary>
		/// A counter, not a bool, so nested Quietly calls keep the flag raised until the outermost
		/// one ends.
		/// </summary>
		private int quiet;
		/// <summary>
		/// 1 while a confirm dialog is open, 0 otherwise; it is set and cleared with interlocked or
		/// volatile writes, so only one dialog shows at a time.
		/// </summary>
		private int confirming;
		/// <summary>
		/// The most recent channel to settle or load-now; whichever confirm succeeds applies this
		/// channel, not necessarily its own.
		/// </summary>
		private Channel? latest;

		/// <param name="scheduler">The debounce clock (tests use a TestScheduler and advance virtual time).</param>
		/// <param name="ui">The page's own marshal — the revert hops through it.</param>
		/// <param name="confirmReplace">Called when a load must actually be applied (the selection is not settled); true (yes) loads the latest selection, false (no) reverts the picker (after a debounced load) and loads nothing.</param>
		/// <param name="revert">Puts the channel's picker back; marshalled onto <paramref name="ui"/>.</param>
		/// <param name="faults">The page's fault subject; debounced load exceptions are routed here (nothing awaits them).</param>
		public SelectionLoad( IScheduler scheduler, IUIThreadServices ui, Func<Task<bool>> confirmReplace, Action revert, IObserver<Exception> faults )
		{
			ArgumentNullException.ThrowIfNull( scheduler );
			ArgumentNullException.ThrowIfNull( ui );
			ArgumentNullException.ThrowIfNull( confirmReplace );
			ArgumentNullException.ThrowIfNull( revert );
			ArgumentNullException.ThrowIfNull( faults );

			this.scheduler = scheduler;
			this.ui = ui;
			this.confirmReplace = confirmReplace;
			this.revert = revert;
			this.faults = faults;
		}

		/// <inheritdoc />
		public TimeSpan Delay
		{
			get { return DefaultDelay; }
		}

		/// <inheritdoc />
		public bool IsQuiet
		{
			get { return Volatile.Read( ref quiet ) != 0; }
		}

		/// <summary>
		/// Runs <paramref name="write"/> with the quiet flag raised; the flag is lowered again even when the write throws.
		/// </summary>
		public void Quietly( Action write )
		{
			ArgumentNullException.ThrowIfNull( write );

			// The flag is read through Volatile but changed here with plain ++/--, so Quietly is
			// meant for a single thread, the one doing the writes.
			quiet++;
			try
			{
				write();
			}
			finally
			{
				quiet--;
			}
		}

		/// <inheritdoc />
		public IDisposable Watch<T>( IObservable<T> choices, Func<bool> isSettled, Func<Task> applyAsync ) where T : class
		{
			ArgumentNullException.ThrowIfNull( choices );
			ArgumentNullException.ThrowIfNull( isSettled );
			ArgumentNullException.ThrowIfNull( applyAsync );

			var channel = new Channel( isSettled, applyAsync );

			// The current value is skipped; from the first real choice on: drop nulls and quiet writes, throttle, then load, switching to the newest.
			IDisposable subscription = Observable.Switch( choices
				.Skip( 1 )
				.Where( c => c is not null && !IsQuiet )
				.Throttle( Delay, scheduler )
				.Select( _ => Observable.FromAsync( () => LoadAsync( channel ) ) ) )
				.Subscribe();

			// Kept twice: the caller may drop one watch early, and Dispose ends all remaining
			// ones.
			watches.Add( subscription );
			return subscription;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			watches.Dispose();
		}

		/// <summary>
		/// The load without the delay: marks it as the latest, asks the shared confirm (unless one is already showing) and, on yes, applies the latest.
		/// </summary>
		public async Task LoadNowAsync( Func<Task> applyAsync )
		{
			ArgumentNullException.ThrowIfNull( applyAsync );

			// Its channel is never settled, so a pending confirm applies this load even when it
			// was opened by a debounced one.
			Volatile.Write( ref latest, new Channel( () => false, applyAsync ) );

			// While another confirm is open this call returns at once; that dialog's yes applies
			// the channel set just above.
			if ( Interlocked.CompareExchange( ref confirming, 1, 0 ) != 0 )
				return;

			bool answered;
			try
			{
				answered = await confirmReplace().ConfigureAwait( false );
			}
			finally
			{
				// The flag clears even if the dialog throws; the exception then reaches the
				// caller, since load-now is awaited.
				Volatile.Write( ref confirming, 0 );
			}

			// A no here reverts nothing, unlike the debounced path, because load-now has no picker
			// to put back.
			if ( answered )
			{
				Channel? applying = Volatile.Read( ref latest );
				if ( applying is not null )
					await applying.ApplyAsync().ConfigureAwait( false );
			}
		}

		private async Task LoadAsync( Channel channel )
		{
			try
			{
				// Recorded before the settled check, so a settle back to the loaded thing still
				// replaces an older pending channel; a yes then applies nothing.
				Volatile.Write( ref latest, channel );

				// The loaded thing IS the selection the user settled on — nothing to ask, nothing to load.
				if ( channel.IsSettled() )
					return;

				// One open dialog at a time: a second settled selection while the first dialog is showing supersedes the first's load, on yes (or loads nothing, on the first's no).
				if ( Interlocked.CompareExchange( ref confirming, 1, 0 ) != 0 )
					return;

				bool answered;
				try
				{
					answered = await confirmReplace().ConfigureAwait( false );
				}
				finally
				{
					Volatile.Write( ref confirming, 0 );
				}

				if ( !answered )
				{
					// The revert runs on the UI thread because the code after
					// ConfigureAwait(false) may be on any thread.
					await ui.RunOnUIThreadAsync( revert ).ConfigureAwait( false );
					return;
				}

				Channel? applying = Volatile.Read( ref latest );
				if ( applying is not null )
					await applying.ApplyAsync().ConfigureAwait( false );
			}
			catch ( Exception ex )
			{
				// Nothing awaits the debounced load — route every fault to the page.
				faults.OnNext( ex );
			}
		}

		/// <summary>
		/// Pairs the settle test with the load for one watch, so the harness never knows the
		/// selection's type.
		/// </summary>
		private sealed record Channel( Func<bool> IsSettled, Func<Task> ApplyAsync );
	}
}
