namespace Pelrenia.Results;

/// <summary>
/// A chart of a phase's results (e.g. the distribution of crystallite sizes) that is computed on
/// demand: the object that makes it gives the functions that evaluate its curves for the number
/// arguments, the chosen series and the choice; this class checks the arguments and resolves the
/// choice before calling them.
/// </summary>
public class ResultsChartData : IResults
{
    public string Label { get; init; }
    public string XAxisLabel { get; init; }
    /// <summary>The size distribution behind the chart, when the chart is one; it can then be compared with others.</summary>
    public SizeDistributionChartInfo SizeDistribution { get; init; }
    public ResultsChartChoiceArgument ChoiceArgument { get; init; }
    public ResultsChartSeriesArgument SeriesArgument { get; init; }

    /// <summary>The number arguments under a choice key.</summary>
    public Func<string, IReadOnlyList<ResultsChartNumberArgument>> NumberArguments { get; init; }
    /// <summary>The curves for valid arguments, the selected series keys and a choice key.</summary>
    public Func<double[], IReadOnlyList<string>, string, IReadOnlyList<ResultsChartCurve>> Curves { get; init; }
    /// <summary>The x range the arguments give, under a choice key.</summary>
    public Func<double[], string, (double Start, double End)> XRange { get; init; }
    public Func<string, IReadOnlyList<ResultsChartMarker>> Markers { get; init; }
    public Func<string, string> Description { get; init; }
    public Func<string, string> YAxisLabel { get; init; }

    /// <summary>The option of a key when it is available; otherwise the default option, or null without a choice.</summary>
    public ResultsChartChoiceOption ResolveChoice(string key)
    {
        if (ChoiceArgument is null) return null;
        return ChoiceArgument.Options.FirstOrDefault(o => o.Key == key && o.IsAvailable)
            ?? ChoiceArgument.Options.FirstOrDefault(o => o.Key == ChoiceArgument.DefaultKey)
            ?? ChoiceArgument.Options.FirstOrDefault(o => o.IsAvailable);
    }

    public IReadOnlyList<ResultsChartNumberArgument> GetNumberArguments(string choice)
        => NumberArguments?.Invoke(ResolveChoice(choice)?.Key ?? choice) ?? [];

    /// <summary>One error (or null) per number argument: a missing or non-numeric value, or one outside its limits.</summary>
    public string[] ValidateArguments(object[] values, string choice)
    {
        IReadOnlyList<ResultsChartNumberArgument> arguments = GetNumberArguments(choice);
        string[] errors = new string[arguments.Count];
        for (int i = 0; i < arguments.Count; i++)
            errors[i] = values is null || i >= values.Length || values[i] is not double value ? "Give a number."
                : arguments[i].TryValidate(value, out _, out string error) ? null : error;
        return errors;
    }

    /// <summary>The curves; none when an argument is not valid.</summary>
    public IReadOnlyList<ResultsChartCurve> Evaluate(object[] arguments, IReadOnlyList<string> keys, string choice)
        => Curves is null || !TryNormalize(arguments, choice, out double[] values, out _)
            ? []
            : Curves(values, keys ?? [], ResolveChoice(choice)?.Key ?? choice);

    public bool TryGetXRange(object[] arguments, out double xStart, out double xEnd, out string error, string choice)
    {
        xStart = xEnd = double.NaN;
        if (!TryNormalize(arguments, choice, out double[] values, out error))
            return false;
        if (XRange is null)
        {
            error = "The chart has no x range.";
            return false;
        }
        (xStart, xEnd) = XRange(values, ResolveChoice(choice)?.Key ?? choice);
        return true;
    }

    public IReadOnlyList<ResultsChartMarker> GetMarkers(string choice) => Markers?.Invoke(ResolveChoice(choice)?.Key ?? choice) ?? [];
    public string GetDescription(string choice) => Description?.Invoke(ResolveChoice(choice)?.Key ?? choice) ?? string.Empty;
    public string GetYAxisLabel(string choice) => YAxisLabel?.Invoke(ResolveChoice(choice)?.Key ?? choice) ?? string.Empty;

    private bool TryNormalize(object[] arguments, string choice, out double[] values, out string error)
    {
        IReadOnlyList<ResultsChartNumberArgument> definitions = GetNumberArguments(choice);
        values = new double[definitions.Count];
        error = ValidateArguments(arguments, choice).FirstOrDefault(e => e is not null);
        if (error is not null) return false;
        for (int i = 0; i < values.Length; i++)
            definitions[i].TryValidate((double)arguments[i], out values[i], out _);
        return true;
    }
}
