using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeVex;

/// <summary>
/// Dialogs the view models open without knowing the window. A file type is a tuple of its
/// extensions ("*.cif", ".cif" or "cif") and its name.
/// </summary>
public interface IDialogService {
    /// <summary>
    /// Shows the message with up to three buttons: the first answers true, the second false, the
    /// third, or closing the dialog, null.
    /// </summary>
    Task<bool?> ConfirmDialog(string message, params string[] buttons);

    /// <summary>The chosen file paths, empty when the picker was cancelled.</summary>
    Task<string[]> OpenFile(Tuple<List<string>, string>[] types, bool multiple = false, string initialFolder = null, string initialFile = null);

    /// <summary>
    /// The chosen path, null when cancelled. With anyExtension false the first type's extension is
    /// appended to a name typed without one.
    /// </summary>
    Task<string> SaveFile(Tuple<List<string>, string>[] types, bool anyExtension = false, string initialFolder = null, string defaultFileName = null);

    /// <summary>The chosen folder, null when cancelled.</summary>
    Task<string> SelectFolder(string initialFolder = null);

    /// <summary>
    /// Asks for one line of text; the first button returns it, any other answer gives null. Without
    /// canSameInitialEntry the first button stays disabled while the text equals the entry.
    /// </summary>
    Task<string> GetOneEntryDialog(string message, string entry, string watermark, bool canSameInitialEntry, string[] buttons);

    /// <summary>
    /// Shows the view of a view model (found through the application's data templates) with up to
    /// three buttons, answered as in <see cref="ConfirmDialog"/>. background holds the colour as
    /// A, R, G, B (or R, G, B) bytes; null keeps the theme's.
    /// </summary>
    Task<bool?> FromViewModelDialog(object viewModel, string title, string[] buttons, byte[] background = null);
}
