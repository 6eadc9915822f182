using System.IO;
using System.Threading.Tasks;
using Brivirel.Models.Files;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Files;

/// <summary>
/// The text preview of the selected file of the work: its path, its extension (which picks the
/// highlighting), wrapping and the theme of the editor. The preview is read-only.
/// </summary>
public partial class FilesTextViewModel : ViewModelPageBase
{
    [Reactive] public partial string? FilePath { get; private set; }

    [Reactive] public partial string? Extension { get; private set; }

    [Reactive] public partial bool IsEditing { get; set; }

    [Reactive] public partial bool IsWrap { get; set; }

    [Reactive] public partial bool ShowToolBar { get; set; } = true;

    /// <summary>True for the dark editor theme.</summary>
    [Reactive] public partial bool EditorTheme { get; private set; }

    /// <summary>
    /// Shows the file; a null path empties the preview.
    /// </summary>
    public void SetFilepath(string? filePath, FileWorkType? type)
    {
        Extension = filePath is null ? null : Path.GetExtension(filePath);
        FilePath = filePath;
    }

    protected override async Task AfterSetPool() => EditorTheme = AppState.IsDarkTheme;

    protected override async Task ThemeChanged() => EditorTheme = AppState.IsDarkTheme;
}
