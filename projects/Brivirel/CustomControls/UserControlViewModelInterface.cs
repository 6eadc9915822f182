/*
 * Binds the control to the page view model in its DataContext, gives that view model a callback
 * for view interactions, and passes visual-tree attach and detach on as appear and disappear
 * calls.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Brivirel.ViewModels.Base;
using System.Threading.Tasks;

namespace Brivirel.CustomControls
{
	public class UserControlViewModelInterface <T> : UserControl where T : ViewModelPageViewInterface
	{
		protected T vm;

		public UserControlViewModelInterface()
		{
			Initialized += delegate { ViewInitialized(); };
			DataContextChanged += delegate { ViewInitialized(); };
			AttachedToVisualTree += delegate { ViewAppeared(); };
			DetachedFromVisualTree += delegate { ViewDisappeared(); };
		}

		private void ViewInitialized() 
		{
			if (DataContext == null) return;
			if (DataContext is not ViewModelPageViewInterface) return; //This is a MainViewModel not associated with the view

			// Initialized and DataContextChanged both land here, so an unchanged context is bound
			// only once.
			if (vm != null && (object)vm == DataContext) return; //This was already initialized

			// Throws if the context is a page view model but not a T.
			vm = (T)DataContext;

			vm?.SetViewInteractionInvoke(InteractionInvoke);

			AssociatedVM();
		}

		protected virtual void AssociatedVM() { }

		protected virtual void ViewAppeared()
		{
			vm?.ViewAppeared();
		}

		protected virtual void ViewDisappeared()
		{
			vm?.ViewDisappeared();
		}

		/// <summary>
		/// By default every interaction returns null.
		/// </summary>
		protected virtual async Task<object> InteractionInvoke(char type, object parameters) { return null; }
	}
}
