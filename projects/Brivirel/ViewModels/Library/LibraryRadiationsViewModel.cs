using ReactiveUI;
using System.Collections.ObjectModel;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;

public class LibraryRadiationsViewModel : LibraryViewModelBase
{
  private string? FolderRadiations => AppState is not null ? AppState.FolderRadiation : null;

   /// <summary>
   /// The property always returns the same instance, so anyone holding it, such as the
   /// diffractometers, sees later loads and clears.
   /// </summary>
   public ObservableCollection<RadiationInfo> Radiations { get { return _Radiations; } }
  private ObservableCollection<RadiationInfo> _Radiations = [];

  public LibraryRadiationsViewModel ()
    : base (null, null)
  {
  }

  protected override void SetInitialValues ()
  {
  }

  ///<Summary>
  /// Este método le con un Task la colección de radiaciones de la carpeta radiation.
  /// Este es el proceso en background de carga de las radiaciones.
  /// El proceso de carga del library para las radiaciones se hace dentro del VM.
  /// </Summary>
  public async Task GetLibrary ()
  {
    try
      {
      List<RadiationInfo> radiations = await Task.Run (() =>
      {
        List<RadiationInfo> Temp = [];

        // If AppState or its folder is unset this throws inside the task; Radiations is left
        // unchanged and the exception is passed on to the caller.
        string[] files = Directory.GetFiles (FolderRadiations!);
        if (files is not null && files.Length > 0) foreach (string file in files)
          {
            RadiationInfo? rad = new (file, PoolCodeID);
            // Files whose info has a blank ToString are left out of the list.
            if ( rad is not null && !string.IsNullOrWhiteSpace(rad.ToString())) Temp.Add (rad);
          }
        return Temp;
      });
        // Items are added one at a time after the await, so each addition raises its own change
        // notification on the calling thread.
        foreach (RadiationInfo radiation in radiations)
          Radiations.Add (radiation);
      }
    catch (Exception )
      {
      throw;
      }
  }

  ///<Summary>
  /// Este método devuelve la colección de radiaciones.
  /// </Summary>
  public ObservableCollection<RadiationInfo> GetRadiations ()
  {
    return Radiations;
  }
}
