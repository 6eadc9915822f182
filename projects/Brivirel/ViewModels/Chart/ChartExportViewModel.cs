using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Saves a chart's curves again, so the page can be shared without a screenshot.
/// Three formats hold it: png, svg and txt (blocks, not columns, one per curve).
///
/// The first save remembers its folder: every later one opens there instead of the work folder, and the button takes
/// you back to where the last file went.
/// CopyImageAsync copies the same image to the system clipboard, for sharing without a file.
/// </summary>
public sealed partial class ChartExportViewModel
    : ViewModelBase
{
    /// <summary>
    /// One line that says what just happened: "Saved to …", or why it could not.
    /// </summary>
    [Reactive]
    public partial string Status { get; private set; } = string.Empty;

    /// <summary>
    /// Where the last export went, or <see langword="null"/> while there has been none.
    /// </summary>
    [Reactive]
    public partial string? LastFolder { get; private set; }

    public ChartExportViewModel(
        Func<string> baseName,
        Func<IReadOnlyList<ChartCurveData>> curves,
        Func<string> defaultFolder,
        IDialogService? dialog = null,
        IFileServices? fileServices = null,
        IFolderLauncher? folderLauncher = null)
    {
        ArgumentNullException.ThrowIfNull(baseName);
        ArgumentNullException.ThrowIfNull(curves);
        ArgumentNullException.ThrowIfNull(defaultFolder);

        this.baseName = baseName;
        this.curves = curves;
        this.defaultFolder = defaultFolder;
        // A null argument falls back to the container; the container may also return null, which
        // leaves saving and folder opening off.
        this.dialog = dialog ?? Locator.ConstantContainer.Resolve<IDialogService>();
        // The file service is never null: the last fallback builds one directly.
        files = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? new FileServices(null, null, null, null, null);
        this.folderLauncher = folderLauncher ?? Locator.ConstantContainer.Resolve<IFolderLauncher>();

        CopyImageCommand = ReactiveCommand.CreateFromTask(CopyImageAsync);
        SavePngCommand = ReactiveCommand.CreateFromTask(SavePngAsync);
        SaveSvgCommand = ReactiveCommand.CreateFromTask(SaveSvgAsync);
        SaveTextCommand = ReactiveCommand.CreateFromTask(SaveTextAsync);
        OpenFolderCommand = ReactiveCommand.Create(OpenFolder);

        // A failed export must say so in the status line, not freeze the button: the exception is eaten so the command stays usable.
        _ = Observable.Merge(
                CopyImageCommand.ThrownExceptions,
                SavePngCommand.ThrownExceptions,
                SaveSvgCommand.ThrownExceptions,
                SaveTextCommand.ThrownExceptions,
                OpenFolderCommand.ThrownExceptions)
            .Subscribe(_ => Status = "The export did not finish: an unexpected error stopped it. Try again, or choose another folder.");
    }

    /// <summary>
    /// Whichever graph is on screen.
    /// </summary>
    public IChartImageSource? ImageSource { get; set; }

    public ReactiveCommand<Unit, Unit> CopyImageCommand { get; }

    public ReactiveCommand<Unit, Unit> SavePngCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveSvgCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveTextCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenFolderCommand { get; }

    private readonly Func<string> baseName;

    private readonly Func<IReadOnlyList<ChartCurveData>> curves;

    private readonly Func<string> defaultFolder;

    /// <summary>
    /// Null when no dialog service is registered: then nothing is saved.
    /// </summary>
    private readonly IDialogService? dialog;

    private readonly IFileServices files;

    private readonly Base.IFolderLauncher? folderLauncher;

    /// <summary>
    /// "Copy image": the chart as a picture, on the system clipboard.
    /// </summary>
    private async Task CopyImageAsync()
    {
        IChartImageSource? source = ImageSource;
        // Rendering happens before the clipboard call; a null or zero-length result means the
        // chart has no visual to draw.
        byte[]? png = source?.RenderPng();
        if(png is null || png.Length == 0)
        {
            Status = "The chart could not be drawn: it is not on screen. Show the chart and try again.";
            return;
        }

        bool copied = await source!.CopyPngAsync(png);
        Status = copied ? "Image copied." : "The image was not copied: the clipboard is not available. Use Save as PNG… instead.";
    }

    private async Task SavePngAsync()
    {
        // The path is asked first and the image rendered after, so the picture matches what is on
        // screen when the dialog closes.
        string? path = await AskPathAsync(PngTypes, "png");
        if(path is null)
        {
            return;
        }

        byte[]? png = ImageSource?.RenderPng();
        if(png is null || png.Length == 0)
        {
            Status = "The chart could not be drawn: it is not on screen. Show the chart and try again.";
            return;
        }

        // Only a direct byte write; the true result means any failure arrives as an exception
        // caught in WriteAsync.
        await WriteAsync(path, () =>
        {
            File.WriteAllBytes(path, png);
            return true;
        });
    }

    private async Task SaveSvgAsync()
    {
        string? path = await AskPathAsync(SvgTypes, "svg");
        if(path is null)
        {
            return;
        }

        string? svg = ImageSource?.RenderSvg();
        if(string.IsNullOrEmpty(svg))
        {
            Status = "The chart could not be drawn: it is not on screen. Show the chart and try again.";
            return;
        }

        await WriteAsync(path, () => files.Text.WriteTXT(path, svg));
    }

    private async Task SaveTextAsync()
    {
        // Text is built before the dialog so an empty chart never opens a save dialog it cannot
        // fill.
        string text = ChartDataText.Format(curves());
        if(text.Length == 0)
        {
            Status = "Nothing to save: the chart has no curve. Select a data file first.";
            return;
        }

        string? path = await AskPathAsync(TextTypes, "txt");
        if(path is null)
        {
            return;
        }

        await WriteAsync(path, () => files.Text.WriteTXT(path, text));
    }

    /// <summary>
    /// Shows the folder of the last saved file, else the work folder.
    /// </summary>
    private void OpenFolder()
    {
        string? folder = LastFolder ?? defaultFolder();
        // Checks run in order: no launcher, a blank folder, then a refusal from the launcher all
        // give the same message.
        if(folderLauncher is null || string.IsNullOrWhiteSpace(folder) || !folderLauncher.TryOpenFolder(folder))
        {
            Status = "The folder could not be opened: it does not exist yet or the system refused it. Save an export first.";
        }
    }

    /// <summary>
    /// Asks where to save, opening in the last folder (the work folder before the first save) with the chart's name suggested.
    /// </summary>
    private async Task<string?> AskPathAsync(Tuple<List<string>, string>[] types, string extension)
    {
        // No dialog service means every save returns quietly with no status.
        if(dialog is null)
        {
            return null;
        }

        // An invalid chart title cannot break the suggested file name, since SafeName replaces it,
        // e.g. "a/b" becomes "a_b.png".
        string? path = await dialog.SaveFile(types, false, LastFolder ?? defaultFolder(), SafeName(baseName()) + "." + extension);

        // A cancelled dialog or a blank answer counts as no path, so the caller stops without
        // changing Status.
        return string.IsNullOrWhiteSpace(path) ? null : path;
    }

    private async Task WriteAsync(string path, Func<bool> write)
    {
        try
        {
            // The write runs off the UI thread; a false result and an exception are reported
            // separately.
            if(!await Task.Run(write))
            {
                Status = $"Not saved: {path} could not be written. Choose another folder.";
                return;
            }

            // LastFolder changes only after a successful write, so a failed save never moves the
            // next dialog's start folder.
            LastFolder = Path.GetDirectoryName(path);
            Status = $"Saved to {path}";
        }
        catch(UnauthorizedAccessException)
        {
            Status = $"Not saved: there is no permission to write {path}. Choose another folder.";
        }
        catch(IOException)
        {
            Status = $"Not saved: {path} is in use or the disk refused it. Close the file or choose another folder.";
        }
    }

    /// <summary>
    /// Names the save from the data's own title: a published pattern keeps its name wherever it goes.
    /// </summary>
    internal static string SafeName(string? name)
    {
        // Null, empty or whitespace names fall back to "chart".
        if(string.IsNullOrWhiteSpace(name))
        {
            return "chart";
        }

        char[] invalid = Path.GetInvalidFileNameChars();
        // Each invalid character becomes '_' one for one, then the ends are trimmed; if only
        // spaces remain the result is "chart".
        string safe = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();

        return safe.Length == 0
            ? "chart"
            : safe;
    }

    // The file types the save dialog offers: the extensions it accepts and their readable name.
    private static readonly Tuple<List<string>, string>[] PngTypes =
    {
        Tuple.Create(new List<string> { "png" }, "PNG image")
    };

    private static readonly Tuple<List<string>, string>[] SvgTypes =
    {
        Tuple.Create(new List<string> { "svg" }, "SVG image")
    };

    private static readonly Tuple<List<string>, string>[] TextTypes =
    {
        Tuple.Create(new List<string> { "txt" }, "Text file")
    };
}
