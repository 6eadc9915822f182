using ReactiveUI;
using System.ComponentModel;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Root of every view model: a ReactiveObject, so the ReactiveUI generator fills the [Reactive]
    /// properties of its subclasses, and the type the ViewLocator templates.
    /// </summary>
    public class ViewModelBase : ReactiveObject
    {
        /// <summary>
        /// True when a view model that reports errors (INotifyDataErrorInfo) holds any.
        /// </summary>
        public bool HasErrors => this is INotifyDataErrorInfo info && info.GetErrors(null).GetEnumerator().MoveNext();
    }
}
