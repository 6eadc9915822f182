using System.Collections.Generic;
using Pelrenia.Results;

namespace Brivirel.Models.Results;

/// <summary>
/// The Results tab's chart widget state: the table entries the user has added
/// (in display order).
/// </summary>
public sealed class ResultsChartWorkState
{
    /// <summary>The chart widgets, in display order.</summary>
    public List<ResultsChartEntryState> Charts { get; set; } = new List<ResultsChartEntryState>();
}

/// <summary>
/// One chart widget. SelectedKeys holds the series identities to draw; ComparedSources
/// (in selection order) holds further data files compared against the entry's source.
/// </summary>
public sealed class ResultsChartEntryState
{
    /// <summary>The catalogue choice key it was added from.</summary>
    public string? ChoiceKey { get; set; }
    /// <summary>
    /// PhaseLabel and ChartLabel default to empty rather than null, so a widget state read back
    /// without them still has text to show.
    /// </summary>
    public string PhaseLabel { get; set; } = string.Empty;
    public string ChartLabel { get; set; } = string.Empty;
    /// <summary>
    /// These keys pick the series to draw. Their order is kept as stored.
    /// </summary>
    public List<string> SelectedKeys { get; set; } = new List<string>();

    /// <summary>The size-distribution dimension (e.g. "Radius"), or null for non-size charts.</summary>
    public string? SizeQuantity { get; set; }

    /// <summary>The direction for a size chart, or null.</summary>
    public int[]? SizeDirection { get; set; }

    /// <summary>The chart's independent axis values.</summary>
    public List<ResultsChartArgumentState> Arguments { get; set; } = new List<ResultsChartArgumentState>();

    /// <summary>The data files compared against the entry's source, in selection order.</summary>
    public List<string> ComparedSources { get; set; } = new List<string>();

    /// <summary>Manual distribution curves.</summary>
    public List<SizeOverlayManualCurve> ManualDistributions { get; set; } = new List<SizeOverlayManualCurve>();
}

/// <summary>One serialised argument value of a chart widget.</summary>
public sealed class ResultsChartArgumentState
{
    /// <summary>
    /// Value is the number on the independent axis, and Label is the text shown for that point.
    /// </summary>
    public double Value { get; set; }
    public string Label { get; set; } = string.Empty;
}
