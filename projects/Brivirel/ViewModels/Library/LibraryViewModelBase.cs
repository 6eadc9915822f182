using Brivirel.ViewModels.Base;
using Brivirel.Models.HubWorks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;

namespace Brivirel.ViewModels.Library;
/// <summary>
/// This class based Library ViewModel retrieves the POOL from the session variables in the ViewModelPageBase
/// class.
/// <see cref="IPoolCodeID"/> is embebbed in App View Model as standard var as well as a service.
/// It is an interface to inject but it also can be called from the session variables in this class.
/// </summary>
public class LibraryViewModelBase : ViewModelPageBase
{
  protected readonly IPoolCodeID PoolCodeID;

  public LibraryViewModelBase (
    IPoolCodeID? PoolCodeID = null,
    ElmeVex.IDialogService? dialog = null,
    SolteLin.IGOSNotification? notification = null,
    IExceptionServices? exceptionServices = null,
    EvroMex.ICopyTextClipboard? textClipboard = null)
    : base (dialog: dialog, notification: notification, exceptionServices: exceptionServices, textClipboard: textClipboard)
  {
    // With no pool passed in, the one registered at startup is used, so all library VMs share it.
    this.PoolCodeID = PoolCodeID ?? Locator.ConstantContainer.Resolve<IPoolCodeID> ();
  }

  /// <summary>
  /// This exposes the same instance the VM uses, not a copy.
  /// </summary>
  public IPoolCodeID GetPoolCodeID () => PoolCodeID;
}
