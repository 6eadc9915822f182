/*
 * Owns the seven library sub view models in the base viewmodels slots 0 to 6 and wires them
 * together. SetInitialValues creates them so that radiations and diffractometers share collection
 * instances with the works view. LoadAllLibrary empties those collections in place, then refills
 * them in a fixed sequence. The Trash tab is loaded when the user selects it. AfterSetPool points
 * the pool's folder and the COD view at the current pool's files.
 */
using Brivirel.ViewModels.Crystals;
using Brivirel.ViewModels.Works;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;

public partial class LibraryViewModel : LibraryViewModelBase
{
  /// <summary>
  /// Matches the seven typed properties below. Each getter casts its slot with "as", so a slot
  /// holding another type reads as null.
  /// </summary>
  protected override byte TotalViewModels => 7;
  public LibraryWorksViewModel? WorksVM { get { return viewmodels[0] as LibraryWorksViewModel; } set { viewmodels[0] = value; } }
  public LibraryDiffractometersViewModel? DiffractometersVM { get { return viewmodels[1] as LibraryDiffractometersViewModel; } set { viewmodels[1] = value; } }
  public LibraryRadiationsViewModel? RadiationsVM { get { return viewmodels[2] as LibraryRadiationsViewModel; } set { viewmodels[2] = value; } }
  public LibrarySamplesViewModel? SamplesVM { get { return viewmodels[3] as LibrarySamplesViewModel; } set { viewmodels[3] = value; } }
  public LibraryMyCrystalsViewModel? CrystalsVM { get { return viewmodels[4] as LibraryMyCrystalsViewModel; } set { viewmodels[4] = value; } }
  public LibraryCodViewModel? CodVM { get { return viewmodels[5] as LibraryCodViewModel; } set { viewmodels[5] = value; } }
  public LibraryTrashViewModel? TrashVM { get { return viewmodels[6] as LibraryTrashViewModel; } set { viewmodels[6] = value; } }

  [Reactive]
  public partial int SelectedTabIndex { get; set; }

  public void ShowCod ()
  {
    // The change goes through the [Reactive] setter, so bindings and WhenAnyValue observers see
    // it.
    SelectedTabIndex = 5;
  }

  public LibraryViewModel(IPoolCodeID? poolCodeID = null, ElmeVex.IDialogService? dalog = null)
    : base (PoolCodeID: poolCodeID, dialog: dalog)
  {
  }

  /// <summary>
  /// Sets up all ViewModels that are part of the library.
  /// </summary>
  protected override void SetInitialValues ()
  {
    // Radiations come first because DiffractometersVM and WorksVM receive its collection object
    // itself. Because that collection is later cleared and refilled in place, they see every
    // reload.
    RadiationsVM = new LibraryRadiationsViewModel ();
    DiffractometersVM = new LibraryDiffractometersViewModel (RadiationsVM.GetRadiations ());
    SamplesVM = new LibrarySamplesViewModel ();
    CrystalsVM = new LibraryMyCrystalsViewModel ();

    CodVM = new LibraryCodViewModel (
      codDb: Locator.ConstantContainer.Resolve<Brivirel.Business.COD.ICodDbAccess> (),
      uiThread: Locator.ConstantContainer.Resolve<BaseLibrary.IUIThreadServices> (),
      versionChecker: Locator.ConstantContainer.Resolve<Brivirel.Business.COD.ICodVersionChecker> (),
      connectivity: Locator.ConstantContainer.Resolve<Brivirel.Business.COD.IConnectivityService> ());
    // This has to follow the creation of CrystalsVM above.
    CodVM.SetImportTarget (CrystalsVM);

    // WorksVM gets LoadAllLibrary as a delegate, so it can start a full reload of every tab
    // itself.
    WorksVM = new LibraryWorksViewModel (
        RadiationsVM.GetRadiations (),
        DiffractometersVM.GetDiffractometers (),
        new Func<Task> (LoadAllLibrary),
        PoolCodeID);
    TrashVM = new LibraryTrashViewModel ();
    // The lambda reads WorksVM when it runs, not when it is set.
    TrashVM.SetReloadLibrary (async () => await WorksVM.ReloadAsync ());
  }

  /// <summary>
  /// WhenAnyValue emits again each time the index changes back to 6. Leaving the Trash tab and
  /// reopening it therefore runs LoadAsync again.
  /// </summary>
  protected override void ReactiveCreate ()
  {
    // Lazy load of the Trash tab: we don't want to pay the cost of scanning the trash
    // folder on every library open, only when the user actually opens the tab.
    RUIDisposables.Add (SubscribeAsyncConcat (
        this.WhenAnyValue (x => x.SelectedTabIndex).Where (static i => i == 6),
        _ => TrashVM!.LoadAsync ()));
  }

  protected override async Task AfterSetPool ()
  {
    // The COD path is only updated when the pool names a database file. Otherwise CodVM keeps
    // whatever it had.
    PoolCodeID.SetFolderLibrary (AppState.FolderWorks);
    if (Pool?.FileCODDatabase is not null)
      CodVM!.SetDbFilePath (Pool.FileCODDatabase, Pool.FileCODLocalVersion, Pool.FolderTemporary);
  }

  [SuppressMessage ("Style", "IDE1006:Estilos de nomenclatura", Justification = "<Pendiente>")]
  public async Task LoadAllLibrary ()
  {
    // Each GetLibrary only appends. Without this clear, a reload would list every entry twice.
    ZeraAllLibraryVariable ();
    const string userExceptionMessage = "The library can not be partially or fully loaded. Press reload button to try again.";
    // Sequence: samples, radiations, diffractometers, works. The first failure is reported and
    // returns, so the later steps and the trash purge are skipped. Radiations load before
    // diffractometers, which are handed the radiation collection through SetRadiations.
    try
      {
      await SamplesVM!.GetLibrary ();
      }
    catch (Exception ex)
      {
      await SendException (ex, null, userExceptionMessage);
      return;
      }
    try
      {
      await RadiationsVM!.GetLibrary ();
      }
    catch (Exception ex)
      {
      await SendException (ex, null, userExceptionMessage);
      return;
      }
    try
      {
      await DiffractometersVM!.GetLibrary ();
      }
    catch (Exception ex)
      {
      await SendException (ex, null, userExceptionMessage);
      return;
      }
    try
      {
      await WorksVM!.GetLibrary ();
      }
    catch (Exception ex)
      {
      await SendException (ex, null, userExceptionMessage);
      return;
      }
    // PurgeAndLoadAsync both drains the trash folder *and* reports the entries, so the user sees
    // everything that's now unrecoverable in one unified list without a second round-trip to disk.
    try
      {
      await TrashVM!.PurgeAndLoadAsync ();
      }
    catch (Exception ex)
      {
      // The trash is the final step, so a failure here is reported without skipping anything.
      await SendException (ex, null, "The trash could not be read. Its folder may be in use by another program. Open the Trash again to retry.");
      }
    return;
  }

  public void ZeraAllLibraryVariable ()
  {
    // Collections are cleared, never replaced, so the references handed to WorksVM and
    // DiffractometersVM in SetInitialValues stay valid.
    WorksVM!.ClosePathToShowSelected ();
    WorksVM!.CleanWorksToShow ();
    // This clears the shared pool object described in the bootstrapper, not a copy.
    PoolCodeID.Clear ();
    DiffractometersVM!.Diffractometers.Clear ();
    RadiationsVM!.Radiations.Clear ();
    SamplesVM!.Samples.Clear ();
  }
}
