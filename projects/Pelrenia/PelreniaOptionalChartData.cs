namespace Pelrenia;

/// <summary>
/// The optional curves of the fit chart, indexed [experimental][curve][segment][point]. One pass
/// fills one kind only; the Includes flags say which, so a reader replaces only that kind.
/// </summary>
public sealed record PelreniaOptionalChartData
{
    public bool IncludesPhases { get; init; }
    public double[][][][] Phases { get; init; }
    public string[][] PhaseLabels { get; init; }

    public bool IncludesBackgrounds { get; init; }
    public double[][][][] Backgrounds { get; init; }
    public string[][] BackgroundLabels { get; init; }

    public bool IncludesReflections { get; init; }
    public double[][][][] Reflections { get; init; }
    /// <summary>The h, k, l of each reflection tick, [experimental][phase][reflection][3].</summary>
    public int[][][][] ReflectionMillers { get; init; }
    public string[][] ReflectionLabels { get; init; }

    public bool IncludesWhite { get; init; }
    public double[][][][] White { get; init; }
    public string[][] WhiteLabels { get; init; }

    public static PelreniaOptionalChartData ForPhases(double[][][][] phases, string[][] labels)
        => new() { IncludesPhases = true, Phases = phases, PhaseLabels = labels };

    public static PelreniaOptionalChartData ForBackgrounds(double[][][][] backgrounds, string[][] labels)
        => new() { IncludesBackgrounds = true, Backgrounds = backgrounds, BackgroundLabels = labels };

    public static PelreniaOptionalChartData ForReflections(double[][][][] reflections, int[][][][] millers, string[][] labels)
        => new() { IncludesReflections = true, Reflections = reflections, ReflectionMillers = millers, ReflectionLabels = labels };

    public static PelreniaOptionalChartData ForWhite(double[][][][] white, string[][] labels)
        => new() { IncludesWhite = true, White = white, WhiteLabels = labels };
}
