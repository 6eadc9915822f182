/*
 * Holds a message, an entry text and a watermark string; only Message and TextEntry raise change
 * notifications when set.
 */
using ReactiveUI.SourceGenerators;
using ReactiveUI;

namespace ElmeVex;
public partial class GetOneTextEntryViewModel : ReactiveObject {
    [Reactive]
    public partial string TextEntry { get; set; }
    [Reactive]
    public partial string Message { get; set; }
    /// <summary>
    /// This is a plain auto-property, so changes after binding do not update the view.
    /// </summary>
    public string Watermark { get; set; }

    /// <summary>
    /// Default constructor to accommodate XAML
    /// </summary>
    public GetOneTextEntryViewModel() {
        Message = "Message here";
        TextEntry = string.Empty;
        Watermark = "watermark";
    }

    public GetOneTextEntryViewModel(string message, string entry, string watermark) {
        Message = message;
        TextEntry = entry;
        Watermark = watermark;
    }
}
