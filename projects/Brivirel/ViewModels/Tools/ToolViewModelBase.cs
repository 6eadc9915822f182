using System;
using System.Reactive.Linq;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Tools
{
	/// <summary>
	/// One Tools sub-tab (Diffractometer, Crystallography, …). A member of the app's one composed
	/// <see cref="ToolsViewModel">ToolsViewModel</see>, not a top-level page: it raises its own faults,
	/// which the composing Tools page relays to the host.
	/// </summary>
	public abstract class ToolViewModelBase : ViewModelBase
	{
		/// <summary>
		/// The sub-tab title (shown on the tab strip).
		/// </summary>
		public abstract string Title
		{
			// Subclasses must supply a title; the page has no default.
			get;
		}

		/// <summary>
		/// Command/dialog faults — the composing Tools page relays them to its command exception handler.
		/// </summary>
		public virtual IObservable<Exception> Faults
		{
			// The default stream never emits, so tools without faults need no override and the
			// page's subscription stays inert.
			get { return Observable.Empty<Exception>(); }
		}

		/// <summary>
		/// The localization file folder (handed in by the host).
		/// </summary>
		public virtual void SetSettingsFolder(string folder)
		{
		}

		/// <summary>
		/// The diffractometer files folder (handed in by the host).
		/// </summary>
		public virtual void SetDiffractometersFolder(string? folder)
		{
		}

		/// <summary>
		/// The app state (handed in by the host).
		/// </summary>
		public virtual void SetAppState(IAppState? state)
		{
		}

		/// <summary>
		/// True while this sub-tab is the one shown. Switching off lets the page pause its background work; switching back resumes it.
		/// </summary>
		public virtual void SetShown(bool shown)
		{
		}

		/// <summary>
		/// App closing.
		/// </summary>
		public virtual void Closing()
		{
		}
	}
}
