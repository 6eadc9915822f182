using Unit = ReactiveUI.Primitives.RxVoid;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Base.Forms;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Tools.Diffractometer.Figure;

/// <summary>The drawing of the diffractometer as a page to print, not a
/// drawing on screen. It carries no graphics of its own: the view holds
/// the figure and this model decides what is exported.
/// </summary>
public sealed partial class DiffractometerFigureViewModel : ViewModelBase
{
    /// <summary>The initial raster multiplier.</summary>
    public const double DefaultExportScale = 2d;

    private static readonly Tuple<List<string>, string>[] SvgTypes =
    [
        Tuple.Create(new List<string> { "svg" }, "SVG image")
    ];
    private static readonly Tuple<List<string>, string>[] PngTypes =
    [
        Tuple.Create(new List<string> { "png" }, "PNG image")
    ];

    private readonly Func<FigureView, Scene.DiffractometerScene?> sceneOf;
    private readonly IDialogService? dialog;
    private readonly IFileServices files;

    /// <summary>Creates the export model.</summary>
    /// <param name="sceneOf">The drawing of a named view, or
    /// <see langword="null"/> when nothing is to be shown under that name.</param>
    /// <param name="dialog">The operator dialogs, or <see langword="null"/>
    /// to take the registered ones.</param>
    /// <param name="fileServices">The file services, or
    /// <see langword="null"/> to take the registered ones.</param>
    public DiffractometerFigureViewModel(
        Func<FigureView, Scene.DiffractometerScene?> sceneOf,
        IDialogService? dialog = null,
        IFileServices? fileServices = null)
    {
        ArgumentNullException.ThrowIfNull(sceneOf);
        this.sceneOf = sceneOf;
        // An explicitly passed dialog service takes priority; otherwise the registered one is
        // used. Each export returns early without a status message when neither exists.
        this.dialog = dialog ?? Locator.ConstantContainer.Resolve<IDialogService>();
        // If neither a passed nor a registered file service is available, a locally built one is
        // used, so the SVG write always has a file service to call.
        files = fileServices
            ?? Locator.ConstantContainer.Resolve<IFileServices>()
            ?? new FileServices(null, null, null, null, null);

        // PNG export is enabled only for a positive, finite multiplier. Zero, a negative value or
        // NaN would give no usable raster size, so the command stays disabled until the field
        // holds a real scale.
        IObservable<bool> canExportPng = this.WhenAnyValue(x => x.ExportScale)
            .Select(scale => scale > 0 && double.IsFinite(scale));
        // SVG has no raster size, so this command has no condition attached.
        ExportSvgCommand = ReactiveCommand.CreateFromTask(ExportSvgAsync);
        ExportPngCommand = ReactiveCommand.CreateFromTask(ExportPngAsync, canExportPng);
    }

    /// <summary>The names of the views offered, in the order of their index.</summary>
    public IReadOnlyList<string> Views { get; } =
        ["Equatorial plane", "Axial plane", "Detector face"];

    /// <summary>Gets or sets which view is exported. Zero to two; any other
    /// value falls back to the equatorial view.</summary>
    [Reactive]
    public partial int ExportViewIndex{ get; set; }

    /// <summary>The named view being exported; the equatorial one when
    /// the index is not a valid one.</summary>
    public FigureView ExportView =>
        ExportViewIndex is >= 0 and < 3
            ? (FigureView)ExportViewIndex
            : FigureView.Equatorial;

    /// <summary>Gets or sets whether the markings and dimension lines are
    /// exported as well.</summary>
    [Reactive]
    public partial bool ExportWithDimensions{ get; set; } = true;

    /// <summary>Gets or sets whether the export is light ink on dark paper.</summary>
    [Reactive]
    public partial bool ExportDark{ get; set; }

    /// <summary>Gets or sets the PNG multiplier.</summary>
    [Reactive]
    public partial double ExportScale{ get; set; } = DefaultExportScale;

    /// <summary>The fields behind the options the dialog offers.</summary>
    public FormFieldSet Fields{ get; } = new()
    {
        { "ExportScale", DiffractometerFieldCatalog.ExportScale(DefaultExportScale) }
    };

    /// <summary>Gets or sets the last thing this view said about its export.
    /// Empty until there is something to say.</summary>
    [Reactive]
    public partial string Status{ get; [MemberNotNull(nameof(Status))] private set; } = string.Empty;

    /// <summary>Rasterises a prepared export to PNG bytes.</summary>
    /// <remarks>Supplied by the view; it depends on the rasteriser.</remarks>
    public Func<FigureExportRequest, Task<byte[]?>>? PngRenderer{ get; set; }

    /// <summary>Gets the command that saves the drawing as SVG.</summary>
    public ReactiveCommand<Unit, Unit> ExportSvgCommand{ get; }

    /// <summary>Gets the command that saves the drawing as PNG.</summary>
    public ReactiveCommand<Unit, Unit> ExportPngCommand{ get; }

