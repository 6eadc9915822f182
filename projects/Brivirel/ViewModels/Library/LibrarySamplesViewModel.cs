using ReactiveUI;
using System.Collections.ObjectModel;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;

public class LibrarySamplesViewModel : LibraryViewModelBase
{
  protected string? FolderSamples => AppState is not null ? AppState.FolderSamples : null;

  /// <summary>
  /// Observable list of favorite samples that have been created previously.
  /// </summary>
  public ObservableCollection<SampleInfo> Samples { get { return _Samples; } }
  private ObservableCollection<SampleInfo> _Samples = [];

  public LibrarySamplesViewModel (IPoolCodeID? PoolCodeID = null, ElmeVex.IDialogService? dialog = null)
    : base (PoolCodeID: PoolCodeID, dialog: dialog)
  {

  }

  /// <summary>
  /// This method uses a Task to load the collection of samples from the samples folder (temporary folder).
  /// This is the background loader process for the samples.
  /// Only one can be active and this is controlled through the library hub with a sempahore.
  /// The library loading process for sompuestos or samples is done inside the view-model itself.
  /// </summary>
  public async Task GetLibrary ()
  {
    try
      {
      List<SampleInfo> samples = await Task.Run (() =>
      {
        List<SampleInfo> Temp = [];
        // Any failure here, such as a missing folder, is passed on to the caller.
        string[] files = Directory.GetFiles (FolderSamples!);

        if (files is not null && files.Length > 0) foreach (string file in files)
          {
            SampleInfo? sam = new (file, PoolCodeID);
            // Only samples with a non-blank ToString are kept.
            if (sam is not null && !string.IsNullOrWhiteSpace(sam.ToString())) Temp.Add (sam);
          }
        return Temp;
      });
        foreach (SampleInfo sample in samples)
          Samples.Add (sample);
      }
    catch (Exception )
      {
      throw;
      }
  }
}
