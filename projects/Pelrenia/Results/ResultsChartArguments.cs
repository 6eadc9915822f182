using System.Globalization;

namespace Pelrenia.Results;

/// <summary>A number the user sets for a results chart (e.g. the upper size of the axis), with its limits.</summary>
public sealed class ResultsChartNumberArgument(string label, string unit, double @default,
    double minimum = double.NegativeInfinity, double maximum = double.PositiveInfinity, bool isInteger = false)
{
    public string Label { get; } = label;
    /// <summary>The unit, or null for a pure number.</summary>
    public string Unit { get; } = unit;
    public double Default { get; } = @default;

    /// <summary>The allowed range in words, or null when any finite number is allowed.</summary>
    public string LimitText => (double.IsFinite(minimum), double.IsFinite(maximum)) switch
    {
        (true, true) => $"From {Text(minimum)} to {Text(maximum)}",
        (true, false) => $"At least {Text(minimum)}",
        (false, true) => $"At most {Text(maximum)}",
        _ => null
    } + (isInteger && (double.IsFinite(minimum) || double.IsFinite(maximum)) ? ", whole numbers" : string.Empty);

    /// <summary>Checks a value; a whole-number argument takes the value rounded.</summary>
    public bool TryValidate(double value, out double normalized, out string error)
    {
        normalized = isInteger ? System.Math.Round(value) : value;
        error = !double.IsFinite(value) ? "Give a number."
            : normalized < minimum || normalized > maximum ? LimitText + "."
            : null;
        return error is null;
    }

    private static string Text(double value) => value.ToString("G6", CultureInfo.InvariantCulture);
}

/// <summary>One choice of a chart's choice argument (e.g. number or volume weighting).</summary>
public sealed record ResultsChartChoiceOption(string Key, string Label, bool IsAvailable = true, string UnavailableReason = null);

/// <summary>A choice between variants of a chart; each choice may have its own number arguments.</summary>
public sealed record ResultsChartChoiceArgument(string Label, IReadOnlyList<ResultsChartChoiceOption> Options, string DefaultKey);

/// <summary>One curve the user may show on a chart.</summary>
public sealed record ResultsChartSeriesOption(string Key, string ShortLabel, string LongLabel);

/// <summary>The curves of a chart the user picks from, and how many may be shown at once.</summary>
public sealed record ResultsChartSeriesArgument(string Label, IReadOnlyList<ResultsChartSeriesOption> Options, int MaxSelected);

/// <summary>A computed curve of a chart.</summary>
public sealed record ResultsChartCurve(string Key, string Name, double[] X, double[] Y);

/// <summary>A vertical marker on a chart, e.g. the mean size.</summary>
public sealed record ResultsChartMarker(double X, string Label);
