using Brivirel.Business.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI.SourceGenerators;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// One run (or a segment of runs) ready for the ladder view - named, captioned and positioned.
/// </summary>
public sealed partial class RunHistoryPointViewModel : ViewModelBase {
    /// <summary>
    /// The runs this row stands for - one for a run, its consecutive steps run by run for a segment of steps.
    /// </summary>
    internal IReadOnlyList<int> Runs { get; private set; } = [];

    internal RunHistoryPointViewModel(int number) {
        Number = number;
    }

    /// <summary>
    /// The number of the row.
    /// </summary>
    public int Number { get; }

    /// <summary>
    /// Horizontal position of the marker.
    /// </summary>
    [Reactive]
    public partial double X { get; private set; }

    /// <summary>
    /// Vertical position of the marker.
    /// </summary>
    [Reactive]
    public partial double Y { get; private set; }

    /// <summary>
    /// The shape of the marker.
    /// </summary>
    [Reactive]
    public partial RunHistoryShape Shape { get; private set; }

    /// <summary>
    /// <see langword="true"/> if run by the agent.
    /// </summary>
    [Reactive]
    public partial bool IsAgent { get; private set; }

    /// <summary>
    /// <see langword="true"/> if a name was pinned on it.
    /// </summary>
    [Reactive]
    public partial bool IsPinned { get; private set; }

    /// <summary>
    /// <see langword="true"/> if the model has a warning.
    /// </summary>
    [Reactive]
    public partial bool HasWarning { get; private set; }

    /// <summary>
    /// <see langword="true"/> if it is the current model of its work.
    /// </summary>
    [Reactive]
    public partial bool IsHead { get; private set; }

    /// <summary>
    /// <see langword="true"/> if it lies on the path to the current model.
    /// </summary>
    [Reactive]
    public partial bool OnCurrentPath { get; private set; }

    /// <summary>
    /// <see langword="true"/> if it stands for several consecutive steps run by run.
    /// </summary>
    [Reactive]
    public partial bool IsSegment { get; private set; }

    /// <summary>
    /// What the row says for itself - the run number, or the number of steps of a segment.
    /// </summary>
    [Reactive]
    public partial string Label { get; private set; } = string.Empty;

    /// <summary>
    /// What hovering over the row says, including the chi-squared.
    /// </summary>
    [Reactive]
    public partial string ToolTip { get; private set; } = string.Empty;

    /// <summary>
    /// What a screen reader says for the row as a whole.
    /// </summary>
    [Reactive]
    public partial string AutomationName { get; private set; } = string.Empty;

    /// <summary>
    /// The index of the marker's color.
    /// </summary>
    [Reactive]
    public partial int ColorIndex { get; private set; }

    /// <summary>
    /// <see langword="true"/> if the row is selected.
    /// </summary>
    [Reactive]
    public partial bool IsSelected { get; internal set; }

    /// <summary>
    /// The run-history entry the row was last refreshed from.
    /// </summary>
    internal RunHistoryEntry? Entry { get; private set; }

    /// <summary>
    /// Refreshes the row from the map point, with the given color index.
    /// </summary>
    internal void Update(RunHistoryMapPoint point, IResultFormatting formatting, int colorIndex = 0) {
        // The color index is stored before the argument checks.
        ColorIndex = colorIndex;
        ArgumentNullException.ThrowIfNull(point);
        ArgumentNullException.ThrowIfNull(formatting);

        // Every property is replaced on each call, so nothing from an earlier point carries over
        // to this one.
        Entry = point.Entry;
        Runs = point.Runs;
        X = point.X;
        Y = point.Y;
        Shape = point.Shape;
        IsAgent = point.IsAgent;
        IsPinned = point.IsPinned;
        HasWarning = point.HasWarning;
        IsHead = point.IsHead;
        OnCurrentPath = point.OnCurrentPath;
        IsSegment = point.IsSegment;
        // A segment is labelled by its step count and a single run by its number. The invariant
        // culture keeps the label free of the user's locale.
        Label = point.IsSegment
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{point.Runs.Count} Steps")
            : point.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ToolTip = TooltipText(point, formatting);
        AutomationName = AutomationText(point, formatting);
    }

    /// <summary>
    /// The mode letter as a word.
    /// </summary>
    internal static string ModeName(char mode) {
        // An unknown letter is shown as itself rather than dropped, so new modes still get a
        // caption.
        return mode switch {
            'I' => "Interpret",
            'S' => "Step",
            'W' => "Walk",
            'M' => "Marathon",
            'T' => "Telchar",
            _ => mode.ToString()
        };
    }

    /// <summary>
    /// The chi-squared of a run for a tooltip or a screen reader - 'n/a' without one, 'not finite' for a value that is not finite.
    /// </summary>
    internal static string Chi2Text(double? chi2, IResultFormatting formatting, bool full) {
        // A missing chi-squared and a non-finite one read differently, so a run without a figure
        // is not mistaken for a failed fit.
        if (chi2 is not { } value) {
            return "n/a";
        }

        // Only finite values reach the formatting. The tooltip uses the full form and the screen
        // reader uses the working form.
        return !double.IsFinite(value)
            ? "not finite"
            : full ? formatting.Chi2Full(value) : formatting.Chi2Work(value);
    }

    private static string RunsCaption(RunHistoryMapPoint point) {
        // A segment is expected to carry at least one run, since it reads the first and last
        // entries.
        return point.IsSegment
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Runs {point.Runs[0]} to {point.Runs[^1]}, {point.Runs.Count} Steps")
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Run {point.Number}, {ModeName(point.Entry.Mode)}");
    }

    private static string TooltipText(RunHistoryMapPoint point, IResultFormatting formatting) {
        var parts = new List<string> {
            RunsCaption(point),
            $"χ² {Chi2Text(point.Entry.Chi2, formatting, full: true)}"
        };

        if (point.IsAgent) {
            parts.Add("Run by the agent");
        }

        // An empty pin string is treated as no pin.
        if (point.Entry.Pin is { Length: > 0 } pin) {
            parts.Add($"Pinned: {pin}");
        }

        if (point.IsHead) {
            parts.Add("Current model");
        }

        if (point.HasWarning) {
            parts.Add("Has a warning");
        }

        // Optional parts join in a fixed order after the caption and chi-squared: agent, pin,
        // current model, warning.
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Unlike the tooltip, the agent part is always spoken, as either "run by the agent" or "run by
    /// you". This way the screen reader states who ran it in every case.
    /// </summary>
    private static string AutomationText(RunHistoryMapPoint point, IResultFormatting formatting) {
        var parts = new List<string> {
            RunsCaption(point),
            $"chi-squared {Chi2Text(point.Entry.Chi2, formatting, full: false)}",
            point.IsAgent ? "run by the agent" : "run by you"
        };

        if (point.Entry.Pin is { Length: > 0 } pin) {
            parts.Add($"pinned as {pin}");
        }

        if (point.IsHead) {
            parts.Add("current model");
        }

        if (point.HasWarning) {
            parts.Add("has a warning");
        }

        // Commas make the reader pause between parts.
        return string.Join(", ", parts);
    }
}
