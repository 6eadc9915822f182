using ReactiveUI;
using Pelrenia.Objects.Atoms;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;

public class LibraryDiffractometersViewModel : LibraryViewModelBase, INotifyPropertyChanged
{
  /// <summary>
  /// This is null while AppState is unset; GetLibrary then passes null to Directory.GetFiles, which
  /// throws, and the exception is passed on to the caller.
  /// </summary>
  private string? FolderDiffractometers => AppState is not null ? AppState.FolderDiffractometers : null;

  public ObservableCollection<DiffractometerInfo> Diffractometers { get; } = [];

  private readonly ObservableCollection<RadiationInfo>? Radiations;

  public LibraryDiffractometersViewModel (
      ObservableCollection<RadiationInfo>? radiations,
      IPoolCodeID? poolCodeID = null,
      ElmeVex.IDialogService? dalog = null)
    : base (PoolCodeID: poolCodeID, dialog: dalog)
  {
   // The radiations collection is shared, not copied, so radiations added later are seen by every
   // diffractometer that holds it.
   Radiations = radiations;
  }

  ///<Summary>
  /// Este método le con un Task la colección de diffractometros de la carpeta diffractometer.
  /// Este es el proceso en background de carga de los difractometros. Solamente puede haber uno
  /// y se controla desde el hub con un semáforo.
  /// El proceso de carga del library para el diffractometer se hace dentro del VM.
  /// </Summary>
  public async Task GetLibrary ()
  {
    try
      {
      // The folder is scanned off the UI thread; only the finished list is added to the bound
      // collection back after the await.
      List<DiffractometerInfo> diffractmoeters = await Task.Run (() =>
      {
        List<DiffractometerInfo> Temp = [];
        string[] files = Directory.GetFiles (FolderDiffractometers!);
        if (files is not null && files.Length > 0) foreach (string file in files)
          {
            DiffractometerInfo diff = new (false, file, PoolCodeID);
            if (diff is not null) Temp.Add (diff);
          }
        return Temp;
      });
        foreach (DiffractometerInfo diffractometer in diffractmoeters)
        { 
        // Entries with a blank ToString are not listed, yet they still receive the radiations on
        // the next line.
        if ( !string.IsNullOrWhiteSpace (diffractometer.ToString ())) Diffractometers.Add (diffractometer);
 
          diffractometer.SetRadiations (Radiations!);
        }
      }
    catch (Exception )
      {
      throw;
      }
  }
  ///<Summary>
  /// Este método se llama desde el LibraryWorksBusiness cuanda alguien pregunta por la lista de diffractomeros.
  /// </Summary>
  public ObservableCollection<DiffractometerInfo> GetDiffractometers ()
  {
    return Diffractometers;
  }
}
