/*
 * Fills Locator.ConstantContainer with the library's services when the class is constructed. The
 * constructor runs three steps: service objects, business objects, then an empty view-model step.
 * Most entries are objects built right here and registered under their interface, so anything that
 * resolves that interface gets this exact instance. Only two entries are registered as lambdas,
 * and so are built by the container rather than here. This must run before any
 * LibraryViewModelBase is created without an IPoolCodeID, because that constructor then resolves
 * one from this container.
 */
using Pelrenia.Objects.Atoms;
using Brivirel.ViewModels.Crystals;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Crystals;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;

public class LibraryBootstrappers
{
  public LibraryBootstrappers ()
  {
    // Fixed order of registration. ViewModelLocator is the last step and registers nothing.
    ServiceLocator ();
    BusinessLocator ();
    ViewModelLocator ();
  }

  private void ServiceLocator ()
  {
    #region Singletons

    // This is the Naked Wyckoff services that will be used by the UnitCell class in Pelrenia library.
    // The ViewModels layer has the WyckoffServices that takes to account the weyckoff to show flag.
    // We need here to provide the symmetry services to UnitCell class.

    IWyckoffServices wyckoff = new WyckoffServices ();
    ICrystalSymmetrySource ViewModelWyckoffSource = new CrystalSymmetrySource ();
    ITrackedCrystalFactory trackedCrystalFactory = new CrystalToShowFactory (null, null);
    IWorkStorageService workStorageService = new Brivirel.Business.Library.WorkStorageService ();

    Locator.ConstantContainer.RegisterConstant<IWyckoffServices> (wyckoff);
    Locator.ConstantContainer.RegisterConstant<ICrystalSymmetrySource> (ViewModelWyckoffSource);
    Locator.ConstantContainer.RegisterConstant<ITrackedCrystalFactory> (trackedCrystalFactory);
    Locator.ConstantContainer.RegisterConstant<IWorkStorageService> (workStorageService);

    #endregion
  }

  private void BusinessLocator ()
  {
    #region Singletons

    // This one PoolCodeID object is what every library view model built without an explicit
    // IPoolCodeID resolves. So LibraryViewModel's Clear and SetFolderLibrary calls act on state
    // that the sub view models share.
    Locator.ConstantContainer.RegisterConstant<IPoolCodeID> (new PoolCodeID ());

    Brivirel.Business.Library.ILibraryWorkBusiness workBusiness = new Brivirel.Business.Library.LibraryWorkBusiness ();
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Library.ILibraryWorkBusiness> (workBusiness);

    Brivirel.Business.Library.ILibraryEventWatcher eventWatcher = new Brivirel.Business.Library.LibraryEventWatcher ();
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Library.ILibraryEventWatcher> (eventWatcher);

    Brivirel.Business.Library.ILibraryWorkExportBusiness workExportBusiness = new Brivirel.Business.Library.LibraryWorkExportBusiness ();
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Library.ILibraryWorkExportBusiness> (workExportBusiness);

    Brivirel.Business.COD.CodDbAccess codDbAccess = new Brivirel.Business.COD.CodDbAccess ();
    Brivirel.Business.COD.CodVersionChecker codVersionChecker = new Brivirel.Business.COD.CodVersionChecker ();
    Brivirel.Business.COD.HttpCodDatabaseSource codSource = new Brivirel.Business.COD.HttpCodDatabaseSource ();
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.COD.ICodDbAccess> (codDbAccess);
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.COD.ICodVersionChecker> (codVersionChecker);
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.COD.ICodDatabaseSource> (codSource);
    // The service is given the same three objects registered just above. Code that resolves
    // ICodDbAccess, ICodVersionChecker or ICodDatabaseSource directly works with the instances the
    // service uses.
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.COD.ICodDatabaseService> (
      new Brivirel.Business.COD.CodDatabaseService (codDbAccess, codVersionChecker, codSource));
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.COD.IConnectivityService> (
      new Brivirel.Business.COD.ConnectivityService ());

    #endregion Singletons

    #region Transient

    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Crystals.ICrystalsDBAccess> (new Brivirel.Business.Crystals.CrystalsDBAccess ());
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Crystals.IMyCrystalsDBBusiness> (new Brivirel.Business.Crystals.MyCrystalDBBusiness ());
    // Unlike its neighbours, this hands the container a lambda, so no CrystalsDBBusiness is built
    // by this line.
    Locator.ConstantContainer.Register< Brivirel.Business.Crystals.ICrystalsDBBusiness> (() => new Brivirel.Business.Crystals.CrystalsDBBusiness ());

    Brivirel.Business.Library.ILibraryMyCrystalsBusiness crystalsBusines = new Brivirel.Business.Library.LibraryMyCrystalsBusiness ();
    Locator.ConstantContainer.RegisterConstant<Brivirel.Business.Library.ILibraryMyCrystalsBusiness> (crystalsBusines);

    // The catalog is likewise created by the lambda when the container calls it, not during
    // bootstrapping.
    Locator.ConstantContainer.RegisterSingleton<Brivirel.Business.Crystals.Presets.ICrystalPresetCatalog> (
      () => new Brivirel.Business.Crystals.Presets.CrystalPresetCatalog ());

    #endregion Transient
  }

  private void ViewModelLocator ()
  {
  }
}