    /// <summary>Observable exceptions from save and render failures.</summary>
    public IObservable<Exception> Faults => Observable.Merge(
        ExportSvgCommand.ThrownExceptions,
        ExportPngCommand.ThrownExceptions);

    /// <summary>The request for what is on screen now.</summary>
    public FigureExportRequest CurrentRequest =>
        new(this.ExportView, this.ExportWithDimensions, this.ExportDark, this.ExportScale);

    /// <summary>The drawing to export for a request: the named view's, with
    /// the dimension lines and their labels dropped when dimensions are off.
    /// The handles go either way: what is exported is a figure, not a
    /// control to be pulled. <see langword="null"/> when the view has
    /// nothing to show under that name.</summary>
    public Scene.DiffractometerScene? SceneFor(FigureExportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        Scene.DiffractometerScene? scene = sceneOf(request.View);
        if (scene is null) return null;
        // When dimensions are on, the scene's own list is kept as it is. When they are off, a
        // filtered copy is made, so the scene that sceneOf returns is never changed.
        IReadOnlyList<Scene.ScenePrimitive> primitives = request.WithDimensions
            ? scene.Primitives
            : scene.Primitives
                   .Where(primitive => primitive.Role != Scene.SceneRole.Dimension)
                   .ToList();
        // Handles are always emptied, whatever the request says, because an exported figure has
        // nothing to drag.
        return scene with { Primitives = primitives, Handles = [] };
    }

    /// <summary>Writes the drawing as SVG.</summary>
    private async Task ExportSvgAsync()
    {
        // The request is captured once, so a setting changed while the save dialog is open does
        // not change this export.
        FigureExportRequest request = this.CurrentRequest;
        Scene.DiffractometerScene? scene = this.SceneFor(request);
        // A missing drawing is reported before the file dialog opens, so the operator is never
        // asked for a path that would not be used.
        if (scene is null) { this.Status = NothingToDraw(request.View); return; }
        if (dialog is null) return;
        string? path = await dialog.SaveFile(
            SvgTypes, false, null, FileName(request.View, "svg"));
        // An empty or blank path means the dialog was cancelled. Nothing is written and the status
        // is left unchanged.
        if (string.IsNullOrWhiteSpace(path)) return;
        string svg = Scene.SceneSvgWriter.Write(
            scene, Scene.SvgPalette.Of(request.Dark), request.WithDimensions);
        try
        {
            // The write runs off the calling thread so a slow disk does not block the UI. A false
            // result is reported as a failure, the same way an exception is.
            bool written = await Task.Run(() => files.Text.WriteTXT(path, svg));
            // The status is set back on the calling thread once the awaited write has finished.
            this.Status = written ? "Exported to " + path : "Not exported: could not write " + path;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { this.Status = "Not exported: " + e.Message; }
    }

    /// <summary>Writes the drawing as PNG at the chosen scale.</summary>
    private async Task ExportPngAsync()
    {
        FigureExportRequest request = this.CurrentRequest;
        // This call only checks that the view has a drawing. The renderer builds its own drawing
        // from the same request.
        if (this.SceneFor(request) is null) { this.Status = NothingToDraw(request.View); return; }
        Func<FigureExportRequest, Task<byte[]?>>? render = this.PngRenderer;
        // PNG rendering depends on a renderer the view supplies, so exporting before the view has
        // set one reports this message instead of failing.
        if (render is null) { this.Status = "Not exported: PNG needs the view on screen."; return; }
        if (dialog is null) return;
        string? path = await dialog.SaveFile(
            PngTypes, false, null, FileName(request.View, "png"));
        if (string.IsNullOrWhiteSpace(path)) return;
        // Rendering happens only after a path has been chosen, so cancelling the dialog costs no
        // rasterisation. A null result means the view could not draw the figure.
        byte[]? png = await render(request);
        if (png is null) { this.Status = "Not exported: the view could not be drawn."; return; }
        try
        {
            // Only IO and permission failures become a status message. Any other exception
            // propagates to ThrownExceptions and so to Faults.
            await Task.Run(() => File.WriteAllBytes(path, png));
            this.Status = "Exported to " + path;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { this.Status = "Not exported: " + e.Message; }
    }

    private static string NothingToDraw(FigureView view) =>
        "Nothing to export: the " + Label(view) + " view has no drawing.";

    /// <summary>
    /// Spaces in the label become hyphens, for example "diffractometer-detector-front.png".
    /// </summary>
    private static string FileName(FigureView view, string extension) =>
        "diffractometer-" + Label(view).Replace(' ', '-') + "." + extension;

    /// <summary>The short name of a view, as messages use it and the
    /// export names the file.</summary>
    public static string Label(FigureView view) => view switch
    {
        FigureView.Axial => "axial",
        FigureView.DetectorFront => "detector front",
        _ => "equatorial"
    };
}
