using System.Windows.Input;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Wires one chart's export features to whatever button or menu item shows them.
/// </summary>
public sealed record ChartExportCommands
{
    /// <summary>
    /// What the chart shows: "chart", or "Rietveld refinement chart".
    /// </summary>
    public string Subject { get; init; } = "chart";

    /// <summary>
    /// Left null when a surface does not offer copying; Items then drops the row.
    /// </summary>
    public ICommand? CopyImage { get; init; }

    public ICommand? SavePng { get; init; }

    public ICommand? SavePublicationPng { get; init; }

    public ICommand? SaveSvg { get; init; }

    public ICommand? SaveText { get; init; }

    public ICommand? OpenFolder { get; init; }

    /// <summary>
    /// Replaces the PNG row's general tip when set.
    /// </summary>
    public string? SavePngTip { get; init; }

    public string? SaveTextTip { get; init; }

    /// <summary>
    /// SavePublicationPng is not set here, so a flyout built from the view model alone has five
    /// rows, not six.
    /// </summary>
    public static ChartExportCommands From(ChartExportViewModel export)
    {
        ArgumentNullException.ThrowIfNull(export);

        return new ChartExportCommands
        {
            CopyImage = export.CopyImageCommand,
            SavePng = export.SavePngCommand,
            SaveSvg = export.SaveSvgCommand,
            SaveText = export.SaveTextCommand,
            OpenFolder = export.OpenFolderCommand,
            SavePngTip = "Save the chart as a PNG image, with twice the pixels shown on screen.",
            SaveTextTip = "Save the visible curves as text: one block per curve, 2θ (°) and intensity in two columns."
        };
    }

    /// <summary>
    /// The flyout's rows, in the order they read: copy, save, folder.
    /// A command this surface did not wire is left out; text and tip are the same wherever it shows.
    /// </summary>
    public IReadOnlyList<ChartExportItem> Items()
    {
        // Six is the most rows Items can add, one per command property.
        List<ChartExportItem> items = new(capacity: 6);

        Add(items, "Copy image", $"Copy the {Subject} as an image, to paste it into a document.", CopyImage);
        // The PNG tip is the only one besides text that a surface can override; the others are
        // built from Subject.
        Add(items, "Save as PNG…", SavePngTip ?? $"Save the {Subject} as a PNG image.", SavePng);
        Add(items, "Save as PNG for publication…", $"Save the {Subject} as a PNG image three times larger, for print.", SavePublicationPng);
        Add(items, "Save as SVG…", $"Save the {Subject} as an SVG drawing, which scales without blurring.", SaveSvg);
        Add(items, "Save as text…", SaveTextTip ?? "Save the visible curves as text.", SaveText);
        Add(items, "Open folder", "Open the folder of the last saved file (the work folder before the first save).", OpenFolder);

        return items;
    }

    private static void Add(List<ChartExportItem> items, string text, string tip, ICommand? command)
    {
        // A null command skips the row entirely rather than showing it disabled.
        if(command is not null)
        {
            items.Add(new ChartExportItem(text, tip, command));
        }
    }
}
